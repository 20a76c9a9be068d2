// Stand-in for the engine's UnityEvent and UnityAction (UnityEngine.Events): a list of listeners
// called in the order they were added (the built-in UI's click and change events). A UnityEvent also
// keeps the calls that a prefab or scene sets (the inspector's list): a method by name on a target
// object, called first.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>A call set in a prefab: the method, with no argument, on the target object.</summary>
	[Serializable]
	public class PersistentCall
	{
		public Object m_Target;
		public string m_MethodName;
	}

	[Serializable]
	public class UnityEvent
	{
		public List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized]
		readonly List<UnityAction> _listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			_listeners.Add(call);
		}

		public void RemoveAllListeners()
		{
			_listeners.Clear();
		}

		public void Invoke()
		{
			foreach (PersistentCall persistent in m_PersistentCalls)
				(persistent.m_Target as GameObject ?? ((Component)persistent.m_Target).gameObject).SendMessage(persistent.m_MethodName);
			foreach (UnityAction call in _listeners.ToArray())
				call();
		}
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			_listeners.Add(call);
		}

		public void RemoveAllListeners()
		{
			_listeners.Clear();
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in _listeners.ToArray())
				call(arg0);
		}
	}
}
