// Stand-in for the SimpleJSON parser (a community script): JSON.Parse gives a tree of nodes read
// with indexers and Value/AsInt/AsFloat/AsBool. The scripts import the namespace (Dungeon.2.cs)
// and call nothing in it yet, so this is the small reading side only. Parsing is real (it uses the
// MiniJSON stand-in's parser).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SimpleJSON
{
	public static class JSON
	{
		/// <summary>
		/// Parses JSON text; null if it is not valid JSON.
		/// </summary>
		public static JSONNode Parse(string text)
		{
			object value = Facebook.MiniJSON.Json.Deserialize(text);
			if (value == null) {
				return null;
			}
			return JSONNode.From(value);
		}
	}

	/// <summary>
	/// A value: a JSONClass (object), a JSONArray or a JSONData (text, number, bool or null).
	/// Reading a missing member or index gives null.
	/// </summary>
	public abstract class JSONNode
	{
		public virtual JSONNode this[string key]
		{
			get { return null; }
		}

		public virtual JSONNode this[int index]
		{
			get { return null; }
		}

		public virtual int Count
		{
			get { return 0; }
		}

		public virtual string Value
		{
			get { return string.Empty; }
		}

		public int AsInt
		{
			get {
				double d;
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
			}
		}

		public float AsFloat
		{
			get {
				float f;
				return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
			}
		}

		public bool AsBool
		{
			get {
				bool b;
				return bool.TryParse(Value, out b) ? b : AsInt != 0;
			}
		}

		public JSONArray AsArray
		{
			get { return this as JSONArray; }
		}

		public JSONClass AsObject
		{
			get { return this as JSONClass; }
		}

		public override string ToString()
		{
			return Facebook.MiniJSON.Json.Serialize(ToPlain());
		}

		internal abstract object ToPlain();

		internal static JSONNode From(object value)
		{
			Dictionary<string, object> dictionary = value as Dictionary<string, object>;
			if (dictionary != null) {
				JSONClass node = new JSONClass();
				foreach (KeyValuePair<string, object> pair in dictionary) {
					node.members[pair.Key] = From(pair.Value);
				}
				return node;
			}
			List<object> list = value as List<object>;
			if (list != null) {
				JSONArray node = new JSONArray();
				foreach (object item in list) {
					node.items.Add(From(item));
				}
				return node;
			}
			return new JSONData(value);
		}
	}

	public class JSONClass : JSONNode
	{
		internal readonly Dictionary<string, JSONNode> members = new Dictionary<string, JSONNode>();

		public override JSONNode this[string key]
		{
			get {
				JSONNode node;
				return members.TryGetValue(key, out node) ? node : null;
			}
		}

		public override int Count
		{
			get { return members.Count; }
		}

		internal override object ToPlain()
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			foreach (KeyValuePair<string, JSONNode> pair in members) {
				result[pair.Key] = pair.Value.ToPlain();
			}
			return result;
		}
	}

	public class JSONArray : JSONNode
	{
		internal readonly List<JSONNode> items = new List<JSONNode>();

		public override JSONNode this[int index]
		{
			get { return index >= 0 && index < items.Count ? items[index] : null; }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		internal override object ToPlain()
		{
			List<object> result = new List<object>();
			foreach (JSONNode item in items) {
				result.Add(item.ToPlain());
			}
			return result;
		}
	}

	public class JSONData : JSONNode
	{
		private readonly object data;

		internal JSONData(object data)
		{
			this.data = data;
		}

		/// <summary>
		/// The value as text ("" for null, "true"/"false" for a bool).
		/// </summary>
		public override string Value
		{
			get {
				if (data == null) {
					return string.Empty;
				}
				if (data is bool) {
					return (bool)data ? "true" : "false";
				}
				return Convert.ToString(data, CultureInfo.InvariantCulture);
			}
		}

		internal override object ToPlain()
		{
			return data;
		}
	}
}
