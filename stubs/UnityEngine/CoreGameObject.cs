// Stand-in for the engine's GameObject, Component, Behaviour and MonoBehaviour (UnityEngine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool selfActive = true;
		internal bool dontDestroyOnLoad;
		internal bool isPrefabRoot;
		internal bool pendingDestroy;
		internal bool destroying;
		Transform cachedTransform;

		/// <summary>
		/// Any string is accepted as a tag here, while Unity throws when a tag that is not defined
		/// in the project is assigned.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// Any int is stored as the layer here, while Unity rejects a value outside 0 to 31 and
		/// logs an error.
		/// </summary>
		public int layer;
		public bool isStatic;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { AddComponent(typeof(Transform)); Engine.Register(this); }
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool raw) { this.name = name; }

		public Transform transform { get { return cachedTransform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return selfActive; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = cachedTransform; t != null; t = t.parentTransform)
					if (!t.gameObject.selfActive || t.gameObject.destroying) return false;
				return true;
			}
		}
		internal bool IsPrefab { get { return cachedTransform.root.gameObject.isPrefabRoot; } }
		internal bool Live { get { return !destroyed && !IsPrefab && activeInHierarchy; } }

		/// <summary>
		/// A tag that is not defined just compares unequal here, while Unity logs an error for it.
		/// </summary>
		public bool CompareTag(string t) { return tag == t; }

		public void SetActive(bool value)
		{
			if (selfActive == value) return;
			var before = Engine.ActiveSnapshot(this);
			selfActive = value;
			Engine.ApplyActivation(before);
		}

		public Component AddComponent(Type type)
		{
			if (type.IsAbstract) throw new ArgumentException("cannot add abstract component " + type);
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
			var c = (Component)Activator.CreateInstance(type, true);
			if (c is Transform nt && cachedTransform != null)
			{
				if (cachedTransform.GetType() == type) return cachedTransform;
				ReplaceTransform(nt);
				return nt;
			}
			Attach(c);
			Serializer.FillNulls(c);
			if (!IsPrefab && activeInHierarchy) Engine.Activate(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		internal void Attach(Component c)
		{
			c.owner = this;
			components.Add(c);
			if (c is Transform t && cachedTransform == null) cachedTransform = t;
			Engine.Track(c);
		}
		internal void Detach(Component c) { components.Remove(c); }
		void ReplaceTransform(Transform nt)
		{
			Transform old = cachedTransform;
			nt.owner = this;
			nt.CopyFrom(old);
			nt.parentTransform = old.parentTransform;
			if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = nt;
			nt.children = old.children;
			foreach (Transform ch in nt.children) ch.parentTransform = nt;
			components[components.IndexOf(old)] = nt;
			cachedTransform = nt;
			old.destroyed = true;
			Engine.Track(nt);
			Serializer.FillNulls(nt);
		}

		public Component GetComponent(Type type) { return transform.GetComponent(type); }
		public T GetComponent<T>() { return transform.GetComponent<T>(); }
		public Component GetComponent(string type) { return transform.GetComponent(type); }
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
		public T[] GetComponents<T>() { return transform.GetComponents<T>(); }
		public void GetComponents<T>(List<T> results) { transform.GetComponents(results); }
		public Component[] GetComponents(Type type) { return transform.GetComponents(type); }
		public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return transform.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type type) { return transform.GetComponentInChildren(type); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return transform.GetComponentInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return transform.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return transform.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { transform.GetComponentsInChildren(includeInactive, results); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return transform.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return transform.GetComponentInParent<T>(); }
		public T GetComponentInParent<T>(bool includeInactive) { return transform.GetComponentInParent<T>(includeInactive); }
		public Component GetComponentInParent(Type type) { return transform.GetComponentInParent(type); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return transform.GetComponentsInParent<T>(includeInactive); }

		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject r in Engine.SceneObjects().Where(g => g.transform.parent == null && g.name == rootName))
				{
					Transform t = slash < 0 ? r.transform : r.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject owner;
		[NonSerialized] internal bool awoken, started, enabledSent;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner?.transform; } }
		public override string name { get { return owner != null ? owner.name : base.name; } set { if (owner != null) owner.name = value; else base.name = value; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }
		public bool CompareTag(string t) { return owner.tag == t; }

		public Component GetComponent(Type type) { return owner.components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { return owner.components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed); }
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
		public T[] GetComponents<T>() { return owner.components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
		public Component[] GetComponents(Type type) { return owner.components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray(); }

		IEnumerable<Component> InChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !owner.activeInHierarchy) yield break;
			foreach (Transform t in transform.SelfAndDescendants())
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
				foreach (Component c in t.gameObject.components.ToArray())
					if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
			}
		}
		IEnumerable<Component> InParent(Type type, bool includeInactive)
		{
			for (Transform t = transform; t != null; t = t.parentTransform)
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
				foreach (Component c in t.gameObject.components)
					if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
			}
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)InChildren(typeof(T), includeInactive).FirstOrDefault(); }
		public Component GetComponentInChildren(Type type) { return InChildren(type, false).FirstOrDefault(); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return InChildren(type, includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return InChildren(type, includeInactive).ToArray(); }
		public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
		public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)InParent(typeof(T), includeInactive).FirstOrDefault(); }
		public Component GetComponentInParent(Type type) { return InParent(type, false).FirstOrDefault(); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return InParent(typeof(T), includeInactive).Cast<T>().ToArray(); }
	}

	public class Behaviour : Component
	{
		[NonSerialized] bool isEnabled = true;
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (owner != null && awoken && !destroyed && owner.Live) Engine.SetEnabledState(this, value);
			}
		}
		internal void SetEnabledRaw(bool value) { isEnabled = value; }
		public bool isActiveAndEnabled { get { return isEnabled && owner != null && owner.activeInHierarchy && !destroyed; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = Messages.Find(GetType(), methodName, value != null);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return Coroutines.Start(this, (IEnumerator)m.Invoke(this, value != null ? new[] { value } : null), methodName);
		}
		public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.routine == routine); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(this, c => c == routine); }
		public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.methodName == methodName); }
		public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

		public void Invoke(string methodName, float time) { Invoker.Add(this, methodName, time, -1f); }
		public void CancelInvoke() { Invoker.Cancel(this, null); }
		public void CancelInvoke(string methodName) { Invoker.Cancel(this, methodName); }
		public bool IsInvoking() { return Invoker.IsInvoking(this, null); }
		public bool IsInvoking(string methodName) { return Invoker.IsInvoking(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
