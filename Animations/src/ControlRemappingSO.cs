/*
 * Defines a ScriptableObject asset, created from the asset menu, that holds an ordered list of
 * RemapItem entries. Each entry ties one or more Rewired actions to the keyboard keys and joystick
 * elements allowed or refused for it, plus related locked elements, a localization key and a swap
 * index.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;

[CreateAssetMenu(fileName = "Controller Remap Data", menuName = "Controller Remap Data")]
public class ControlRemappingSO : ScriptableObject
{
	[System.Serializable]
	public class RemapItem
	{
		[System.Serializable]
		public struct ActionAndAxis
		{
			public RewiredConsts.Action.Actions action;
			public InputActionType actionType;
			public AxisRange actionAxis;
			public Pole axisContribution;
			public ActionDirection actionDirection;
		}

		public enum ActionDirection
		{
			None,
			Vertical,
			Horizontal
		}

		public struct RelatedButLocked
		{
			public KeyCode displayKeycode;

			public RewiredConsts.Layout.Joystick.DefaultJoystickElements displayJoystickElement;

			public bool combineArrows;

			public Pole axisContribution;

			public ActionDirection actionDirection;
		}

		public List<ActionAndAxis> actionAndAxisList;

		public List<RewiredConsts.Layout.Joystick.DefaultJoystickElements> WhiteListOfJoysticElements;

		public List<RewiredConsts.Layout.Joystick.DefaultJoystickElements> BlackListOfJoysticElements;

		public List<KeyCode> WhiteListOfKeyboardElements;

		public List<KeyCode> BlackListOfKeyboardElements;

		[Header("If anything is here we display the first item and use the rest to flash it on assigning collisions")]
		public List<KeyCode> relatedButLockedKeycode;

		public List<RewiredConsts.Layout.Joystick.DefaultJoystickElements> relatedButLockedJoystickElement;

		public string localizationNameKey = "";

		public int swapWithThisIndexOnClick = -1;
	}

	public List<RemapItem> remapItemList;
}
