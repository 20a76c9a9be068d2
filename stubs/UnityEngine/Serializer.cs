// Stand-in for the engine's serializer (UnityEngine, internal): which fields of a script are serialized,
// and what a loaded object gets for unset ones (empty lists, arrays and strings; a blank placeholder
// child for an unset GameObject, Transform or component reference).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serializer
	{
		static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();
		const int MaxDepth = 7;

		/// <summary>True for the assemblies of the stand-ins (engine and plug-ins), whose scripts keep
		/// their state in fields that are not all marked serialized.</summary>
		internal static bool IsStubType(Type t)
		{
			string asm = t.Assembly.GetName().Name;
			return asm == "UnityEngine" || asm == "Plugins";
		}

		/// <summary>The serialized instance fields: public or [SerializeField], not [NonSerialized], not
		/// readonly, declared in the class or its bases below the engine's own classes.</summary>
		internal static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] result;
			if (serializedFields.TryGetValue(type, out result))
				return result;
			List<FieldInfo> fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && !IsCoreType(t); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
						continue;
					if (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
						fields.Add(f);
				}
			}
			result = fields.ToArray();
			serializedFields[type] = result;
			return result;
		}

		static bool IsCoreType(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject);
		}

		internal static bool IsListType(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		/// <summary>A plain [Serializable] class of the game (not an engine object, not a collection).</summary>
		internal static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsSerializable && !(t.Namespace ?? "").StartsWith("System") && !typeof(Object).IsAssignableFrom(t) && t != typeof(string)
				&& !t.IsArray && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t)
				&& t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		static bool IsReferenceToPlaceholder(Type t)
		{
			return t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract);
		}

		/// <summary>Fills unset serialized fields of a loaded component; with placeholders, unset object
		/// references of the game's scripts get a blank child (not for [HideInInspector] fields, which
		/// a scene never sets).</summary>
		internal static void ApplyDefaults(Component c, bool placeholders)
		{
			bool stub = IsStubType(c.GetType());
			HashSet<string> setToNull;
			explicitNulls.TryGetValue(c, out setToNull);
			foreach (FieldInfo f in SerializedFields(c.GetType())) {
				object value = f.GetValue(c);
				Type ft = f.FieldType;
				if (value != null && !(value is Object)) {
					FillNested(value, 0);
					continue;
				}
				if (value != null)
					continue;
				object filled = EmptyValue(ft, 0);
				if (filled == null && placeholders && !stub && (setToNull == null || !setToNull.Contains(f.Name)) && !IsStubType(f.DeclaringType) && IsReferenceToPlaceholder(ft)
					&& !f.IsDefined(typeof(HideInInspector), false))
					filled = MakePlaceholder(c, f.Name, ft);
				if (filled != null)
					f.SetValue(c, filled);
			}
		}

		/// <summary>Object fields that a prefab sets to null on purpose: they get no placeholder.</summary>
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Component, HashSet<string>> explicitNulls =
			new System.Runtime.CompilerServices.ConditionalWeakTable<Component, HashSet<string>>();

		internal static void MarkExplicitNull(Component c, string field)
		{
			explicitNulls.GetOrCreateValue(c).Add(field);
		}

		internal static void CopyExplicitNulls(Component from, Component to)
		{
			HashSet<string> fields;
			if (explicitNulls.TryGetValue(from, out fields))
				explicitNulls.GetOrCreateValue(to).UnionWith(fields);
		}

		/// <summary>Applies the empty-value defaults to an object without a GameObject (ScriptableObject).</summary>
		internal static void ApplyDefaults(object target)
		{
			FillNested(target, 0);
		}

		static object EmptyValue(Type ft, int depth)
		{
			if (ft == typeof(string))
				return "";
			if (ft.IsArray)
				return Array.CreateInstance(ft.GetElementType(), 0);
			if (IsListType(ft))
				return Activator.CreateInstance(ft);
			if (depth < MaxDepth && IsSerializableClass(ft)) {
				object o = Activator.CreateInstance(ft, true);
				FillNested(o, depth + 1);
				return o;
			}
			return null;
		}

		static void FillNested(object target, int depth)
		{
			if (depth >= MaxDepth || target is Object)
				return;
			IList list = target as IList;
			if (list != null) {
				foreach (object item in list) {
					if (item != null && !(item is Object) && IsSerializableClass(item.GetType()))
						FillNested(item, depth + 1);
				}
				return;
			}
			if (!IsSerializableClass(target.GetType()))
				return;
			foreach (FieldInfo f in SerializedFields(target.GetType())) {
				object value = f.GetValue(target);
				if (value == null) {
					object filled = EmptyValue(f.FieldType, depth + 1);
					if (filled != null)
						f.SetValue(target, filled);
				} else if (!(value is Object) && !(value is string) && !f.FieldType.IsValueType) {
					FillNested(value, depth + 1);
				}
			}
		}

		/// <summary>A blank child named after the field, holding what the field's type asks for.</summary>
		static object MakePlaceholder(Component owner, string name, Type type)
		{
			GameObject child = new GameObject(name);
			child.transform.SetParent(owner.transform, false);
			if (type == typeof(GameObject))
				return child;
			if (type == typeof(Transform))
				return child.transform;
			Component c = child.AddComponent(type);
			ApplyDefaults(c, false);
			return c;
		}
	}
}
