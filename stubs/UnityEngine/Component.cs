// Stand-in for the engine's Component and Behaviour (UnityEngine): a part attached to a GameObject,
// forwarding the GameObject's lookups; a Behaviour can be enabled and disabled.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject gameObjectRef;

		public GameObject gameObject { get { return gameObjectRef; } }

		public Transform transform { get { return gameObjectRef == null ? null : gameObjectRef.transform; } }

		public override string name {
			get { return gameObjectRef == null ? base.name : gameObjectRef.name; }
			set {
				if (gameObjectRef == null)
					base.name = value;
				else
					gameObjectRef.name = value;
			}
		}

		/// <summary>
		/// Unity's Component also offers CompareTag; this stub does not, so a tag can only be
		/// compared through tag or gameObject.
		/// </summary>
		public string tag {
			get { return gameObjectRef.tag; }
			set { gameObjectRef.tag = value; }
		}

		/// <summary>Old shortcut to the object's Collider.</summary>
		public Collider collider { get { return GetComponent<Collider>(); } }

		/// <summary>Old shortcut to the object's AudioSource.</summary>
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		#region Lookups

		public T GetComponent<T>() { return gameObjectRef.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObjectRef.GetComponent(type); }
		public Component GetComponent(string type) { return gameObjectRef.GetComponent(type); }
		public T[] GetComponents<T>() { return gameObjectRef.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return gameObjectRef.GetComponents(type); }
		public T GetComponentInChildren<T>() { return gameObjectRef.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObjectRef.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type type) { return gameObjectRef.GetComponentInChildren(type); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return gameObjectRef.GetComponentInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObjectRef.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectRef.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type) { return gameObjectRef.GetComponentsInChildren(type); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return gameObjectRef.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return gameObjectRef.GetComponentInParent<T>(); }
		public Component GetComponentInParent(Type type) { return gameObjectRef.GetComponentInParent(type); }
		public T[] GetComponentsInParent<T>() { return gameObjectRef.GetComponentsInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return gameObjectRef.GetComponentsInParent<T>(includeInactive); }

		#endregion

		#region Messages

		public void SendMessage(string methodName) { gameObjectRef.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { gameObjectRef.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { gameObjectRef.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObjectRef.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { gameObjectRef.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter) { gameObjectRef.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { gameObjectRef.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { gameObjectRef.BroadcastMessage(methodName, parameter, options); }

		#endregion

		internal override void OnDestroyed()
		{
			Engine.DestroyComponent(this);
		}
	}

	public class Behaviour : Component
	{
		bool enabledSelf = true;

		/// <summary>Enabling or disabling runs OnEnable / OnDisable when the object is active.</summary>
		public bool enabled {
			get { return enabledSelf; }
			set {
				if (enabledSelf == value)
					return;
				enabledSelf = value;
				Engine.BehaviourEnabledChanged(this, value);
			}
		}

		/// <summary>Sets the flag without running OnEnable / OnDisable (used while copying).</summary>
		internal void SetEnabledQuiet(bool value)
		{
			enabledSelf = value;
		}

		public bool isActiveAndEnabled {
			get { return enabledSelf && gameObjectRef != null && gameObjectRef.activeInHierarchy; }
		}
	}
}
