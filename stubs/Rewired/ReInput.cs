// Stand-in for the Rewired input package's entry point (Rewired.ReInput): loads the input map from Resources/InputMap.json, keeps the players and controllers, and takes the gamepad state from the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// The input map file: {"actions":[{"id","name","type":"Axis|Button","positiveName","negativeName"}],
	/// "keyboard":[{"action":id,"key":"KeyCode name","contribution":"Positive|Negative"}],
	/// "gamepad":[{"action":id,"element":"LeftStickX|ActionBottom1|DpadUp|...","range":"Full|Positive|Negative","contribution":"Positive|Negative","invert":false}]}.
	/// Keys are read from UnityEngine.Input; the host feeds gamepads with SetGamepadElement / ConnectGamepad / DisconnectGamepad.
	/// The state of a frame is taken at the first look in that frame.
	/// </summary>
	public static class ReInput
	{
		static bool ready;
		static int lastTick = int.MinValue;
		static bool ticking;
		static JArray gamepadBindings;
		static Vector3 lastMouse;
		static readonly bool[] mouseHeld = new bool[3];
		static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
		/// <summary>The first key that went down this frame (KeyCode.None if none did).</summary>
		internal static KeyCode keyPressed;

		/// <summary>
		/// Becomes true on the first look, because Init sets it then; Rewired's isReady stays false
		/// until an Input Manager has initialized the system.
		/// </summary>
		public static bool isReady { get { Init(); Sync(); return ready; } }
		public static PlayerHelper players { get; } = new PlayerHelper();
		public static ControllerHelper controllers { get; } = new ControllerHelper();
		public static MappingHelper mapping { get; } = new MappingHelper();

		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

		/// <summary>Path of the input map; by default Resources/InputMap.json beside the program.</summary>
		public static string InputMapPath = Path.Combine(AppContext.BaseDirectory, "Resources", "InputMap.json");

		static void Init()
		{
			if (ready) return;
			ready = true;
			JObject root = JObject.Parse(File.ReadAllText(InputMapPath));
			foreach (JToken a in root["actions"])
				mapping.actions.Add(new InputAction
				{
					id = (int)a["id"],
					name = (string)a["name"],
					descriptiveName = (string)a["descriptiveName"] ?? (string)a["name"],
					positiveDescriptiveName = (string)a["positiveName"],
					negativeDescriptiveName = (string)a["negativeName"],
					type = (string)a["type"] == "Axis" ? InputActionType.Axis : InputActionType.Button,
				});
			players.players.Add(new Player(0, "Player0"));
			players.system = new Player(9999999, "System");
			controllers.keyboard = new Keyboard { id = 0, name = "Keyboard", hardwareName = "Keyboard" };
			controllers.mouse = new Mouse { id = 0, name = "Mouse", hardwareName = "Mouse" };
			var km = new KeyboardMap { controller = controllers.keyboard };
			foreach (JToken b in root["keyboard"] ?? new JArray())
				km.ReplaceOrCreateElementMap(new ElementAssignment(Enum.Parse<KeyCode>((string)b["key"]), (int)b["action"], ParsePole(b["contribution"])));
			controllers.keyboard.map = km;
			controllers.mouse.map = new MouseMap { controller = controllers.mouse };
			gamepadBindings = (JArray)root["gamepad"] ?? new JArray();
		}

		static Pole ParsePole(JToken t) { return (string)t == "Negative" ? Pole.Negative : Pole.Positive; }

		/// <summary>Takes this frame's state once per frame (Time.frameCount): action values, last active controller, the input mapper.</summary>
		internal static void Sync()
		{
			Init();
			if (ticking || lastTick == Time.frameCount) return;
			ticking = true;
			lastTick = Time.frameCount;
			try
			{
				Controller active = null;
				bool mouseDown = false;
				for (int b = 0; b < 3; b++)
				{
					bool h = Input.GetMouseButton(b);
					if (h && !mouseHeld[b]) mouseDown = true;
					mouseHeld[b] = h;
				}
				if (mouseDown || Input.mousePosition != lastMouse) active = controllers.mouse;
				lastMouse = Input.mousePosition;
				keyPressed = KeyCode.None;
				foreach (KeyCode k in Keyboard.Keys)
				{
					bool h = Input.GetKey(k);
					if (h && !keysHeld.Contains(k) && keyPressed == KeyCode.None) keyPressed = k;
					if (h) keysHeld.Add(k); else keysHeld.Remove(k);
				}
				if (keyPressed != KeyCode.None) active = controllers.keyboard;
				foreach (Joystick j in controllers.joysticks)
					if (j.Tick()) active = j;
				foreach (Player p in players.AllPlayers) p.Tick();
				if (active != null) controllers.SetLastActive(active);
				foreach (InputMapper m in InputMapper.running.ToArray()) m.Poll();
			}
			finally { ticking = false; }
		}

		// ---- host side ----

		/// <summary>Connects a gamepad (given to player 0) with the gamepad bindings of the input map, and returns it.</summary>
		public static Joystick ConnectGamepad(string hardwareName = "Gamepad", Guid hardwareGuid = default)
		{
			Init();
			int id = controllers.joysticks.Count == 0 ? 0 : controllers.joysticks.Max(x => x.id) + 1;
			var j = new Joystick { id = id, name = hardwareName, hardwareName = hardwareName, hardwareTypeGuid = hardwareGuid };
			var map = new JoystickMap { controller = j };
			foreach (JToken b in gamepadBindings)
			{
				int e = Joystick.ElementId((string)b["element"]);
				if (e < 0) throw new ArgumentException("InputMap.json: unknown gamepad element " + b["element"]);
				AxisRange range = Enum.TryParse((string)b["range"], out AxisRange r) ? r : AxisRange.Full;
				map.ReplaceOrCreateElementMap(new ElementAssignment(e, range, (int)b["action"], ParsePole(b["contribution"]), (bool?)b["invert"] ?? false));
			}
			j.map = map;
			controllers.joysticks.Add(j);
			players.players[0].controllers.AddController(j, true);
			ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs { name = j.name, controllerId = j.id, controllerType = ControllerType.Joystick, controller = j });
			return j;
		}

		public static void DisconnectGamepad(int joystickId)
		{
			Joystick j = controllers.GetJoystick(joystickId);
			if (j == null) return;
			j.isConnected = false;
			controllers.joysticks.Remove(j);
			foreach (Player p in players.AllPlayers) p.controllers.RemoveController(j);
			controllers.Forget(j);
			ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs { name = j.name, controllerId = j.id, controllerType = ControllerType.Joystick, controller = j });
		}

		public static void SetGamepadElement(string element, float value, int joystickId = -1)
		{
			Init();
			if (controllers.joysticks.Count == 0) ConnectGamepad();
			Joystick j = joystickId < 0 ? controllers.joysticks[0] : controllers.GetJoystick(joystickId);
			int e = Joystick.ElementId(element);
			if (j == null || e < 0) throw new ArgumentException("No gamepad element " + element + " on joystick " + joystickId);
			j.SetElement(e, value);
		}

		/// <summary>Forgets players, controllers, remaps and the map file (it is read again on next use).</summary>
		public static void Reset()
		{
			ready = false;
			lastTick = int.MinValue;
			players.players.Clear();
			players.system = null;
			controllers.joysticks.Clear();
			controllers.lastActive = null;
			mapping.actions.Clear();
			InputMapper.running.Clear();
			lastMouse = Vector3.zero;
			keysHeld.Clear();
			keyPressed = KeyCode.None;
			Array.Clear(mouseHeld, 0, 3);
		}

		public class PlayerHelper
		{
			internal readonly List<Player> players = new List<Player>();
			internal Player system;

			public IList<Player> Players { get { Init(); return players.AsReadOnly(); } }
			public IList<Player> AllPlayers { get { Init(); return players.Concat(new[] { system }).ToList(); } }
			public Player GetPlayer(int playerId) { Init(); return playerId == system.id ? system : players.FirstOrDefault(p => p.id == playerId); }
			public Player GetPlayer(string name) { Init(); return AllPlayers.FirstOrDefault(p => p.name == name); }
		}

		public class ControllerHelper
		{
			internal Keyboard keyboard;
			internal Mouse mouse;
			internal readonly List<Joystick> joysticks = new List<Joystick>();
			internal Controller lastActive;
			event ActiveControllerChangedDelegate changed;

			public Keyboard Keyboard { get { Init(); return keyboard; } }
			public Mouse Mouse { get { Init(); return mouse; } }
			public IList<Joystick> Joysticks { get { Init(); return joysticks.AsReadOnly(); } }
			public int joystickCount { get { Init(); return joysticks.Count; } }

			public Joystick GetJoystick(int joystickId) { Init(); return joysticks.FirstOrDefault(j => j.id == joystickId); }
			public bool IsJoystickAssigned(int joystickId) { Init(); return players.AllPlayers.Any(p => p.controllers.ContainsController(ControllerType.Joystick, joystickId)); }

			public Controller GetLastActiveController() { Sync(); return lastActive; }
			public ControllerType GetLastActiveControllerType() { Sync(); return lastActive?.type ?? ControllerType.Keyboard; }
			public void AddLastActiveControllerChangedDelegate(ActiveControllerChangedDelegate d) { changed += d; }
			public void RemoveLastActiveControllerChangedDelegate(ActiveControllerChangedDelegate d) { changed -= d; }

			/// <summary>
			/// Mouse buttons are not checked, though Rewired's GetAnyButton and GetAnyButtonDown
			/// cover every controller, the mouse included; the keyboard side of GetAnyButtonDown
			/// relies only on keyPressed, the first key that went down this frame.
			/// </summary>
			public bool GetAnyButton() { Sync(); return keysHeld.Count > 0 || joysticks.Any(j => j.AnyButton(true)); }
			public bool GetAnyButtonDown() { Sync(); return keyPressed != KeyCode.None || joysticks.Any(j => j.AnyButton(true) && !j.AnyButton(false)); }

			internal void SetLastActive(Controller c)
			{
				foreach (Player p in players.AllPlayers)
					if (p.controllers.ContainsController(c))
					{
						p.controllers.lastActive = c;
						if (c is Joystick) p.controllers.lastActiveJoystick = c;
					}
				if (c == lastActive) return;
				lastActive = c;
				changed?.Invoke(c);
			}

			internal void Forget(Joystick j)
			{
				foreach (Player p in players.AllPlayers)
				{
					if (p.controllers.lastActive == j) p.controllers.lastActive = null;
					if (p.controllers.lastActiveJoystick == j) p.controllers.lastActiveJoystick = null;
				}
				if (lastActive == j) SetLastActive(keyboard);
			}
		}

		public class MappingHelper
		{
			internal readonly List<InputAction> actions = new List<InputAction>();

			public IList<InputAction> Actions { get { Init(); return actions.AsReadOnly(); } }
			public InputAction GetAction(int actionId) { Init(); return actions.FirstOrDefault(a => a.id == actionId); }
			/// <summary>By name; an underscore matches a space ("Pan_Horizontal" finds "Pan Horizontal").</summary>
			public InputAction GetAction(string name)
			{
				Init();
				string n = name?.Replace('_', ' ');
				return actions.FirstOrDefault(a => string.Equals(a.name, n, StringComparison.OrdinalIgnoreCase));
			}
		}
	}
}
