using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Rewired;
using Rewired.Utils;
using Rewired.Integration.UnityUI;

/// <summary>
/// Picks which sprite and key label to show for one action, following the last active controller
/// unless a keycode, button id, joystick or controller type is forced. The display is rebuilt on
/// enable, on input method change, on language change and on controller change.
/// </summary>
public class ControlActionImage : MonoBehaviour
{
	public RewiredConsts.Action.Actions action;
	public bool matchPole;
	public Pole pole;

	public KeyboardAndControllerPromptsSO promptSO;
	public Image mainImage;
	public bool groupArrowKeys = true;
	public TextMeshProUGUI overlayText;

	public bool gamepadsOnly;
	public bool hideOnMouseUse;

	bool actionExists;
	bool beenDisplayed;

	/// <summary>
	/// If the bool above is true, an icon for the below type will be displayed regardless of whether it is available.
	/// </summary>
	[Header("If the bool above is true, an icon for the below type will be displayed regardless of whether it is available.")]
	public ControllerType forcedControllerType = ControllerType.Joystick;
	int forcedJoystickID = -1;

	string localizedKeyName;

	public bool forceDisplayOfControlType;

	private List<ActionElementMap> actionElementMapList = new List<ActionElementMap>(6);
	private List<ControllerTemplateElementTarget> _elementTargets = new List<ControllerTemplateElementTarget>(1);

	static string lastUsedJoystickID;

	bool forceKeycode;
	KeyCode forcedKeycode;
	KeyCode _keycode;
	bool forceButtonID;
	int forcedButtonID;
	bool forceJoystickID;

	public void SetForcedKeycode(KeyCode keycode)
	{
		forcedKeycode = keycode;
		forceKeycode = true;
	}
	public void ClearForcedKeycode()
	{
		forceKeycode = false;
	}

	public void SetForcedButtonID(int genericButtonID)
	{
		forceButtonID = true;
		forcedButtonID = genericButtonID;
	}
	public void ClearForcedButtonID()
	{
		forceButtonID = false;
	}

	public void SetForcedJoystickID(int _joystickID)
	{
		forceJoystickID = true;
		forcedJoystickID = _joystickID;
	} 
	public void ClearForcedJoystickID()
	{
		forceJoystickID = false;
	} 

	void Start()
	{
	}

	void OnEnable()
	{
		Events.inputMethodChanged += SetupDisplay;
		Events.languageChanged += OnLanguageChanged;

		// Subscribe to an event to be notified when the active controller changes:
		ReInput.controllers.AddLastActiveControllerChangedDelegate(ControllerChanged);

		//Update the print dependin on the controller last used
		SetupDisplay();
	}

	void OnDisable()
	{
		Events.inputMethodChanged -= SetupDisplay;
		Events.languageChanged -= OnLanguageChanged;

		if (ReInput.isReady)
			ReInput.controllers.RemoveLastActiveControllerChangedDelegate(ControllerChanged);
	}

	void OnLanguageChanged()
	{
		// A language change only matters once a prompt has been drawn and the text overlay is
		// showing, since only the overlay text is localized.
		if (!beenDisplayed || !overlayText.gameObject.activeSelf) return;

		SetupDisplay();
	}

	public void SetupDisplay()
	{
		//Dont show when we can use neither keymouse nor gamepad on this platform.
		if (!InputMode.HasInputMethod(InputMode.Method.Gamepad) && !InputMode.HasInputMethod(InputMode.Method.Keyboard)) {
			Hide();
			return;
		}

		// With no last active controller, a joystick wins over the keyboard when both are allowed,
		// so a connected gamepad is shown before any input has been made.
		Controller controller = Globals.rewired.controllers.GetLastActiveController();
		if (controller == null)
		{
			//Set the controller if one is connected, with a priority on gamepads, but falling back on mouse/keyboard ourrtwise if we're allowed to.
			if (Globals.rewired.controllers.joystickCount > 0 && InputMode.HasInputMethod(InputMode.Method.Gamepad))
				controller = Globals.rewired.controllers.Joysticks[0];
			else if (InputMode.HasInputMethod(InputMode.Method.Keyboard)) 
				controller = Globals.rewired.controllers.Keyboard;
			else //Hide if we dont have valid ways to show a prompt
			{
				Hide();
				return;
			}
		}

		ControllerChanged(controller);
	}

	void Hide()
	{
		//Dont hide when we need to be displayed.
		if (beenDisplayed && InputMode.DoesPlatformRequireController()) return;
		if (beenDisplayed && forceDisplayOfControlType) return;

		mainImage.enabled = false;
		overlayText.gameObject.SetActive(false);
	}

	void ControllerChanged(Controller controller)
	{
		//Check for a forced controller type and return if this isnt it
		if (forceDisplayOfControlType)
		{
			// A forced type swaps in a matching controller instead of hiding. For joystick this is
			// the last active joystick, else the first connected one, and with no joystick at all
			// the current display is left untouched.
			if (controller.type != forcedControllerType)
			{
				if (forcedControllerType == ControllerType.Joystick)
				{
					controller = Globals.rewired.controllers.GetLastActiveController(ControllerType.Joystick);
					if (controller == null && Globals.rewired.controllers.joystickCount > 0)
						controller = Globals.rewired.controllers.Joysticks[0];

					if (controller == null)
						return;
				} 
				else
					controller = Globals.rewired.controllers.Keyboard;
			}
		} 
		else
		{
			if (!CheckControllerAndHideIfNeccesary(controller)) return;
		}

		if (forceJoystickID)
		{
			var forcedJoystick = ReInput.controllers.GetJoystick(forcedJoystickID);
			if (forcedJoystick != null)
			{
				// The forced joystick is only used when it is connected and assigned to a player.
				// Otherwise the controller chosen above is kept.
				if (forcedJoystick.isConnected && ReInput.controllers.IsJoystickAssigned(forcedJoystick.id))
					controller = forcedJoystick;
			}
				
		}

		// Mouse and any other non-joystick type are looked up through keyboard maps.
		ControllerType controllerType = controller.type == ControllerType.Joystick ? ControllerType.Joystick : ControllerType.Keyboard;
		int actionElementIdentifier = -1;
		string keyName = "";
		string subKeyName = "";
		bool hasSubKey = false;

		// A forced keycode only applies on keyboard and a forced button id only on joystick, so
		// the other device type still reads its real mapping.
		if ((forceKeycode && controllerType == ControllerType.Keyboard) ||
			(forceButtonID && controllerType == ControllerType.Joystick))
		{
			//Force the key number and name
			if (forceKeycode)
			{
				_keycode = forcedKeycode;
				keyName = KeyCodeToString(_keycode, forcedKeycode.ToString());
			}

			//Force the element ID
			if (forceButtonID)
			{
				actionElementIdentifier = forcedButtonID;
			}
		} 
		else //Get acceptable key mappings
		{
			ActionElementMap actionElementMap = null;
			actionElementMapList.Clear();
			Globals.rewired.controllers.maps.GetElementMapsWithAction(controllerType, (int) action, true, actionElementMapList);

			int id = 0;
			IControllerTemplate template = null;
			// Element ids come from the controller's first template. Without a template, id stays
			// 0 for every map.
			bool usingTemplate = controller.templateCount > 0;
			if (usingTemplate)
			{
				template = controller.Templates[0];
			}
			
			for (int i = 0; i < actionElementMapList.Count; i++)
			{
				//Select a element identifier id
				if (usingTemplate)
				{
					_elementTargets.Clear();
					template.GetElementTargets(actionElementMapList[i], _elementTargets);
					if (_elementTargets.Count <= 0)
					{
						continue;
					}
					// Only the first template target of each map is used for its element id.
					id = _elementTargets[0].element.id;
				}

				//If this key is a dpad part, then skip this step. We dont need to display dpad parts.
				if (controllerType != ControllerType.Joystick || !IsDPad(id))
				{
					// With matchPole set, only a map whose axis contribution equals pole is taken,
					// e.g. the positive half of a two-way action.
					if (!matchPole || actionElementMapList[i].axisContribution == pole)
					{
						actionElementMap = actionElementMapList[i];
						actionElementIdentifier = id;
						break;
					}
				}
			}

			// A joystick map that gave no element id is treated as having no prompt.
			if (actionElementMap == null || (actionElementIdentifier == -1 && controllerType == ControllerType.Joystick))
			{
				//Show nothing when we have invalid joystick buttons
				Hide();
				return;
			}

			if (controllerType == ControllerType.Keyboard)
			{
				_keycode = actionElementMap.keyCode;
				keyName = KeyCodeToString(_keycode, actionElementMap.elementIdentifierName);

				//Check for key mapping that includes the shift key.
				//Search through for shift + _keycode, This is required for special chars which are unable to have the shift displayed.
				if (_keycode == KeyCode.LeftShift) //We found a shift key, stop
				{
					for (int i = 0; i < actionElementMapList.Count; i++)
					{
						if (actionElementMapList[i].keyCode == KeyCode.RightShift)
						{
							hasSubKey = true;
							subKeyName = "shift";
							break;
						}
					}
				}
			} 
		}

		if (controller.type == ControllerType.Joystick)
		{
			overlayText.gameObject.SetActive(false);
			mainImage.enabled = true;
			mainImage.sprite = promptSO.GetJoystickImage(actionElementIdentifier, promptSO.GetControllerFromGuid(controller));
		} 
		else
		{
			if (controllerType == ControllerType.Keyboard)
			{
				mainImage.sprite = promptSO.GetKeySprite(_keycode, groupArrowKeys, hasSubKey);
				mainImage.enabled = true;

				bool hasText = promptSO.KeyHasText(_keycode);
				overlayText.gameObject.SetActive(hasText);

				if (hasText)
				{
					//Key has more than 1 letter, so localize it
					if (keyName.Length > 1)
					{
						//Add in the ability to show an outside key such as shift
						if (string.IsNullOrEmpty(subKeyName))
							localizedKeyName = Globals.strings.Get("key_" + ((int) _keycode).ToString());
						else
							localizedKeyName = Globals.strings.Get("key_" + subKeyName);
						
						//Check if the localization failed
						if (localizedKeyName.StartsWith("key_"))
						{
							localizedKeyName = keyName;
							overlayText.text = keyName;
							overlayText.isRightToLeftText = false; //Set this to false because hitting english keyboard buttons should always be a LTR font.
						}
						else
						{
							overlayText.SetTextWrapped(Localization.StyleType.Label, localizedKeyName);

							//Check if the sprite is larger than it should be based on text size
							if (hasSubKey && overlayText.preferredWidth > 100)
								mainImage.sprite = promptSO.GetKeySprite(_keycode, groupArrowKeys, groupShift: false);
						}
						
					} 
					else //Key is a single letter, just display that
					{
						overlayText.text = keyName;
					}
				}
			}
		}
		
		if (mainImage.sprite != null)
			mainImage.SetNativeSize();

		beenDisplayed = true;
	}
	
	private bool CheckControllerAndHideIfNeccesary(Controller controller)
	{
		//Check if gamepad is not allowed in this situation, but the platform requires a controller.
		if (!InputMode.HasInputMethod(InputMode.Method.Gamepad)
			&& InputMode.DoesPlatformRequireController())
		{
			Hide();
			return false;
		}
		
		//Check for an invalid mouse/keyboard and gamepad combo
		if (!InputMode.HasInputMethod(InputMode.Method.Gamepad)
			&& !InputMode.HasInputMethod(InputMode.Method.Keyboard))
		{
			Hide();
			return false;
		}
		
		if (controller == null)
		{
			Hide();
			return false;
		}

		//Check if the controller is a joystick but is not assigned to a player
		if (
		controller.type == ControllerType.Joystick
		&& !ReInput.controllers.IsJoystickAssigned(controller.id)
		)
		{
			// An unassigned joystick only hides a prompt that has never been shown, so an
			// assigned-pad prompt survives another pad being touched.
			if (!beenDisplayed) Hide();
			return false;
		}

		if (gamepadsOnly && controller.type != ControllerType.Joystick)
		{
			Hide();
			return false;
		}
		
		//Check for mouse, and show nothing if it's the last active controller
		if (hideOnMouseUse && controller.type == ControllerType.Mouse)
		{
			Hide();
			return false;
		}

		return true;
	}

	bool IsDPad(int elementIdentifierId)
	{
		// Element ids 19 to 22 and 25 are counted as d-pad parts.
		return (elementIdentifierId >= 19 && elementIdentifierId <= 22) || elementIdentifierId == 25; 
	}

	string KeyCodeToString(KeyCode keycode, string fallback)
	{
		//Replace certain chacacter codes with their string characters.
		switch(_keycode)
		{
			case KeyCode.LeftBracket: return "[";
			case KeyCode.RightBracket: return "]";
			case KeyCode.Semicolon: return ";";
			case KeyCode.Hash: return "#";
			case KeyCode.Slash: return "/";
			case KeyCode.Backslash: return "\\";
			case KeyCode.Period: return ".";
			case KeyCode.Comma: return ",";
			case KeyCode.Minus: return "-";
			case KeyCode.Equals: return "=";
			case KeyCode.KeypadMultiply: return "*";
			case KeyCode.KeypadPlus: return "+";
		}

		return fallback;
	}
}
