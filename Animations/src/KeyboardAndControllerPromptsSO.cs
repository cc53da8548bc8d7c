/*
 * An asset that maps input elements to prompt sprites. GetControllerFromGuid picks a
 * ControllerToSprite entry for a Rewired controller, and GetJoystickImage turns an element id into
 * that entry's sprite. GetKeySprite chooses a key background sprite, and KeyHasText reports false
 * for Return and the arrow keys. SerializableGuid stores a Guid as a string so that Unity can
 * serialize each entry's hardware GUID list.
 */
using System;
using System.Collections.Generic;
using Rewired;
using static RewiredConsts.Layout.Joystick;
using UnityEngine;

[CreateAssetMenu(fileName = "Keyboard and controller sprite map", menuName = "Keyboard and controller sprite map")]
public class KeyboardAndControllerPromptsSO : ScriptableObject
{
	[System.Serializable]
	public class ControllerToSprite
	{
		public string nameContains;

		public List<GuidWithName> relatedGuid;

		public Sprite leftStick;

		public Sprite rightStick;

		public Sprite dpad;

		public Sprite select;

		public Sprite start;

		public Sprite logo;

		public Sprite actionBottom1;

		public Sprite actionBottom2;

		public Sprite actionBottom3;

		public Sprite actionTop1;

		public Sprite actionTop2;

		public Sprite actionTop3;

		public Sprite shoulderl;

		public Sprite shoulderr;

		public Sprite triggerl;

		public Sprite triggerr;

		/// <summary>
		/// Casts the raw element id to DefaultJoystickElements. Stick axes, stick buttons and
		/// sticks share one sprite, as do all D-pad directions, and any unlisted id falls back to
		/// actionBottom1.
		/// </summary>
		public Sprite GetSpriteByIndex(int index)
		{
			switch ((DefaultJoystickElements)index)
			{
			case DefaultJoystickElements.LeftStickX:
			case DefaultJoystickElements.LeftStickY:
			case DefaultJoystickElements.LeftStickButton:
			case DefaultJoystickElements.LeftStick:
				return leftStick;
			case DefaultJoystickElements.RightStickX:
			case DefaultJoystickElements.RightStickY:
			case DefaultJoystickElements.RightStickButton:
			case DefaultJoystickElements.RightStick:
				return rightStick;
			case DefaultJoystickElements.ActionBottom1:
				return actionBottom1;
			case DefaultJoystickElements.ActionBottom2:
				return actionBottom2;
			case DefaultJoystickElements.ActionBottom3:
				return actionBottom3;
			case DefaultJoystickElements.ActionTop1:
				return actionTop1;
			case DefaultJoystickElements.ActionTop2:
				return actionTop2;
			case DefaultJoystickElements.ActionTop3:
				return actionTop3;
			case DefaultJoystickElements.BumperL:
				return shoulderl;
			case DefaultJoystickElements.BumperR:
				return shoulderr;
			case DefaultJoystickElements.TriggerL:
				return triggerl;
			case DefaultJoystickElements.TriggerR:
				return triggerr;
			case DefaultJoystickElements.DpadUp:
			case DefaultJoystickElements.DpadRight:
			case DefaultJoystickElements.DpadDown:
			case DefaultJoystickElements.DpadLeft:
			case DefaultJoystickElements.Dpad:
				return dpad;
			case DefaultJoystickElements.Select:
				return select;
			case DefaultJoystickElements.Start:
				return start;
			case DefaultJoystickElements.Logo:
				return logo;
			default:
				return actionBottom1;
			}
		}
	}

	[Serializable]
	public struct SerializableGuid : IComparable, IComparable<SerializableGuid>, IEquatable<SerializableGuid>
	{
		public string Value;

		private SerializableGuid(string value)
		{
			Value = value;
		}

		public static implicit operator SerializableGuid(Guid guid)
		{
			return new SerializableGuid(guid.ToString());
		}

		public static implicit operator Guid(SerializableGuid serializableGuid)
		{
			return new Guid(serializableGuid.Value);
		}

		/// <summary>
		/// Reports only equality: 0 for equal strings, 1 otherwise, and 1 for null; an argument
		/// that is not a SerializableGuid throws.
		/// </summary>
		public int CompareTo(object value)
		{
			if (value == null)
			{
				return 1;
			}
			if (!(value is SerializableGuid))
			{
				throw new ArgumentException("Must be SerializableGuid");
			}
			if (!(((SerializableGuid)value).Value == Value))
			{
				return 1;
			}
			return 0;
		}

		public int CompareTo(SerializableGuid other)
		{
			if (!(other.Value == Value))
			{
				return 1;
			}
			return 0;
		}

		public bool Equals(SerializableGuid other)
		{
			return Value == other.Value;
		}

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			if (Value == null)
			{
				return 0;
			}
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			if (Value == null)
			{
				return string.Empty;
			}
			// Parsing and reformatting normalizes the stored text to Guid's default form.
			return new Guid(Value).ToString();
		}
	}

	[Serializable]
	public struct GuidWithName
	{
		public string referenceName;

		public SerializableGuid guid;
	}

	[SerializeField]
	private List<ControllerToSprite> controllerToSpriteLists;

	[SerializeField]
	private Sprite mouse;

	[SerializeField]
	private Sprite mousel;

	[SerializeField]
	private Sprite mouser;

	[SerializeField]
	private Sprite key;

	[SerializeField]
	private Sprite keyWide;

	[SerializeField]
	private Sprite keySpace;

	[SerializeField]
	private Sprite keyReturn;

	[SerializeField]
	private Sprite keyArrows;

	[SerializeField]
	private Sprite keyArrowUp;

	[SerializeField]
	private Sprite keyArrowRight;

	[SerializeField]
	private Sprite keyArrowLeft;

	[SerializeField]
	private Sprite keyArrowDown;

	public ControllerToSprite GetControllerFromGuid(Controller controller)
	{
		// A null controller and a controller that matches nothing both get the first entry, so the
		// list must not be empty.
		if (controller == null)
		{
			return controllerToSpriteLists[0];
		}
		// Every entry is checked by hardware GUID before any is checked by name, so a GUID match
		// wins over an earlier entry whose name matches.
		for (int i = 0; i < controllerToSpriteLists.Count; i++)
		{
			foreach (GuidWithName item in controllerToSpriteLists[i].relatedGuid)
			{
				if ((Guid)item.guid == controller.hardwareTypeGuid)
				{
					return controllerToSpriteLists[i];
				}
			}
		}
		for (int j = 0; j < controllerToSpriteLists.Count; j++)
		{
			// A case-insensitive substring match of nameContains against the hardware name; the
			// first match in list order wins.
			if (controller.hardwareName.IndexOf(controllerToSpriteLists[j].nameContains, StringComparison.OrdinalIgnoreCase) != -1)
			{
				return controllerToSpriteLists[j];
			}
		}
		return controllerToSpriteLists[0];
	}

	public Sprite GetJoystickImage(int inputID, ControllerToSprite activeController)
	{
		// Negative ids and a missing controller entry yield no sprite.
		if (inputID < 0)
		{
			return null;
		}
		if (activeController == null)
		{
			return null;
		}
		return activeController.GetSpriteByIndex(inputID);
	}

	public Sprite GetKeySprite(KeyCode aemKeyCode, bool groupArrows = true, bool groupShift = false)
	{
		switch (aemKeyCode)
		{
		// Arrow keys share the combined arrows sprite unless groupArrows is false.
		case KeyCode.LeftArrow:
			if (groupArrows)
			{
				return keyArrows;
			}
			return keyArrowLeft;
		case KeyCode.RightArrow:
			if (groupArrows)
			{
				return keyArrows;
			}
			return keyArrowRight;
		case KeyCode.UpArrow:
			if (groupArrows)
			{
				return keyArrows;
			}
			return keyArrowUp;
		case KeyCode.DownArrow:
			if (groupArrows)
			{
				return keyArrows;
			}
			return keyArrowDown;
		// Keypad Enter and the Control, Alt and Apple keys reuse the space-bar sprite; Shift uses
		// it too unless groupShift asks for the wide key.
		case KeyCode.KeypadEnter:
		case KeyCode.RightControl:
		case KeyCode.LeftControl:
		case KeyCode.RightAlt:
		case KeyCode.LeftAlt:
		case KeyCode.RightApple:
		case KeyCode.LeftApple:
			return keySpace;
		case KeyCode.Space:
			return keySpace;
		case KeyCode.Return:
			return keyReturn;
		case KeyCode.LeftShift:
		case KeyCode.RightShift:
			if (groupShift)
			{
				return keyWide;
			}
			return keySpace;
		default:
			return key;
		}
	}

	public bool KeyHasText(KeyCode aemKeyCode)
	{
		if (aemKeyCode == KeyCode.Return)
		{
			return false;
		}
		// UpArrow through LeftArrow are the four consecutive arrow KeyCodes, so this range covers
		// exactly those keys.
		if (aemKeyCode >= KeyCode.UpArrow && aemKeyCode <= KeyCode.LeftArrow)
		{
			return false;
		}
		return true;
	}
}
