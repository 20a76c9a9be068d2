// Stand-in for NGUI's EventDelegate: a callback, either a plain delegate or a method named on a target.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// One entry of an NGUI event list (onClick, onChange, onFinished...). It calls either a Callback or
/// the method called methodName on target; such a method's arguments come from its parameters.
/// </summary>
[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	/// <summary>
	/// One argument of a named method: read from the field (or property) called field on obj, or obj
	/// itself when no field is named.
	/// </summary>
	[Serializable]
	public class Parameter
	{
		public UnityEngine.Object obj;
		public string field;
		public Type expectedType = typeof(void);

		public Parameter() { }
		public Parameter(UnityEngine.Object obj, string field) { this.obj = obj; this.field = field; }

		/// <summary>The argument's value as it is now.</summary>
		public object value
		{
			get {
				if (obj == null) return null;
				if (string.IsNullOrEmpty(this.field)) return obj;
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				FieldInfo fi = obj.GetType().GetField(this.field, flags);
				if (fi != null) return fi.GetValue(obj);
				PropertyInfo pi = obj.GetType().GetProperty(this.field, flags);
				if (pi != null) return pi.GetValue(obj, null);
				// A prefab names the object only; the field is then read from its component
				// that has it, as the editor's component pick would.
				GameObject go = obj as GameObject;
				if (go != null) {
					foreach (Component c in go.GetComponents<Component>()) {
						if (c is Transform) continue;
						object v = new Parameter(c, this.field).value;
						if (v != null) return v;
					}
				}
				return null;
			}
		}
	}

	MonoBehaviour mTarget;
	string mMethodName;
	Parameter[] mParameters;
	Callback mCallback;

	/// <summary>Removed from its list after it has run once.</summary>
	public bool oneShot = false;

	public EventDelegate() { }

	public EventDelegate(Callback call) { mCallback = call; }

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	public MonoBehaviour target
	{
		get { return mTarget; }
		set { mTarget = value; mParameters = null; }
	}

	public string methodName
	{
		get { return mMethodName; }
		set { mMethodName = value; mParameters = null; }
	}

	/// <summary>The named method's arguments, one per parameter of the method (null for a Callback).</summary>
	public Parameter[] parameters
	{
		get {
			if (mParameters == null && mCallback == null) {
				MethodInfo method = FindMethod();
				if (method != null) {
					ParameterInfo[] infos = method.GetParameters();
					mParameters = new Parameter[infos.Length];
					for (int i = 0; i < infos.Length; ++i)
						mParameters[i] = new Parameter { expectedType = infos[i].ParameterType };
				}
			}
			return mParameters;
		}
	}

	public bool isValid
	{
		get { return mCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); }
	}

	public bool isEnabled
	{
		get {
			if (mCallback != null) return true;
			return mTarget != null && mTarget.enabled;
		}
	}

	MethodInfo FindMethod()
	{
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return null;
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		for (Type t = mTarget.GetType(); t != null; t = t.BaseType) {
			foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
				if (m.Name == mMethodName) return m;
		}
		return null;
	}

	/// <summary>Runs the delegate. Returns false if there was nothing to run.</summary>
	public bool Execute()
	{
		if (mCallback != null) {
			mCallback();
			return true;
		}
		if (mTarget == null) return false;
		MethodInfo method = FindMethod();
		if (method == null) return false;

		Parameter[] ps = parameters;
		object[] args = new object[ps.Length];
		for (int i = 0; i < ps.Length; ++i) {
			object v = ps[i].value;
			Type expected = ps[i].expectedType;
			if (v == null && expected != null && expected.IsValueType && expected != typeof(void))
				v = Activator.CreateInstance(expected);
			args[i] = v;
		}
		method.Invoke(mTarget, args);
		return true;
	}

	public void Clear()
	{
		mTarget = null;
		mMethodName = null;
		mCallback = null;
		mParameters = null;
	}

	public override string ToString()
	{
		if (mCallback != null) return mCallback.Method.Name;
		if (mTarget != null) return mTarget.GetType().Name + "." + mMethodName;
		return "[delegate]";
	}

	/// <summary>Runs every delegate of the list in order, dropping the one-shot ones after they ran.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; ) {
			EventDelegate del = list[i];
			if (del == null) {
				++i;
				continue;
			}
			del.Execute();
			if (i >= list.Count) break;
			if (list[i] != del) continue;   // the list changed while running
			if (del.oneShot) {
				list.RemoveAt(i);
				continue;
			}
			++i;
		}
	}

	/// <summary>Replaces the list's content with the one callback.</summary>
	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		list.Add(del);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		foreach (EventDelegate existing in list)
			if (existing != null && existing.mCallback == callback) return existing;
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev) { Add(list, ev, ev != null && ev.oneShot); }

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null) return;
		if (list.Contains(ev)) return;
		ev.oneShot = oneShot;
		list.Add(ev);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i) {
			if (list[i] != null && list[i].mCallback == callback) {
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public static bool Remove(List<EventDelegate> list, EventDelegate ev)
	{
		return list != null && list.Remove(ev);
	}
}
