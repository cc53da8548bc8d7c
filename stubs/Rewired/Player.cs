// Stand-in for the Rewired input package's Player (Rewired): buttons and axes of the actions, worked out from its controllers' maps each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public class Player
	{
		const float ButtonThreshold = 0.5f;
		readonly Dictionary<int, float> now = new Dictionary<int, float>(), before = new Dictionary<int, float>(), held = new Dictionary<int, float>();

		public int id { get; internal set; }
		public string name { get; internal set; }
		public string descriptiveName { get; internal set; }
		public bool isPlaying { get; set; } = true;
		public ControllerHelper controllers { get; }

		internal Player(int id, string name)
		{
			this.id = id;
			this.name = descriptiveName = name;
			controllers = new ControllerHelper(this);
		}

		/// <summary>Called once a frame: the values of the previous frame become `before`.</summary>
		internal void Tick()
		{
			before.Clear();
			foreach (var p in now) before[p.Key] = p.Value;
			now.Clear();
			foreach (InputAction a in ReInput.mapping.Actions)
			{
				float v = 0f;
				foreach (ControllerMap map in controllers.Maps())
					if (map.enabled)
						foreach (ActionElementMap m in map.ElementMapsWithAction(a.id))
							if (m.enabled) v += m.Value();
				now[a.id] = Mathf.Clamp(v, -1f, 1f);
				bool same = Mathf.Abs(now[a.id]) > ButtonThreshold && before.TryGetValue(a.id, out float b) && Mathf.Sign(b) == Mathf.Sign(now[a.id]) && Mathf.Abs(b) > ButtonThreshold;
				held[a.id] = same ? held[a.id] + Time.unscaledDeltaTime : 0f;
			}
		}

		float Value(int actionId, bool previous) { ReInput.Sync(); return (previous ? before : now).TryGetValue(actionId, out float v) ? v : 0f; }
		static int Id(string actionName) { return ReInput.mapping.GetAction(actionName)?.id ?? -1; }

		bool Pos(int a, bool prev) { return Value(a, prev) > ButtonThreshold; }
		bool Neg(int a, bool prev) { return Value(a, prev) < -ButtonThreshold; }

		public float GetAxis(int actionId) { return Value(actionId, false); }
		public float GetAxis(string actionName) { return GetAxis(Id(actionName)); }
		/// <summary>
		/// Gives the same value as GetAxis; Rewired's GetAxisRaw instead leaves out the Input
		/// Behavior processing, such as axis sensitivity, that GetAxis applies.
		/// </summary>
		public float GetAxisRaw(int actionId) { return Value(actionId, false); }
		public float GetAxisRaw(string actionName) { return GetAxisRaw(Id(actionName)); }
		public float GetAxisPrev(int actionId) { return Value(actionId, true); }
		public float GetAxisPrev(string actionName) { return GetAxisPrev(Id(actionName)); }

		public bool GetButton(int actionId) { return Pos(actionId, false); }
		public bool GetButton(string actionName) { return GetButton(Id(actionName)); }
		public bool GetButtonDown(int actionId) { return Pos(actionId, false) && !Pos(actionId, true); }
		public bool GetButtonDown(string actionName) { return GetButtonDown(Id(actionName)); }
		public bool GetButtonUp(int actionId) { return !Pos(actionId, false) && Pos(actionId, true); }
		public bool GetButtonUp(string actionName) { return GetButtonUp(Id(actionName)); }

		public bool GetNegativeButton(int actionId) { return Neg(actionId, false); }
		public bool GetNegativeButtonDown(int actionId) { return Neg(actionId, false) && !Neg(actionId, true); }
		public bool GetNegativeButtonDown(string actionName) { return GetNegativeButtonDown(Id(actionName)); }
		public bool GetNegativeButtonUp(int actionId) { return !Neg(actionId, false) && Neg(actionId, true); }

		IEnumerable<int> Ids { get { return ReInput.mapping.Actions.Select(a => a.id); } }
		public bool GetAnyButton() { return Ids.Any(GetButton); }
		public bool GetAnyButtonDown() { return Ids.Any(GetButtonDown); }
		public bool GetAnyButtonUp() { return Ids.Any(GetButtonUp); }
		public bool GetAnyNegativeButton() { return Ids.Any(GetNegativeButton); }
		public bool GetAnyNegativeButtonDown() { return Ids.Any(GetNegativeButtonDown); }
		public bool GetAnyNegativeButtonUp() { return Ids.Any(GetNegativeButtonUp); }

		/// <summary>The controllers assigned to a player: the keyboard, the mouse and every connected gamepad (all go to player 0).</summary>
		public class ControllerHelper
		{
			readonly Player player;
			internal readonly List<Joystick> joysticks = new List<Joystick>();
			internal Controller lastActive, lastActiveJoystick;

			internal ControllerHelper(Player p) { player = p; maps = new MapHelper(this); }

			public MapHelper maps { get; }
			/// <summary>
			/// Derived from the player id and read-only, so only player 0 holds the keyboard and
			/// mouse, whereas Rewired lets hasKeyboard and hasMouse be set to assign them to a
			/// player.
			/// </summary>
			public bool hasKeyboard { get { return player.id == 0; } }
			public bool hasMouse { get { return player.id == 0; } }
			public Keyboard Keyboard { get { return hasKeyboard ? ReInput.controllers.Keyboard : null; } }
			public Mouse Mouse { get { return hasMouse ? ReInput.controllers.Mouse : null; } }
			public int joystickCount { get { return joysticks.Count; } }
			public IList<Joystick> Joysticks { get { return joysticks.AsReadOnly(); } }

			internal IEnumerable<Controller> All()
			{
				if (hasKeyboard) yield return Keyboard;
				if (hasMouse) yield return Mouse;
				foreach (Joystick j in joysticks) yield return j;
			}

			internal IEnumerable<ControllerMap> Maps() { return All().Where(c => c.map != null && c.isConnected).Select(c => c.map); }

			public bool ContainsController(ControllerType type, int controllerId) { return All().Any(c => c.type == type && c.id == controllerId); }
			public bool ContainsController(Controller controller) { return All().Contains(controller); }

			public Controller GetLastActiveController() { ReInput.Sync(); return lastActive; }
			public Controller GetLastActiveController(ControllerType type)
			{
				ReInput.Sync();
				if (type == ControllerType.Joystick) return lastActiveJoystick;
				return lastActive != null && lastActive.type == type ? lastActive : null;
			}

			public void AddController(Controller controller, bool removeFromOtherPlayers)
			{
				if (!(controller is Joystick j) || joysticks.Contains(j)) return;
				if (removeFromOtherPlayers) foreach (Player p in ReInput.players.AllPlayers) p.controllers.joysticks.Remove(j);
				joysticks.Add(j);
			}

			public void RemoveController(Controller controller) { if (controller is Joystick j) joysticks.Remove(j); }
		}

		public class MapHelper
		{
			readonly ControllerHelper owner;
			readonly Dictionary<int, InputBehavior> behaviors = new Dictionary<int, InputBehavior>();
			internal MapHelper(ControllerHelper o) { owner = o; }

			/// <summary>The player's input behavior with that id (0 "Default", 1 "Movement"), made on first use.</summary>
			public InputBehavior GetInputBehavior(int inputBehaviorId)
			{
				if (!behaviors.TryGetValue(inputBehaviorId, out InputBehavior b))
					behaviors[inputBehaviorId] = b = new InputBehavior { id = inputBehaviorId, name = inputBehaviorId == 0 ? "Default" : "Movement" };
				return b;
			}

			IEnumerable<ControllerMap> Of(ControllerType type) { return owner.All().Where(c => c.type == type && c.map != null).Select(c => c.map); }

			public ControllerMap GetMap(ControllerType type, int controllerId, int categoryId, int layoutId)
			{
				// Only category 0 with layout 0 is served here, so any other pair gives null,
				// while Rewired returns the map loaded for that category and layout.
				return categoryId == 0 && layoutId == 0 ? Of(type).FirstOrDefault(m => m.controllerId == controllerId) : null;
			}
			public ControllerMap GetMap(Controller controller, int categoryId, int layoutId) { return GetMap(controller.type, controller.id, categoryId, layoutId); }

			public int GetElementMapsWithAction(ControllerType type, int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
			{
				int before = results.Count;
				foreach (ControllerMap m in Of(type))
					if (!skipDisabledMaps || m.enabled)
						results.AddRange(m.ElementMapsWithAction(actionId));
				return results.Count - before;
			}
		}
	}
}
