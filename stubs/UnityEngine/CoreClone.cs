// Stand-in for the engine's serializer as Instantiate and AddComponent use it (UnityEngine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>Which fields the engine serializes, and the defaults it gives them.</summary>
	internal static class Serializer
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly engine = typeof(Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, FieldInfo[]> copied = new Dictionary<Type, FieldInfo[]>();

		static IEnumerable<FieldInfo> AllFields(Type t)
		{
			for (Type x = t; x != null && x != typeof(object) && x != typeof(Object) && x != typeof(Component) && x != typeof(Behaviour) && x != typeof(MonoBehaviour) && x != typeof(ScriptableObject); x = x.BaseType)
				foreach (FieldInfo f in x.GetFields(Fields)) yield return f;
		}

		internal static bool IsSerializableType(Type t, bool allowCollection = true)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsPointer) return false;
			if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
			if (t.IsValueType) return t.Assembly == engine || (t.Attributes & TypeAttributes.Serializable) != 0;
			return (t.Attributes & TypeAttributes.Serializable) != 0 || (t.Assembly == engine && t.Namespace != null && t.Namespace.StartsWith("UnityEngine.Events"));
		}

		/// <summary>The fields the engine would serialize: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.</summary>
		internal static FieldInfo[] SerializedFields(Type t)
		{
			if (serialized.TryGetValue(t, out FieldInfo[] fs)) return fs;
			// Unity serializes some fields that this stub leaves out, so Instantiate here does not
			// copy them. The '<' check drops auto-property backing fields, which Unity serializes
			// when marked [field: SerializeField]. A non-public field marked only
			// [SerializeReference] is skipped. Interface or abstract field types fail
			// IsSerializableType, though Unity serializes them under [SerializeReference].
			fs = AllFields(t).Where(f => !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsLiteral
				&& (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
				&& !f.Name.Contains('<') && IsSerializableType(f.FieldType)).ToArray();
			return serialized[t] = fs;
		}

		/// <summary>Fields copied by Instantiate: serialized ones for the game's types; all but [NonSerialized] and delegates for stand-ins.</summary>
		static FieldInfo[] CopiedFields(Type t)
		{
			if (copied.TryGetValue(t, out FieldInfo[] fs)) return fs;
			var list = new List<FieldInfo>();
			foreach (FieldInfo f in AllFields(t))
			{
				if (f.DeclaringType.Assembly == engine)
				{
					if ((f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsLiteral && !IsDelegateLike(f.FieldType)) list.Add(f);
				}
				else if (SerializedFields(f.DeclaringType).Contains(f)) list.Add(f);
			}
			return copied[t] = list.ToArray();
		}
		static bool IsDelegateLike(Type t)
		{
			if (typeof(Delegate).IsAssignableFrom(t)) return true;
			if (t.IsArray) return IsDelegateLike(t.GetElementType());
			return t.IsGenericType && t.GetGenericArguments().Any(IsDelegateLike);
		}

		/// <summary>Creates null serialized fields (lists, arrays, strings, [Serializable] classes, events) as the engine's serializer does.</summary>
		internal static void FillNulls(object obj, int depth = 0)
		{
			Type type = obj.GetType();
			// Nesting is cut off after depth 7 here, and CopyValue copies no deeper than depth 8,
			// which is shallower than Unity's serialization depth limit of 10.
			if (depth > 7 || type.Assembly == engine) return;
			foreach (FieldInfo f in SerializedFields(type))
			{
				if (f.FieldType.IsValueType || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
				object v = f.GetValue(obj);
				if (v == null)
				{
					v = NewDefault(f.FieldType);
					if (v == null) continue;
					f.SetValue(obj, v);
				}
				if (v is string) continue;
				if (v is IList list)
				{
					foreach (object e in list)
						if (e != null && !(e is string) && !(e is Object) && !e.GetType().IsValueType) FillNulls(e, depth + 1);
				}
				else FillNulls(v, depth + 1);
			}
		}
		static object NewDefault(Type t)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			return Create(t);
		}
		internal static object Create(Type t)
		{
			if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			return RuntimeHelpers.GetUninitializedObject(t);
		}

		/// <summary>Copies the fields of `from` into `to`, pointing references found in `map` at their counterparts.</summary>
		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
		{
			foreach (FieldInfo f in CopiedFields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
		}
		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object m) ? m : o;
				case string _: return v;
				case Array a:
					Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth), i);
					return na;
			}
			Type t = v.GetType();
			if (t.IsValueType) return v;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) nl.Add(CopyValue(e, map, depth));
				return nl;
			}
			if (t.IsGenericType && v is IEnumerable)
				foreach (ConstructorInfo ctor in t.GetConstructors())
				{
					ParameterInfo[] ps = ctor.GetParameters();
					if (ps.Length == 1 && !ps[0].ParameterType.IsValueType && ps[0].ParameterType.IsInstanceOfType(v)) return ctor.Invoke(new[] { v });
				}
			if (depth < 8 && IsSerializableType(t))
			{
				object copy = Create(t);
				CopyFields(v, copy, map, depth + 1);
				return copy;
			}
			return v;
		}
	}

	/// <summary>Instantiate: copies a GameObject hierarchy (or any Object) with its components' fields.</summary>
	internal static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
		{
			if ((object)original == null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) return CloneAsset(original);

			var map = new Dictionary<Object, Object>();
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = null;
			foreach (Transform t in source.transform.SelfAndDescendants())
			{
				GameObject g = t.gameObject;
				var ng = new GameObject(g == source ? g.name + "(Clone)" : g.name, true) { tag = g.tag, layer = g.layer, isStatic = g.isStatic };
				ng.selfActive = g.selfActive;
				ng.hideFlags = g.hideFlags;
				map[g] = ng;
				if (root == null) root = ng;
				foreach (Component c in g.components)
				{
					if (c.destroyed) continue;
					var nc = (Component)Serializer.Create(c.GetType());
					ng.Attach(nc);
					map[c] = nc;
					pairs.Add(new KeyValuePair<Component, Component>(c, nc));
				}
			}
			foreach (var p in pairs)
			{
				Serializer.CopyFields(p.Key, p.Value, map);
				if (p.Key is Behaviour b) ((Behaviour)p.Value).SetEnabledRaw(b.enabled);
			}
			foreach (Transform t in source.transform.SelfAndDescendants())
				if (t != source.transform)
					((Transform)map[t.parentTransform]).LinkChild((Transform)map[t]);

			Transform rt = root.transform;
			if (position.HasValue)
			{
				if (parent != null) parent.LinkChild(rt);
				rt.localScale = source.transform.localScale;
				rt.position = position.Value;
				rt.rotation = rotation.Value;
			}
			else if (parent != null)
			{
				parent.LinkChild(rt);
				if (worldStays)
				{
					rt.position = source.transform.position;
					rt.rotation = source.transform.rotation;
				}
			}
			else
			{
				rt.localPosition = source.transform.position;
				rt.localRotation = source.transform.rotation;
			}

			foreach (Transform t in rt.SelfAndDescendants()) Engine.Register(t.gameObject);
			if (!root.IsPrefab)
				foreach (Transform t in rt.SelfAndDescendants())
					foreach (Component c in t.gameObject.components.ToArray())
						if (t.gameObject.Live) Engine.Activate(c);
			return map[original];
		}

		static Object CloneAsset(Object original)
		{
			Object copy;
			if (original is ScriptableObject)
			{
				copy = (Object)Serializer.Create(original.GetType());
				Serializer.CopyFields(original, copy, new Dictionary<Object, Object> { { original, copy } });
			}
			else copy = original.ShallowCopy();
			copy.name = original.name + "(Clone)";
			if (copy is ScriptableObject) { Engine.SendMessageTo(copy, "Awake"); Engine.SendMessageTo(copy, "OnEnable"); }
			return copy;
		}
	}
}
