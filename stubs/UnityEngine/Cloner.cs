// Stand-in for the engine's Instantiate (UnityEngine, internal): copies a GameObject hierarchy with its
// components' serialized field values; references to objects inside the copied hierarchy point to the
// copies, lists and arrays are copied, [Serializable] class instances are copied field by field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> copiedFields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Clone(Object original, Transform parent, bool setWorld, Vector3 position, Quaternion rotation, bool worldStays)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject source = original as GameObject;
			if (source == null && original is Component)
				source = ((Component)original).gameObject;
			if (source == null) {
				Type type = original.GetType();
				Object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? (Object)Activator.CreateInstance(type, true)
					: (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			bool wasCreatingAssets = Engine.CreatingAssets;
			Engine.CreatingAssets = false;
			Engine.BeginBuild(false);
			GameObject root;
			try {
				List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
				root = CopyTree(source, null, map, pairs);
				foreach (KeyValuePair<Component, Component> pair in pairs) {
					CopyFields(pair.Key, pair.Value, map);
					// A field the original holds null on purpose stays null in the copy.
					Serializer.CopyExplicitNulls(pair.Key, pair.Value);
				}
				root.name = source.name + "(Clone)";
				if (parent != null)
					root.transform.SetParent(parent, worldStays);
				if (setWorld) {
					root.transform.position = position;
					root.transform.rotation = rotation;
				}
			} finally {
				Engine.CreatingAssets = wasCreatingAssets;
				Engine.EndBuild();
			}
			return original is GameObject ? root : (Object)map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(source.name);
			go.tag = source.tag;
			go.layer = source.layer;
			go.SetActive(source.activeSelf);
			map[source] = go;
			Transform st = source.transform;
			RectTransform srt = st as RectTransform;
			if (srt != null) {
				RectTransform rt = go.UseRectTransform();
				rt.anchorMin = srt.anchorMin;
				rt.anchorMax = srt.anchorMax;
				rt.pivot = srt.pivot;
				rt.sizeDelta = srt.sizeDelta;
			}
			Transform t = go.transform;
			map[st] = t;
			if (parent != null)
				t.SetParent(parent, false);
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			foreach (Component sc in source.components) {
				if (sc is Transform || sc.destroyed)
					continue;
				Component c = (Component)Activator.CreateInstance(sc.GetType(), true);
				go.AttachComponent(c);
				if (sc is Behaviour)
					((Behaviour)c).SetEnabledQuiet(((Behaviour)sc).enabled);
				map[sc] = c;
				pairs.Add(new KeyValuePair<Component, Component>(sc, c));
				Engine.ComponentAdded(c);
			}
			foreach (Transform child in st.children) {
				if (!child.destroyed)
					CopyTree(child.gameObject, t, map, pairs);
			}
			return go;
		}

		/// <summary>The fields copied: for the game's scripts the serialized ones of serializable types;
		/// for the stand-ins' own scripts every instance field except delegates.</summary>
		static FieldInfo[] FieldsToCopy(Type type)
		{
			FieldInfo[] result;
			if (copiedFields.TryGetValue(type, out result))
				return result;
			List<FieldInfo> fields = new List<FieldInfo>();
			if (Serializer.IsStubType(type)) {
				for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
					&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (!typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsNotSerialized)
							fields.Add(f);
					}
				}
			} else {
				foreach (FieldInfo f in Serializer.SerializedFields(type)) {
					if (IsSerializableType(f.FieldType, true))
						fields.Add(f);
				}
			}
			result = fields.ToArray();
			copiedFields[type] = result;
			return result;
		}

		static bool IsSerializableType(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
				return true;
			// Any struct counts as serializable here, so a game script's struct field is always
			// copied; Unity copies a field of a custom struct only when that struct is marked
			// [Serializable].
			if (t.IsValueType)
				return true;
			if (typeof(Object).IsAssignableFrom(t))
				return true;
			if (allowCollection && t.IsArray && t.GetArrayRank() == 1)
				return IsSerializableType(t.GetElementType(), false);
			if (allowCollection && Serializer.IsListType(t))
				return IsSerializableType(t.GetGenericArguments()[0], false);
			return Serializer.IsSerializableClass(t);
		}

		static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in FieldsToCopy(source.GetType()))
				f.SetValue(target, CopyValue(f.GetValue(source), map));
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null)
				return null;
			Object uo = value as Object;
			if (uo != null || value is Object) {
				object mapped;
				return map.TryGetValue(value, out mapped) ? mapped : value;
			}
			Type t = value.GetType();
			if (t.IsValueType || value is string || value is Delegate)
				return value;
			object done;
			if (map.TryGetValue(value, out done))
				return done;
			Array array = value as Array;
			if (array != null) {
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				map[value] = copy;
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map), i);
				return copy;
			}
			if (Serializer.IsListType(t)) {
				IList copy = (IList)Activator.CreateInstance(t);
				map[value] = copy;
				foreach (object item in (IList)value)
					copy.Add(CopyValue(item, map));
				return copy;
			}
			// A dictionary's entries are copied here; Unity does not serialize dictionaries, so
			// its Instantiate does not carry their entries over to the copy.
			if (value is IDictionary && t.IsGenericType && t.GetConstructor(Type.EmptyTypes) != null) {
				IDictionary copy = (IDictionary)Activator.CreateInstance(t);
				map[value] = copy;
				foreach (DictionaryEntry e in (IDictionary)value)
					copy[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
				return copy;
			}
			// Through the map, a plain serializable object that several fields hold, or that sits
			// in a cycle, stays one shared object in the copy; Unity serializes such objects
			// inline, so each field gets its own copy.
			if (Serializer.IsSerializableClass(t)) {
				object copy = Activator.CreateInstance(t, true);
				map[value] = copy;
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}
	}
}
