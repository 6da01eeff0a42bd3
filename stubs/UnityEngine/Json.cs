// Plain stand-in for the Unity engine API (which cannot run here): JsonUtility with Unity's serialization rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	/// <summary>
	/// Unity's rules: public fields and [SerializeField] fields (not static, readonly or [NonSerialized]) of primitive,
	/// string, enum (as number), [Serializable] class/struct, Unity value types, and arrays / List&lt;T&gt; of those.
	/// Dictionaries, properties and object references are skipped. Fields missing from the JSON keep their initial value;
	/// class, list and array fields are never left null. The receiver callbacks run on every object.
	/// </summary>
	public static class JsonUtility
	{
		static readonly Dictionary<Type, MemberInfo[]> s_members = new Dictionary<Type, MemberInfo[]>();
		static readonly JsonDocumentOptions s_options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			JsonDocument doc;
			try { doc = JsonDocument.Parse(json, s_options); }
			catch (JsonException ex) { throw new ArgumentException("JSON parse error: " + ex.Message); }
			using (doc)
			{
				if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
				// Any type is created and filled here, including types derived from
				// UnityEngine.Object, for which Unity's FromJson throws an ArgumentException.
				return ReadObject(doc.RootElement, Activator.CreateInstance(type, true), 0);
			}
		}

		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			var ms = new MemoryStream();
			using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				WriteObject(w, obj);
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		static bool IsList(Type t) => t.IsArray ? t.GetArrayRank() == 1 : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		static Type ElementOf(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
		static bool IsComposite(Type t) => !t.IsPrimitive && !t.IsEnum && t != typeof(string) && t != typeof(decimal)
			&& (t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace == "UnityEngine" && t.IsValueType)
			&& !typeof(Object).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
		static bool Supported(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || (IsList(t) ? !IsList(ElementOf(t)) && Supported(ElementOf(t)) : IsComposite(t));

		static MemberInfo[] Members(Type t)
		{
			if (s_members.TryGetValue(t, out var m)) return m;
			if (t.Namespace == "UnityEngine" && t.IsValueType && t.GetFields(BindingFlags.Public | BindingFlags.Instance).Length == 0)
				m = new[] { "x", "y", "z", "width", "height" }.Select(n => (MemberInfo)t.GetProperty(n)).Where(p => p != null).ToArray();
			else
			{
				var chain = new List<Type>();
				for (var b = t; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType) chain.Insert(0, b);
				m = chain.SelectMany(b => b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					.Where(f => !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Supported(f.FieldType))
					.ToArray<MemberInfo>();
			}
			return s_members[t] = m;
		}
		static Type TypeOf(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
		static object Get(MemberInfo m, object o) => m is FieldInfo f ? f.GetValue(o) : ((PropertyInfo)m).GetValue(o);
		static void Set(MemberInfo m, object o, object v) { if (m is FieldInfo f) f.SetValue(o, v); else ((PropertyInfo)m).SetValue(o, v); }

		static object ReadObject(JsonElement e, object target, int depth)
		{
			foreach (var m in Members(target.GetType()))
			{
				var type = TypeOf(m);
				if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty(m.Name, out var v)) Set(m, target, Read(v, type, Get(m, target), depth + 1));
				else if (depth < 10 && Get(m, target) == null && type != typeof(string)) Set(m, target, Read(default, type, null, depth + 1));
			}
			(target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
			return target;
		}

		static object Read(JsonElement v, Type t, object current, int depth)
		{
			if (IsList(t))
			{
				var et = ElementOf(t);
				var items = v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().Select(x => Read(x, et, null, depth)).ToList() : new List<object>();
				if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
				var list = (IList)Activator.CreateInstance(t);
				foreach (var x in items) list.Add(x);
				return list;
			}
			if (IsComposite(t)) return ReadObject(v, current ?? Activator.CreateInstance(t, true), depth);
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Undefined || v.ValueKind == JsonValueKind.Null ? current : v.GetRawText();
			if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
			if (v.ValueKind != JsonValueKind.Number && v.ValueKind != JsonValueKind.String) return current ?? Activator.CreateInstance(t);
			var text = v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t.IsEnum) return Enum.ToObject(t, long.Parse(text, CultureInfo.InvariantCulture));
			if (t == typeof(char)) return text.Length == 1 && v.ValueKind == JsonValueKind.String ? text[0] : (char)int.Parse(text, CultureInfo.InvariantCulture);
			if (t == typeof(float) || t == typeof(double)) return Convert.ChangeType(double.Parse(text, CultureInfo.InvariantCulture), t);
			if (t == typeof(ulong)) return ulong.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
			return Convert.ChangeType(decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), t, CultureInfo.InvariantCulture);
		}

		static void WriteObject(Utf8JsonWriter w, object o)
		{
			(o as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			w.WriteStartObject();
			foreach (var m in Members(o.GetType()))
			{
				w.WritePropertyName(m.Name);
				Write(w, Get(m, o), TypeOf(m));
			}
			w.WriteEndObject();
		}

		static void Write(Utf8JsonWriter w, object v, Type t)
		{
			if (IsList(t))
			{
				w.WriteStartArray();
				if (v != null) foreach (var x in (IEnumerable)v) Write(w, x, ElementOf(t));
				w.WriteEndArray();
			}
			else if (IsComposite(t)) WriteObject(w, v ?? Activator.CreateInstance(t, true));
			else if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
			else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
			else if (t == typeof(char)) w.WriteNumberValue((char)v);
			else if (t == typeof(float)) w.WriteRawValue(((float)v).ToString("R", CultureInfo.InvariantCulture));
			else if (t == typeof(double)) w.WriteRawValue(((double)v).ToString("R", CultureInfo.InvariantCulture));
			else w.WriteRawValue(Convert.ToString(t.IsEnum ? Convert.ChangeType(v, Enum.GetUnderlyingType(t)) : v, CultureInfo.InvariantCulture));
		}
	}
}
