// Stand-in for the engine's animation assets (UnityEngine): RuntimeAnimatorController, AnimationClip, AnimationEvent, Animation, AnimationState; controllers are read from Resources/Animators/<Name>.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	public class AnimationEvent
	{
		public float time;
		public string functionName;
		public string stringParameter;
		public float floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;

		internal AnimationEvent Copy() { return (AnimationEvent)MemberwiseClone(); }
	}

	public class AnimationClip : Object
	{
		[NonSerialized] internal float clipLength;
		[NonSerialized] internal bool loop;
		[NonSerialized] internal List<AnimationEvent> eventList = new List<AnimationEvent>();
		[NonSerialized] internal List<ControllerData.Curve> curves = new List<ControllerData.Curve>();

		public float length { get { return clipLength; } }

		// The engine hands out copies: editing an element of the array changes nothing until the array is assigned back.
		public AnimationEvent[] events
		{
			get { return eventList.Select(e => e.Copy()).ToArray(); }
			set { eventList = (value ?? new AnimationEvent[0]).Select(e => e.Copy()).OrderBy(e => e.time).ToList(); }
		}

		public void AddEvent(AnimationEvent evt)
		{
			eventList.Add(evt.Copy());
			eventList = eventList.OrderBy(e => e.time).ToList();
		}
	}

	public class RuntimeAnimatorController : Object
	{
		[NonSerialized] internal ControllerData data;
		[NonSerialized] internal Dictionary<string, AnimationClip> clipsByState = new Dictionary<string, AnimationClip>();

		static readonly Dictionary<string, RuntimeAnimatorController> loaded = new Dictionary<string, RuntimeAnimatorController>();

		public AnimationClip[] animationClips { get { return clipsByState.Values.Distinct().ToArray(); } }

		/// <summary>Loads (once) Resources/Animators/name.json from the program's folder.</summary>
		public static RuntimeAnimatorController Load(string name)
		{
			if (loaded.TryGetValue(name, out var c)) return c;
			string path = Path.Combine(AppContext.BaseDirectory, "Resources", "Animators", name + ".json");
			return loaded[name] = FromJson(File.ReadAllText(path), name);
		}

		public static RuntimeAnimatorController FromJson(string json, string name = null)
		{
			var data = JsonConvert.DeserializeObject<ControllerData>(json);
			var c = new RuntimeAnimatorController { data = data, name = name ?? data.name };
			var clips = new Dictionary<string, AnimationClip>();
			foreach (var layer in data.layers)
				foreach (var s in layer.states)
				{
					string clipName = s.clip ?? s.name;
					if (!clips.TryGetValue(clipName, out var clip))
					{
						clip = new AnimationClip { name = clipName, clipLength = s.length, loop = s.loop, curves = s.curves ?? new List<ControllerData.Curve>() };
						clip.events = (s.events ?? new List<ControllerData.Event>()).Select(e => new AnimationEvent
						{
							time = e.time, functionName = e.function, stringParameter = e.@string, floatParameter = e.@float, intParameter = e.@int
						}).ToArray();
						clips[clipName] = clip;
					}
					c.clipsByState[layer.name + "." + s.name] = clip;
				}
			return c;
		}
	}

	/// <summary>The controller file: parameters, layers of states with their clips, and transitions.</summary>
	public class ControllerData
	{
		public string name;
		public List<Parameter> parameters = new List<Parameter>();
		public List<Layer> layers = new List<Layer>();

		public class Parameter { public string name; public AnimatorControllerParameterType type; public float @default; }
		public class Layer
		{
			public string name = "Base Layer";
			public string defaultState, speedParameter;
			public List<State> states = new List<State>();
			public List<Transition> transitions = new List<Transition>();
		}
		public class State
		{
			public string name, tag, clip, speedParameter;
			public float length = 1f, speed = 1f;
			public bool loop;
			public List<Curve> curves;
			public List<Event> events;
		}
		/// <summary>path: child path from the Animator's object ("" for itself); component: "Animator" (its parameters), "GameObject" (m_IsActive) or a component type name; property: a field or property, with .x/.y/.z/.w for a member of a struct.</summary>
		public class Curve
		{
			public string path = "", component, property;
			public bool stepped;
			public float[][] keys;

			internal float Evaluate(float t)
			{
				if (keys == null || keys.Length == 0) return 0f;
				if (t <= keys[0][0]) return keys[0][1];
				for (int i = 1; i < keys.Length; i++)
					if (t < keys[i][0])
					{
						float[] a = keys[i - 1], b = keys[i];
						return stepped ? a[1] : a[1] + (b[1] - a[1]) * (t - a[0]) / (b[0] - a[0]);
					}
				return keys[keys.Length - 1][1];
			}
		}
		public class Event { public float time; public string function, @string; public float @float; public int @int; }
		public class Transition
		{
			public string from, to;
			public List<Condition> conditions = new List<Condition>();
			public bool hasExitTime, canTransitionToSelf;
			public float exitTime, duration, offset;
		}
		/// <summary>mode: If, IfNot (bool or trigger), Greater, Less, Equals, NotEqual (float or int).</summary>
		public class Condition { public string parameter; public string mode = "If"; public float threshold; }
	}

	// Named by the game only as field types.
	public class AnimationState { }

	public class Animation : Behaviour { }
}
