// Stand-in for the engine's JsonUtility (UnityEngine), handed on to Newtonsoft.Json with the engine's field rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		/// <summary>Public and [SerializeField] fields of serializable types; no properties; Objects left out.</summary>
		class FieldsResolver : DefaultContractResolver
		{
			protected override JsonContract CreateContract(Type objectType)
			{
				string ns = objectType.Namespace ?? "";
				if (!objectType.IsPrimitive && !objectType.IsArray && !objectType.IsEnum && !ns.StartsWith("System") && !ns.StartsWith("Newtonsoft"))
					return CreateObjectContract(objectType);
				return base.CreateContract(objectType);
			}
			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
			{
				var props = new List<JsonProperty>();
				foreach (FieldInfo f in Serializer.SerializedFields(type))
				{
					if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
					JsonProperty p = CreateProperty(f, memberSerialization);
					p.Readable = p.Writable = true;
					p.Ignored = false;
					props.Add(p);
				}
				return props;
			}
		}

		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldsResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			MissingMemberHandling = MissingMemberHandling.Ignore,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			FloatFormatHandling = FloatFormatHandling.DefaultValue,
			DateParseHandling = DateParseHandling.None,
		};

		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			// Top-level arrays, lists and primitives go to Newtonsoft and come out as JSON arrays
			// and values, unlike Unity's JsonUtility, which supports only objects and structs at
			// the top level.
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
		}
		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object result = JsonConvert.DeserializeObject(json, type, settings);
			if (result != null) Serializer.FillNulls(result);
			return result;
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json)) return;
			JsonConvert.PopulateObject(json, objectToOverwrite, settings);
			Serializer.FillNulls(objectToOverwrite);
		}
	}
}
