/*
 * Holds the integer ids for Rewired players, actions, the action category and controller layouts,
 * so other code can refer to them by name instead of by raw number. Attributes on the player and
 * action constants attach display names and categories for Rewired's developer tools. Action ids
 * appear twice, as const ints and again in the nested Actions enum. Nothing links the two, so an
 * id changed in one place must be changed in the other by hand.
 */
using UnityEngine;
using System;
using Rewired.Dev;
using Rewired.Integration.UnityUI;
using RewiredConsts;
namespace RewiredConsts {
	/// <summary>
	/// Player ids: System has its own large id, kept apart from Player0's zero.
	/// </summary>
	public static class Player {
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName="System")]
		public const int System = 9999999;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player0")]
		public const int Player0 = 0;
	}
	/// <summary>
	/// Action ids are not declared in numeric order: Pan_Horizontal and Pan_Vertical take 7 and 8,
	/// yet they are listed before Interact through Menu, which take 2 to 6.
	/// </summary>
	public static class Action {
		// Default
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Move Horizontal")]
		public const int Move_Horizontal = 0;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Move Vertical")]
		public const int Move_Vertical = 1;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Pan Horizontal")]
		public const int Pan_Horizontal = 7;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Pan Vertical")]
		public const int Pan_Vertical = 8;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Interact")]
		public const int Interact = 2;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Undo")]
		public const int Undo = 3;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Redo")]
		public const int Redo = 4;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Reset")]
		public const int Reset = 5;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Menu")]
		public const int Menu = 6;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Interact")]
		public const int Submit = 9;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Interact")]
		public const int Cancel = 10;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Move through tabbed categories")]
		public const int Tab = 11;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Left Stick Down")]
		public const int Left_Stick_Down = 12;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Right Stick Down")]
		public const int Right_Stick_Down = 13;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Zoom In")]
		public const int Zoom_In = 14;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Zoom Out")]
		public const int Zoom_Out = 15;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Pan")]
		public const int Pan = 16;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Show Grid")]
		public const int Show_Grid = 17;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Disable Directional Move")]
		public const int DisableDirectionalMove = 18;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Debug Mode 1")]
		public const int DebugMode_1 = 19;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Debug Mode 2")]
		public const int DebugMode_2 = 20;
		/// <summary>
		/// These are aliases, not new ids: Pause resolves to Menu's 6 and UICancel to Cancel's 10,
		/// so each reads the same action as its target.
		/// </summary>
		public const int Pause = Menu;
		public const int UICancel = Cancel;
		/// <summary>
		/// Mirrors the const action ids value for value, listed in numeric order from 0 to 20, and
		/// has no entries for the aliases Pause and UICancel.
		/// </summary>
		public enum Actions {
			Move_Horizontal = 0,
			Move_Vertical = 1,
			Interact = 2,
			Undo = 3,
			Redo = 4,
			Reset = 5,
			Menu = 6,
			Pan_Horizontal = 7,
			Pan_Vertical = 8,
			Submit = 9,
			Cancel = 10,
			Tab = 11,
			Left_Stick_Down = 12,
			Right_Stick_Down = 13,
			Zoom_In = 14,
			Zoom_Out = 15,
			Pan = 16,
			Show_Grid = 17,
			DisableDirectionalMove = 18,
			DebugMode_1 = 19,
			DebugMode_2 = 20
		}
	}
	public static class Category {
		public const int Default = 0;
	}
	/// <summary>
	/// Layout ids are grouped by controller type, so every type can use 0 for its default layout
	/// without the ids clashing.
	/// </summary>
	public static class Layout {
		public static class Keyboard {
			public const int Default = 0;
		}
		public static class Mouse {
			public const int Default = 0;
		}
		public static class CustomController {
			public const int Default = 0;
		}
		public static class Joystick {
			public const int Default = 0;
			/// <summary>
			/// Element ids run from 0 to 25 in sequence, and None is set to 32, leaving 26 to 31
			/// unused.
			/// </summary>
			public enum DefaultJoystickElements {
				LeftStickX = 0,
				LeftStickY = 1,
				RightStickX = 2,
				RightStickY = 3,
				ActionBottom1 = 4,
				ActionBottom2 = 5,
				ActionBottom3 = 6,
				ActionTop1 = 7,
				ActionTop2 = 8,
				ActionTop3 = 9,
				BumperL = 10,
				TriggerL = 11,
				BumperR = 12,
				TriggerR = 13,
				Select = 14,
				Start = 15,
				Logo = 16,
				LeftStickButton = 17,
				RightStickButton = 18,
				DpadUp = 19,
				DpadRight = 20,
				DpadDown = 21,
				DpadLeft = 22,
				LeftStick = 23,
				RightStick = 24,
				Dpad = 25,
				None = 32,
			}
		}
		/// <summary>
		/// Only this group defines a second id, Movement at 1, beside Default.
		/// </summary>
		public static class InputBehavior {
			public const int Default = 0;
			public const int Movement = 1;
		}
	}
}
