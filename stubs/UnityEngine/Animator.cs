// Stand-in for the engine's Animator and AnimatorStateInfo (UnityEngine): plays the states of a controller read from data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string stateName, layerName, tagName;

		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
		public float speed { get; internal set; }
		public float speedMultiplier { get; internal set; }
		public bool loop { get; internal set; }

		public bool IsName(string name) { return stateName != null && (name == stateName || name == layerName + "." + stateName); }
	}

	public class Animator : Behaviour
	{
		[SerializeField] RuntimeAnimatorController controller;
		[SerializeField] float playbackSpeed = 1f;
		public bool keepAnimatorControllerStateOnDisable;

		[NonSerialized] Runtime runtime;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return controller; }
			set { controller = value; runtime = null; }
		}

		public float speed { get { return playbackSpeed; } set { playbackSpeed = value; } }

		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
			}
			return (int)~crc;
		}

		// ---- run-time state ----
		class LayerRun
		{
			public ControllerData.Layer data;
			public ControllerData.State state;
			public AnimationClip clip;
			public float time;
			public bool fresh;
			public int generation;
		}

		class Runtime
		{
			public Animator owner;
			public RuntimeAnimatorController controller;
			public float[] values;
			public Dictionary<int, int> index = new Dictionary<int, int>();
			public LayerRun[] layers;
			public Dictionary<ControllerData.Curve, Action<float>> bindings = new Dictionary<ControllerData.Curve, Action<float>>();
		}

		Runtime R
		{
			get
			{
				if (controller == null) return null;
				if (runtime != null && runtime.owner == this && runtime.controller == controller) return runtime;
				var d = controller.data;
				var r = new Runtime { owner = this, controller = controller, values = d.parameters.Select(p => p.@default).ToArray() };
				for (int i = 0; i < d.parameters.Count; i++) r.index[StringToHash(d.parameters[i].name)] = i;
				r.layers = d.layers.Select(l => new LayerRun { data = l }).ToArray();
				runtime = r;
				foreach (var l in r.layers) Enter(l, l.data.states.FirstOrDefault(s => s.name == l.data.defaultState) ?? l.data.states.FirstOrDefault(), 0f);
				return r;
			}
		}

		void OnDisable()
		{
			if (!keepAnimatorControllerStateOnDisable && (gameObject == null || !gameObject.activeInHierarchy)) runtime = null;
		}

		void Update() { Update(Time.deltaTime); }

		bool Live { get { return gameObject != null && gameObject.activeInHierarchy && !destroyed; } }

		// ---- parameters ----
		int Index(int hash) { var r = R; return r != null && r.index.TryGetValue(hash, out int i) ? i : -1; }
		float Get(int hash) { int i = Index(hash); return i < 0 ? 0f : runtime.values[i]; }
		/// <summary>
		/// An unknown hash is dropped without a message, and the parameter's type is never checked,
		/// so SetFloat on a bool parameter stores the raw value; Unity logs a warning that the
		/// parameter does not exist.
		/// </summary>
		void Set(int hash, float v) { int i = Index(hash); if (i >= 0) runtime.values[i] = v; }

		public void SetTrigger(string name) { Set(StringToHash(name), 1f); }
		public void SetTrigger(int id) { Set(id, 1f); }
		public void ResetTrigger(string name) { Set(StringToHash(name), 0f); }
		public void ResetTrigger(int id) { Set(id, 0f); }
		public void SetBool(string name, bool value) { Set(StringToHash(name), value ? 1f : 0f); }
		public void SetBool(int id, bool value) { Set(id, value ? 1f : 0f); }
		public bool GetBool(string name) { return Get(StringToHash(name)) != 0f; }
		public bool GetBool(int id) { return Get(id) != 0f; }
		public void SetFloat(string name, float value) { Set(StringToHash(name), value); }
		public void SetFloat(int id, float value) { Set(id, value); }
		public float GetFloat(string name) { return Get(StringToHash(name)); }
		public float GetFloat(int id) { return Get(id); }

		// ---- states ----
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			var r = R;
			if (r == null || !Live) return;
			for (int i = 0; i < r.layers.Length; i++)
			{
				if (layer >= 0 && i != layer) continue;
				LayerRun l = r.layers[i];
				var s = l.data.states.FirstOrDefault(x => StringToHash(x.name) == stateNameHash || StringToHash(l.data.name + "." + x.name) == stateNameHash);
				if (s == null) continue;
				if (float.IsNegativeInfinity(normalizedTime))
				{
					if (l.state != s) Enter(l, s, 0f);
				}
				else Enter(l, s, normalizedTime * s.length);
				return;
			}
			Debug.LogWarning("Animator.Play: state " + stateNameHash + " not found on " + name);
		}

		/// <summary>
		/// Empty in this stub; Unity's StopPlayback leaves the recorder's playback mode.
		/// </summary>
		public void StopPlayback() { }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			var r = R;
			if (r == null || layerIndex < 0 || layerIndex >= r.layers.Length) return default;
			LayerRun l = r.layers[layerIndex];
			if (l.state == null) return default;
			return new AnimatorStateInfo
			{
				stateName = l.state.name, layerName = l.data.name, tagName = l.state.tag ?? "",
				length = l.state.length, normalizedTime = l.state.length > 0f ? l.time / l.state.length : 0f,
				speed = l.state.speed, speedMultiplier = Multiplier(l.state), loop = l.state.loop,
			};
		}

		void Enter(LayerRun l, ControllerData.State s, float time)
		{
			l.state = s;
			l.clip = s == null ? null : controller.clipsByState[l.data.name + "." + s.name];
			l.time = time;
			l.fresh = true;
			l.generation++;
		}

		float Multiplier(ControllerData.State s)
		{
			string p = s.speedParameter ?? controller.data.layers.First(x => x.states.Contains(s)).speedParameter;
			return p == null ? 1f : GetFloat(p);
		}

		// ---- stepping ----
		/// <summary>Advances every layer by deltaTime * speed: transitions, clip curves, then the clip events crossed.</summary>
		public void Update(float deltaTime)
		{
			var r = R;
			if (r == null || !Live) return;
			// Every layer is stepped and its curves written at full strength in array order, so
			// where two layers drive the same member the later layer wins; Unity weights and
			// blends layers.
			foreach (LayerRun l in r.layers) Step(l, deltaTime * playbackSpeed);
		}

		void Step(LayerRun l, float dt)
		{
			for (int guard = 0; guard < 16 && l.state != null && runtime != null; guard++)
			{
				// A transition switches state at once and its duration is never read, whereas
				// Unity cross-fades between the two states over that duration.
				var instant = l.data.transitions.OrderBy(t => IsAny(t) ? 0 : 1).FirstOrDefault(t => Applies(l, t));
				if (instant != null) { Take(l, instant); continue; }

				float advance = dt * l.state.speed * Multiplier(l.state);
				float t0 = l.time, t1 = t0 + advance;
				if (!l.state.loop && t1 < 0f) t1 = 0f;
				float len = l.state.length;
				ControllerData.Transition exit = null;
				float cross = float.MaxValue;
				if (advance > 0f && len > 0f)
					foreach (var t in l.data.transitions)
					{
						if (!t.hasExitTime || t.from != l.state.name || !Holds(t)) continue;
						float n0 = t0 / len, x = t.exitTime;
						if (l.state.loop && x < 1f) x += Mathf.Floor(n0 - x) + 1f;
						if (x > n0 && x * len <= t1 && x * len < cross) { cross = x * len; exit = t; }
					}
				if (exit == null) { Advance(l, t0, t1); return; }
				int gen = l.generation;
				Advance(l, t0, cross);
				if (l.generation != gen || runtime == null) return;
				dt *= (t1 - cross) / (t1 - t0);
				Take(l, exit);
			}
		}

		static bool IsAny(ControllerData.Transition t) { return t.from == "Any" || t.from == "Any State"; }

		bool Applies(LayerRun l, ControllerData.Transition t)
		{
			bool fromAny = IsAny(t);
			if (!fromAny && t.from != l.state.name) return false;
			if (fromAny && t.to == l.state.name && !t.canTransitionToSelf) return false;
			if (t.hasExitTime)
			{
				if (l.state.loop || l.state.length <= 0f || l.time / l.state.length < t.exitTime) return false;
			}
			else if (t.conditions.Count == 0) return false;
			return Holds(t);
		}

		bool Holds(ControllerData.Transition t)
		{
			foreach (var c in t.conditions)
			{
				float v = GetFloat(c.parameter);
				bool ok;
				switch (c.mode)
				{
					case "If": ok = v != 0f; break;
					case "IfNot": ok = v == 0f; break;
					case "Greater": ok = v > c.threshold; break;
					case "Less": ok = v < c.threshold; break;
					case "Equals": ok = v == c.threshold; break;
					case "NotEqual": ok = v != c.threshold; break;
					default: ok = false; break;
				}
				if (!ok) return false;
			}
			return true;
		}

		void Take(LayerRun l, ControllerData.Transition t)
		{
			foreach (var c in t.conditions)
			{
				var p = controller.data.parameters.FirstOrDefault(x => x.name == c.parameter);
				if (p != null && p.type == AnimatorControllerParameterType.Trigger) ResetTrigger(c.parameter);
			}
			var s = l.data.states.First(x => x.name == t.to);
			Enter(l, s, t.offset * s.length);
		}

		void Advance(LayerRun l, float t0, float t1)
		{
			int gen = l.generation;
			bool fresh = l.fresh;
			l.fresh = false;
			l.time = t1;
			Apply(l);
			AnimationClip clip = l.clip;
			float len = clip.clipLength;
			if (t1 < t0 || (t1 == t0 && !fresh)) return;
			var events = clip.eventList.ToArray();
			int k0 = 0, k1 = 0;
			if (clip.loop && len > 0f) { k0 = (int)Mathf.Floor(t0 / len); k1 = (int)Mathf.Floor(t1 / len); }
			for (int k = k0; k <= k1; k++)
				foreach (AnimationEvent e in events)
				{
					float at = e.time + k * len;
					if (!(at > t0 || (fresh && at == t0)) || at > t1) continue;
					if (l.generation != gen || runtime == null || !Live) return;
					Fire(e, clip);
				}
		}

		void Fire(AnimationEvent e, AnimationClip clip)
		{
			bool received = false;
			foreach (Component c in gameObject.GetComponents<MonoBehaviour>())
			{
				MethodInfo m = EventMethod(c.GetType(), e.functionName);
				if (m == null) continue;
				received = true;
				ParameterInfo[] ps = m.GetParameters();
				object[] args = null;
				if (ps.Length == 1)
				{
					Type pt = ps[0].ParameterType;
					object a = pt == typeof(string) ? e.stringParameter
						: pt == typeof(float) ? e.floatParameter
						: pt == typeof(int) ? e.intParameter
						: pt == typeof(AnimationEvent) ? e.Copy()
						: (object)e.objectReferenceParameter;
					args = new[] { a };
				}
				Engine.Call(c, m, args);
			}
			if (!received) Debug.LogError("AnimationEvent '" + e.functionName + "' on animation '" + clip.name + "' has no receiver on " + name);
		}

		static readonly Dictionary<(Type, string), MethodInfo> eventMethods = new Dictionary<(Type, string), MethodInfo>();

		static MethodInfo EventMethod(Type type, string name)
		{
			if (eventMethods.TryGetValue((type, name), out var m)) return m;
			for (Type x = type; m == null && x != null && x.Assembly != typeof(Animator).Assembly; x = x.BaseType)
				m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethod);
			return eventMethods[(type, name)] = m;
		}

		// ---- curves ----
		void Apply(LayerRun l)
		{
			AnimationClip clip = l.clip;
			float len = clip.clipLength;
			float t = clip.loop && len > 0f ? l.time - Mathf.Floor(l.time / len) * len : Mathf.Clamp(l.time, 0f, len);
			foreach (var curve in clip.curves)
			{
				if (!runtime.bindings.TryGetValue(curve, out var write)) runtime.bindings[curve] = write = Bind(curve);
				write?.Invoke(curve.Evaluate(t));
			}
		}

		Action<float> Bind(ControllerData.Curve curve)
		{
			Transform target = string.IsNullOrEmpty(curve.path) ? transform : transform.Find(curve.path);
			if (target == null) { Debug.LogWarning("Animator: no object at path '" + curve.path + "' under " + name); return null; }
			if (curve.component == "Animator")
			{
				var p = controller.data.parameters.FirstOrDefault(x => x.name == curve.property);
				if (p == null) return null;
				int hash = StringToHash(p.name);
				if (p.type == AnimatorControllerParameterType.Float) return v => Set(hash, v);
				if (p.type == AnimatorControllerParameterType.Int) return v => Set(hash, Mathf.Round(v));
				return v => Set(hash, v > 0.5f ? 1f : 0f);
			}
			if (curve.component == "GameObject") return v => target.gameObject.SetActive(v > 0.5f);
			Component comp = target.gameObject.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == curve.component || c.GetType().FullName == curve.component);
			if (comp == null) { Debug.LogWarning("Animator: no " + curve.component + " on " + target.name); return null; }
			string[] parts = curve.property.Split('.');
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			FieldInfo f = null;
			PropertyInfo prop = null;
			for (Type x = comp.GetType(); x != null && f == null && prop == null; x = x.BaseType)
			{
				f = x.GetField(parts[0], all | BindingFlags.DeclaredOnly);
				if (f == null) prop = x.GetProperty(parts[0], all | BindingFlags.DeclaredOnly);
			}
			if (f == null && prop == null) { Debug.LogWarning("Animator: no member " + curve.property + " on " + curve.component); return null; }
			Type mt = f != null ? f.FieldType : prop.PropertyType;
			Func<object> get = () => f != null ? f.GetValue(comp) : prop.GetValue(comp);
			Action<object> set = o => { if (f != null) f.SetValue(comp, o); else prop.SetValue(comp, o); };
			if (parts.Length == 1) return v => set(Convert(v, mt));
			FieldInfo sub = mt.GetField(parts[1], all);
			if (sub == null) return null;
			return v =>
			{
				object boxed = get();
				sub.SetValue(boxed, Convert(v, sub.FieldType));
				set(boxed);
			};
		}

		static object Convert(float v, Type t)
		{
			if (t == typeof(float)) return v;
			if (t == typeof(bool)) return v > 0.5f;
			if (t == typeof(int)) return (int)Math.Round(v);
			if (t == typeof(double)) return (double)v;
			if (t.IsEnum) return Enum.ToObject(t, (int)Math.Round(v));
			return System.Convert.ChangeType(v, t);
		}
	}
}
