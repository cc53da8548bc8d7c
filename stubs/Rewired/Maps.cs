// Stand-in for the Rewired input package's actions and controller maps (Rewired, Rewired.Dev): actions, element maps (which key or gamepad element drives which action) and the assignment used to remap them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired.Dev
{
	[AttributeUsage(AttributeTargets.Field)]
	public class ActionIdFieldInfoAttribute : Attribute { public string categoryName; public string friendlyName; }

	[AttributeUsage(AttributeTargets.Field)]
	public class PlayerIdFieldInfoAttribute : Attribute { public string friendlyName; }
}

namespace Rewired
{
	public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2, Custom = 20 }
	public enum InputActionType { Axis = 0, Button = 1 }
	public enum AxisRange { Full = 0, Positive = 1, Negative = 2 }
	public enum Pole { Positive = 0, Negative = 1 }
	public enum ControllerElementType { Axis = 0, Button = 1, CompoundElement = 2 }

	public class InputAction
	{
		public int id { get; internal set; }
		public string name { get; internal set; }
		public string descriptiveName { get; internal set; }
		public string positiveDescriptiveName { get; internal set; }
		public string negativeDescriptiveName { get; internal set; }
		public InputActionType type { get; internal set; }
		public int categoryId { get; internal set; }
	}

	/// <summary>One binding: a key (keyboard) or an element (gamepad) feeding one action.</summary>
	public class ActionElementMap
	{
		static int nextId = 1;

		public int id { get; internal set; } = nextId++;
		public int actionId { get; internal set; }
		public ControllerElementType elementType { get; internal set; }
		public int elementIdentifierId { get; internal set; }
		public string elementIdentifierName { get; internal set; }
		public AxisRange axisRange { get; internal set; }
		public Pole axisContribution { get; internal set; }
		public bool invert { get; internal set; }
		public KeyCode keyCode { get; internal set; }
		public bool enabled { get; set; } = true;
		public ControllerMap controllerMap { get; internal set; }
		public ControllerType controllerType { get { return controllerMap.controllerType; } }

		/// <summary>This binding's signed contribution to its action now.</summary>
		internal float Value()
		{
			float sign = axisContribution == Pole.Negative ? -1f : 1f;
			if (controllerMap.controllerType == ControllerType.Keyboard)
				return Input.GetKey(keyCode) ? sign : 0f;
			float v = controllerMap.controller is Joystick j ? j.GetElement(elementIdentifierId) : 0f;
			if (elementType == ControllerElementType.Button) return v > 0.5f ? sign : 0f;
			switch (axisRange)
			{
				case AxisRange.Positive: return Mathf.Max(v, 0f) * sign;
				case AxisRange.Negative: return Mathf.Max(-v, 0f) * sign;
				default: return invert ? -v : v;
			}
		}
	}

	/// <summary>What to bind: a key or a gamepad element to an action, replacing the element map elementMapId if it is not -1.</summary>
	public struct ElementAssignment
	{
		public ControllerType type;
		public ControllerElementType elementType;
		public int elementIdentifierId;
		public AxisRange axisRange;
		public KeyCode keyboardKey;
		public int actionId;
		public Pole axisContribution;
		public bool invert;
		public int elementMapId;

		public ElementAssignment(KeyCode keyboardKey, int actionId, Pole axisContribution, int elementMapId = -1)
		{
			this = default;
			type = ControllerType.Keyboard;
			elementType = ControllerElementType.Button;
			this.keyboardKey = keyboardKey;
			elementIdentifierId = (int)keyboardKey;
			this.actionId = actionId;
			this.axisContribution = axisContribution;
			this.elementMapId = elementMapId;
		}

		public ElementAssignment(int elementIdentifierId, AxisRange axisRange, int actionId, Pole axisContribution, bool invert = false, int elementMapId = -1)
		{
			this = default;
			type = ControllerType.Joystick;
			this.elementIdentifierId = elementIdentifierId;
			elementType = Joystick.IsAxis(elementIdentifierId) ? ControllerElementType.Axis : ControllerElementType.Button;
			this.axisRange = axisRange;
			this.actionId = actionId;
			this.axisContribution = axisContribution;
			this.invert = invert;
			this.elementMapId = elementMapId;
		}
	}

	/// <summary>The bindings of one controller (category 0, layout 0).</summary>
	public abstract class ControllerMap
	{
		static int nextId = 1;
		readonly List<ActionElementMap> maps = new List<ActionElementMap>();

		public int id { get; } = nextId++;
		/// <summary>
		/// The category and layout are fixed at 0 in this stub, unlike Rewired, where each
		/// controller map carries the category and layout it was loaded or created with.
		/// </summary>
		public int categoryId { get { return 0; } }
		public int layoutId { get { return 0; } }
		public bool enabled { get; set; } = true;
		public Controller controller { get; internal set; }
		public ControllerType controllerType { get { return controller.type; } }
		public int controllerId { get { return controller.id; } }
		public IList<ActionElementMap> AllMaps { get { return maps.AsReadOnly(); } }

		public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId) { return maps.Where(m => m.actionId == actionId); }
		public ActionElementMap[] GetElementMapsWithAction(int actionId) { return ElementMapsWithAction(actionId).ToArray(); }
		public ActionElementMap GetElementMap(int elementMapId) { return maps.FirstOrDefault(m => m.id == elementMapId); }

		/// <summary>Binds the assignment's key/element to its action, in place of the element map elementMapId when it exists.</summary>
		public bool ReplaceOrCreateElementMap(ElementAssignment a)
		{
			ActionElementMap m = GetElementMap(a.elementMapId);
			if (m == null) { m = new ActionElementMap { controllerMap = this }; maps.Add(m); }
			m.actionId = a.actionId;
			m.axisContribution = a.axisContribution;
			m.axisRange = a.axisRange;
			m.invert = a.invert;
			if (controller.type == ControllerType.Keyboard)
			{
				m.elementType = ControllerElementType.Button;
				m.keyCode = a.keyboardKey;
				m.elementIdentifierId = (int)a.keyboardKey;
				m.elementIdentifierName = Keyboard.KeyName(a.keyboardKey);
			}
			else
			{
				m.elementIdentifierId = a.elementIdentifierId;
				m.elementIdentifierName = Joystick.ElementName(a.elementIdentifierId);
				m.elementType = Joystick.IsAxis(a.elementIdentifierId) ? ControllerElementType.Axis : ControllerElementType.Button;
			}
			// Returns true whatever the assignment holds, unlike Rewired, which reports false when
			// the element map cannot be created or replaced.
			return true;
		}

		public bool DeleteElementMap(int elementMapId) { return maps.RemoveAll(m => m.id == elementMapId) > 0; }
	}

	public class KeyboardMap : ControllerMap { }
	public class JoystickMap : ControllerMap { }
	public class MouseMap : ControllerMap { }

	/// <summary>Per-player input settings (button repeat timing used for menu navigation).</summary>
	public class InputBehavior
	{
		public int id { get; internal set; }
		public string name { get; internal set; }
		public float buttonRepeatDelay { get; set; }
		public float buttonRepeatRate { get; set; } = 30f;
	}

	public class InputMappedEventData { public InputMapper inputMapper; public ActionElementMap actionElementMap; }
	public class StoppedEventData { public InputMapper inputMapper; }

	/// <summary>Listens for the next key (keyboard map) or gamepad element (joystick map) and binds it to the context's action.</summary>
	public class InputMapper
	{
		public enum Status { Idle, Listening }

		public class Context
		{
			public int actionId;
			public AxisRange actionRange;
			public ControllerMap controllerMap;
			public ActionElementMap actionElementMapToReplace;
		}

		public class Options
		{
			public float timeout = 5f;
			public bool allowAxes = true, allowButtons = true;
		}

		public static InputMapper Default { get; } = new InputMapper();
		internal static readonly List<InputMapper> running = new List<InputMapper>();

		public Options options = new Options();
		public Status status { get; private set; }
		public bool isRunning { get { return status == Status.Listening; } }
		public event Action<InputMappedEventData> InputMappedEvent;
		public event Action<StoppedEventData> StoppedEvent;
		Context context;
		float waited;
		int startFrame;

		public bool Start(Context c)
		{
			if (c == null || c.controllerMap == null) return false;
			context = c;
			waited = 0f;
			startFrame = Time.frameCount;
			status = Status.Listening;
			if (!running.Contains(this)) running.Add(this);
			return true;
		}

		public void Stop()
		{
			if (status == Status.Idle) return;
			status = Status.Idle;
			running.Remove(this);
			StoppedEvent?.Invoke(new StoppedEventData { inputMapper = this });
		}

		internal void Poll()
		{
			if (Time.frameCount == startFrame) return;
			waited += Time.unscaledDeltaTime;
			if (options.timeout > 0f && waited > options.timeout) { Stop(); return; }
			Pole pole = context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive;
			int replace = context.actionElementMapToReplace?.id ?? -1;
			ElementAssignment? a = null;
			if (context.controllerMap.controllerType == ControllerType.Keyboard)
			{
				if (!options.allowButtons) return;
				if (ReInput.keyPressed != KeyCode.None) a = new ElementAssignment(ReInput.keyPressed, context.actionId, pole, replace);
			}
			else if (context.controllerMap.controller is Joystick j)
			{
				int e = j.ElementPressedThisFrame();
				if (e < 0) return;
				bool axis = Joystick.IsAxis(e);
				if (axis ? !options.allowAxes : !options.allowButtons) return;
				AxisRange range = !axis || context.actionRange == AxisRange.Full ? AxisRange.Full : (j.GetElement(e) < 0 ? AxisRange.Negative : AxisRange.Positive);
				a = new ElementAssignment(e, range, context.actionId, pole, false, replace);
			}
			if (a == null) return;
			context.controllerMap.ReplaceOrCreateElementMap(a.Value);
			var map = context.controllerMap.GetElementMap(replace) ?? context.controllerMap.AllMaps.Last();
			InputMappedEvent?.Invoke(new InputMappedEventData { inputMapper = this, actionElementMap = map });
			Stop();
		}
	}
}
