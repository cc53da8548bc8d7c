// Stand-in for the engine's legacy Input, KeyCode and touches (UnityEngine); the host feeds the state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
		AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7,
		JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15,
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
	public enum TouchType { Direct = 0, Indirect = 1, Stylus = 2 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
		public float pressure { get; set; }
		public float radius { get; set; }
		public TouchType type { get; set; }
	}

	/// <summary>
	/// The legacy input. The host calls SetKey/SetMouseButton (held state), TapKey (held for one frame),
	/// SetMousePosition, SetScroll, SetAxis, SetTouches, SetInputString between frames; Down/Up come from
	/// the change since the previous frame.
	/// </summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>(), taps = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Vector3 mouse, previousMouse;
		static Touch[] touchList = new Touch[0];

		public static Vector3 mousePosition { get { return mouse; } }
		public static Vector2 mouseScrollDelta { get; private set; }
		public static string inputString { get; private set; } = "";
		public static bool mousePresent { get; set; } = true;
		public static bool touchSupported { get; set; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool simulateMouseWithTouches { get; set; } = true;
		public static Vector3 acceleration { get; set; }

		// host side
		public static void SetKey(KeyCode key, bool down) { if (down) held.Add(key); else held.Remove(key); }
		public static void TapKey(KeyCode key) { held.Add(key); taps.Add(key); }
		public static void SetMouseButton(int button, bool down) { SetKey(KeyCode.Mouse0 + button, down); }
		public static void SetMousePosition(Vector3 position) { mouse = position; }
		public static void SetScroll(Vector2 delta) { mouseScrollDelta = delta; }
		public static void SetAxis(string name, float value) { axes[name] = value; }
		public static void SetTouches(params Touch[] touches) { touchList = touches ?? new Touch[0]; }
		public static void SetInputString(string s) { inputString = s ?? ""; }

		internal static void EndFrame()
		{
			previous.Clear();
			previous.UnionWith(held);
			held.ExceptWith(taps);
			taps.Clear();
			previousMouse = mouse;
			mouseScrollDelta = Vector2.zero;
			inputString = "";
		}
		internal static void Reset()
		{
			held.Clear(); previous.Clear(); taps.Clear(); axes.Clear();
			mouse = previousMouse = Vector3.zero;
			mouseScrollDelta = Vector2.zero;
			touchList = new Touch[0];
			inputString = "";
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !previous.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !held.Contains(key) && previous.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool anyKeyDown { get { return held.Any(k => !previous.Contains(k)); } }

		public static float GetAxis(string name)
		{
			if (axes.TryGetValue(name, out float v)) return v;
			if (name == "Mouse X") return (mouse.x - previousMouse.x) * 0.1f;
			if (name == "Mouse Y") return (mouse.y - previousMouse.y) * 0.1f;
			if (name == "Mouse ScrollWheel") return mouseScrollDelta.y * 0.1f;
			// An axis name that the host never set, other than the three mouse names, gives 0 in
			// this stub, unlike Unity, which throws an ArgumentException for an axis that is not
			// set up in its input settings.
			return 0f;
		}
		public static float GetAxisRaw(string name) { float v = GetAxis(name); return name.StartsWith("Mouse") ? v : Math.Sign(v); }
		public static bool GetButton(string name) { return GetAxis(name) != 0; }
		/// <summary>
		/// This stub always returns false, even while GetButton is true, and GetButtonUp below does
		/// the same, unlike Unity, which reports the frame in which a configured button goes down
		/// or up.
		/// </summary>
		public static bool GetButtonDown(string name) { return false; }
		public static bool GetButtonUp(string name) { return false; }

		public static int touchCount { get { return touchList.Length; } }
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
		public static Touch GetTouch(int index) { return touchList[index]; }
	}
}
