// Stand-in for the engine's GameObject (UnityEngine): a named node holding components, with its own
// activity (activeSelf) and the activity it gets from its parents (activeInHierarchy).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Stands in for the engine's GameObject as a named node whose component list always starts
	/// with its Transform. The Transform may later be swapped in place for a RectTransform. Adding
	/// a component pulls in its RequireComponent types first and then has Engine run Awake and
	/// OnEnable, or defer them while a build is open. Activity is worked out from activeSelf up
	/// through the parents, and a change that flips activeInHierarchy is handed to Engine. Lookups,
	/// SendMessage and Find skip destroyed components, and they skip inactive objects unless asked
	/// to include them. Destroy goes to Engine.DestroyGameObject.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformComponent;
		internal bool isAsset;
		bool selfActive = true;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			isAsset = Engine.CreatingAssets;
			transformComponent = new Transform();
			AttachComponent(transformComponent);
			Engine.Register(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform { get { return transformComponent; } }

		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// Any string is accepted here, unlike the engine, which throws when the tag is not defined
		/// in its tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		/// <summary>
		/// Any int is stored here, unlike the engine, which keeps a layer only in the range 0 to 31
		/// and logs an error otherwise.
		/// </summary>
		public int layer { get; set; }

		/// <summary>Old shortcut to the object's AudioSource.</summary>
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		#region Activity

		public bool activeSelf { get { return selfActive; } }

		public bool activeInHierarchy {
			get {
				if (isAsset || destroyed)
					return false;
				Transform parent = transformComponent.parent;
				return selfActive && (parent == null || parent.gameObject.activeInHierarchy);
			}
		}

		/// <summary>Old name of activeSelf / SetActive.</summary>
		public bool active {
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (selfActive == value || destroyed)
				return;
			bool before = activeInHierarchy;
			selfActive = value;
			bool after = activeInHierarchy;
			if (before != after)
				Engine.HierarchyActivityChanged(this, after);
		}

		#endregion

		#region Components

		internal void AttachComponent(Component c)
		{
			c.gameObjectRef = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform))
				return transformComponent;
			if (componentType == typeof(RectTransform))
				return UseRectTransform();
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
				foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 }) {
					if (t != null && GetComponent(t) == null && !t.IsAbstract)
						AddComponent(t);
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			AttachComponent(c);
			Engine.ComponentAdded(c);
			return c;
		}

		/// <summary>Turns the Transform into a RectTransform, as adding a RectTransform does.</summary>
		internal RectTransform UseRectTransform()
		{
			RectTransform rt = transformComponent as RectTransform;
			if (rt != null)
				return rt;
			rt = new RectTransform();
			rt.gameObjectRef = this;
			rt.CopyFrom(transformComponent);
			components[components.IndexOf(transformComponent)] = rt;
			transformComponent = rt;
			return rt;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c) && !c.destroyed)
					return c;
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components) {
				if (c.GetType().Name == type && !c.destroyed)
					return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			return Engine.Cast<T>(GetComponents(typeof(T)));
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> result = new List<Component>();
			CollectComponents(type, result);
			return result.ToArray();
		}

		internal void CollectComponents(Type type, List<Component> result)
		{
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c) && !c.destroyed)
					result.Add(c);
			}
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T), false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy && !isAsset)
				return null;
			Component c = GetComponent(type);
			if (c != null)
				return c;
			foreach (Transform child in transformComponent.children) {
				GameObject go = child.gameObject;
				if (!includeInactive && !go.activeSelf)
					continue;
				c = go.GetComponentInChildren(type, includeInactive);
				if (c != null)
					return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Engine.Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> result = new List<Component>();
			if (includeInactive || activeInHierarchy || isAsset)
				CollectInChildren(type, includeInactive, result);
			return result.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> result)
		{
			CollectComponents(type, result);
			foreach (Transform child in transformComponent.children) {
				if (includeInactive || child.gameObject.activeSelf)
					child.gameObject.CollectInChildren(type, includeInactive, result);
			}
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transformComponent; t != null; t = t.parent) {
				if (!t.gameObject.activeInHierarchy && !isAsset)
					continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<Component> result = new List<Component>();
			for (Transform t = transformComponent; t != null; t = t.parent) {
				if (includeInactive || t.gameObject.activeInHierarchy || isAsset)
					t.gameObject.CollectComponents(typeof(T), result);
			}
			return Engine.Cast<T>(result.ToArray());
		}

		#endregion

		#region Messages

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Deliver(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = Broadcast(methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		bool Broadcast(string methodName, object parameter)
		{
			bool received = Deliver(methodName, parameter);
			foreach (Transform child in transformComponent.children.ToArray())
				received |= child.gameObject.Broadcast(methodName, parameter);
			return received;
		}

		/// <summary>Calls the named method on every script of this object (active objects only).</summary>
		bool Deliver(string methodName, object value)
		{
			if (!activeInHierarchy)
				return false;
			bool received = false;
			foreach (Component c in components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed)
					continue;
				MethodInfo m = Engine.FindMessage(mb.GetType(), methodName, value);
				if (m == null)
					continue;
				received = true;
				ParameterInfo[] ps = m.GetParameters();
				object[] args = ps.Length == 0 ? null : new object[] { value ?? Engine.DefaultOf(ps[0].ParameterType) };
				try {
					m.Invoke(mb, args);
				} catch (TargetInvocationException e) {
					Debug.LogException(e);
				}
			}
			return received;
		}

		#endregion

		#region Find

		/// <summary>Finds an active object by name, or by path from a root ("Root/Child").</summary>
		public static GameObject Find(string name)
		{
			if (name == null)
				return null;
			if (name.Contains("/")) {
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in Engine.SceneObjects()) {
					if (go.transformComponent.parent != null || go.name != rootName || !go.activeInHierarchy)
						continue;
					if (slash < 0)
						return go;
					Transform t = go.transformComponent.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy)
						return t.gameObject;
				}
				return null;
			}
			foreach (GameObject go in Engine.SceneObjects()) {
				if (go.name == name && go.activeInHierarchy)
					return go;
			}
			return null;
		}

		#endregion

		internal override void OnDestroyed()
		{
			Engine.DestroyGameObject(this);
		}
	}
}
