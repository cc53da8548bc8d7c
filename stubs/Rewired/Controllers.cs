// Stand-in for the Rewired input package's controllers (Rewired): the keyboard (read from UnityEngine.Input), the mouse, and gamepads whose element values the host sets, with the gamepad template.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public interface IControllerTemplateElement { int id { get; } string name { get; } }

	public struct ControllerTemplateElementTarget
	{
		public IControllerTemplateElement element;
		public AxisRange axisRange;
	}

	public interface IControllerTemplate
	{
		string name { get; }
		Guid typeGuid { get; }
		int GetElementTargets(ActionElementMap elementMap, IList<ControllerTemplateElementTarget> results);
	}

	public abstract class Controller
	{
		public int id { get; internal set; }
		public string name { get; internal set; }
		public string hardwareName { get; internal set; }
		public Guid hardwareTypeGuid { get; internal set; }
		public abstract ControllerType type { get; }
		public bool isConnected { get; internal set; } = true;
		public bool enabled { get; set; } = true;
		public string tag { get; set; }
		public virtual IList<IControllerTemplate> Templates { get { return Array.Empty<IControllerTemplate>(); } }
		public int templateCount { get { return Templates.Count; } }
		/// <summary>The controller's bindings (set up from Resources/InputMap.json).</summary>
		public ControllerMap map { get; internal set; }
	}

	public sealed class Keyboard : Controller
	{
		/// <summary>Keys that can be bound and listened for (no mouse or joystick key codes).</summary>
		internal static readonly KeyCode[] Keys = ((KeyCode[])Enum.GetValues(typeof(KeyCode))).Where(k => k != KeyCode.None && k < KeyCode.Mouse0).Distinct().ToArray();

		public override ControllerType type { get { return ControllerType.Keyboard; } }
		public bool GetKey(KeyCode key) { return Input.GetKey(key); }
		public bool GetKeyDown(KeyCode key) { return Input.GetKeyDown(key); }

		/// <summary>A readable key name: "A", "1", "Left Arrow".</summary>
		public static string KeyName(KeyCode k)
		{
			if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return ((int)(k - KeyCode.Alpha0)).ToString();
			string s = k.ToString();
			var b = new System.Text.StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (i > 0 && char.IsUpper(s[i]) && !char.IsUpper(s[i - 1])) b.Append(' ');
				b.Append(s[i]);
			}
			return b.ToString();
		}
	}

	/// <summary>
	/// This mouse feeds no action: ActionElementMap.Value gives 0 for any binding that is not a
	/// keyboard key or a joystick element, unlike Rewired, where mouse buttons and axes can be
	/// bound to actions.
	/// </summary>
	public sealed class Mouse : Controller
	{
		public override ControllerType type { get { return ControllerType.Mouse; } }
		public Vector2 screenPosition { get { return Input.mousePosition; } }
	}

	/// <summary>A gamepad; its elements are those of the gamepad template (ids 0..22), set by the host through ReInput.SetGamepadElement.</summary>
	public sealed class Joystick : Controller
	{
		internal static readonly string[] Elements =
		{
			"LeftStickX", "LeftStickY", "RightStickX", "RightStickY", "ActionBottom1", "ActionBottom2", "ActionBottom3",
			"ActionTop1", "ActionTop2", "ActionTop3", "BumperL", "TriggerL", "BumperR", "TriggerR", "Select", "Start", "Logo",
			"LeftStickButton", "RightStickButton", "DpadUp", "DpadRight", "DpadDown", "DpadLeft",
		};

		readonly float[] values = new float[Elements.Length];
		readonly float[] tick = new float[Elements.Length];
		readonly float[] prevTick = new float[Elements.Length];
		readonly IList<IControllerTemplate> templates = new IControllerTemplate[] { GamepadTemplate.Instance };

		public override ControllerType type { get { return ControllerType.Joystick; } }
		public override IList<IControllerTemplate> Templates { get { return templates; } }

		public static bool IsAxis(int element) { return element <= 3 || element == 11 || element == 13; }
		public static string ElementName(int element) { return element >= 0 && element < Elements.Length ? Elements[element] : "None"; }
		public static int ElementId(string name) { return Array.FindIndex(Elements, e => string.Equals(e, name, StringComparison.OrdinalIgnoreCase)); }

		public float GetElement(int element) { return element >= 0 && element < values.Length ? values[element] : 0f; }
		internal void SetElement(int element, float value) { values[element] = value; }

		internal bool Tick()
		{
			bool active = false;
			for (int i = 0; i < values.Length; i++)
			{
				prevTick[i] = tick[i];
				tick[i] = values[i];
				if (Mathf.Abs(tick[i]) > 0.5f && Mathf.Abs(prevTick[i]) <= 0.5f) active = true;
			}
			return active;
		}

		/// <summary>The first element pushed past half way this frame, or -1.</summary>
		internal int ElementPressedThisFrame()
		{
			for (int i = 0; i < tick.Length; i++)
				if (Mathf.Abs(tick[i]) > 0.5f && Mathf.Abs(prevTick[i]) <= 0.5f) return i;
			return -1;
		}

		internal bool AnyButton(bool now) { float[] v = now ? tick : prevTick; for (int i = 0; i < v.Length; i++) if (!IsAxis(i) && v[i] > 0.5f) return true; return false; }
	}

	/// <summary>The gamepad template: element ids are the template's own (LeftStickX 0 ... DpadLeft 22, LeftStick 23, RightStick 24, Dpad 25).</summary>
	sealed class GamepadTemplate : IControllerTemplate
	{
		public static readonly GamepadTemplate Instance = new GamepadTemplate();

		sealed class Element : IControllerTemplateElement { public int id { get; set; } public string name { get; set; } }

		public string name { get { return "Gamepad"; } }
		public Guid typeGuid { get; } = new Guid("83b427e4-086f-47f3-bb06-be266abd1ca5");

		public int GetElementTargets(ActionElementMap elementMap, IList<ControllerTemplateElementTarget> results)
		{
			if (elementMap == null || elementMap.controllerType != ControllerType.Joystick || elementMap.elementIdentifierId < 0 || elementMap.elementIdentifierId >= Joystick.Elements.Length) return 0;
			results.Add(new ControllerTemplateElementTarget
			{
				element = new Element { id = elementMap.elementIdentifierId, name = elementMap.elementIdentifierName },
				axisRange = elementMap.axisRange,
			});
			return 1;
		}
	}

	public delegate void ActiveControllerChangedDelegate(Controller controller);

	public class ControllerStatusChangedEventArgs : EventArgs
	{
		public string name { get; internal set; }
		public int controllerId { get; internal set; }
		public ControllerType controllerType { get; internal set; }
		public Controller controller { get; internal set; }
	}
}
