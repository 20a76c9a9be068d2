// Stand-in for the engine's player loop (UnityEngine, internal): the objects in the scene, the lifecycle
// calls (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke, the
// end-of-frame destroy queue and level loading. The host drives it through EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Stands in for the engine's player loop, keeping scene objects, coroutines, pending Invoke
	/// calls and timed destroys in shared static lists that GameObject, MonoBehaviour and the host
	/// reach through internal calls. Objects made while CreatingAssets is set stay out of the scene
	/// list and get no lifecycle calls. Between BeginBuild and the outermost EndBuild, new
	/// components are only collected; Awake and OnEnable run when the build ends, after the
	/// serializer's defaults if a build asked for them. Script methods are found by name through
	/// reflection, cached per type, name and argument type, and their exceptions are logged rather
	/// than thrown. A scene load asked for during Step waits until the frame's destroys have run.
	/// </summary>
	internal static class Engine
	{
		class InvokeEntry
		{
			public MonoBehaviour target;
			public string method;
			public double time;
		}

		class DestroyEntry
		{
			public Object target;
			public double time;
		}

		static readonly List<GameObject> sceneObjects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<DestroyEntry> destroyQueue = new List<DestroyEntry>();
		static readonly HashSet<Object> destroying = new HashSet<Object>();
		static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

		// Building a scene or an instance: Awake and OnEnable wait until the whole build is done.
		static int buildDepth;
		static bool buildWantsDefaults;
		static readonly List<Component> builtComponents = new List<Component>();

		// Scenes registered by the host.
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<string> sceneOrder = new List<string>();
		internal static string LoadedScene;
		internal static string PendingLoad;
		static AsyncOperation pendingAsync;
		static bool pendingAsyncSeen;

		internal static bool CreatingAssets;
		internal static bool InFrame;

		#region Registry

		internal static void Register(GameObject go)
		{
			if (!go.isAsset)
				sceneObjects.Add(go);
		}

		internal static List<GameObject> SceneObjects()
		{
			return sceneObjects;
		}

		internal static int RootIndex(Transform t)
		{
			int i = 0;
			foreach (GameObject go in sceneObjects) {
				if (go.transform.parent != null)
					continue;
				if (go.transform == t)
					return i;
				i++;
			}
			return 0;
		}

		/// <summary>Moves an object (and its children) between the assets and the scene.</summary>
		internal static void SetAssetFlag(GameObject go, bool asset)
		{
			if (go.isAsset != asset) {
				go.isAsset = asset;
				if (asset)
					sceneObjects.Remove(go);
				else
					sceneObjects.Add(go);
			}
			foreach (Transform child in go.transform.children)
				SetAssetFlag(child.gameObject, asset);
		}

		internal static T[] Cast<T>(Component[] components)
		{
			T[] result = new T[components.Length];
			for (int i = 0; i < components.Length; i++)
				result[i] = (T)(object)components[i];
			return result;
		}

		internal static object DefaultOf(Type t)
		{
			return t.IsValueType ? Activator.CreateInstance(t) : null;
		}

		#endregion

		#region Messages by name

		/// <summary>Finds an instance method by name (public or not, in the class or its bases), taking
		/// no parameter or one parameter that fits the value.</summary>
		internal static MethodInfo FindMessage(Type type, string name, object value)
		{
			string key = type.FullName + "|" + name + "|" + (value == null ? "" : value.GetType().FullName);
			MethodInfo found;
			if (methodCache.TryGetValue(key, out found))
				return found;
			MethodInfo noArg = null, oneArg = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name != name || m.IsGenericMethodDefinition)
						continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 && noArg == null)
						noArg = m;
					else if (ps.Length == 1 && oneArg == null && (value == null || ps[0].ParameterType.IsInstanceOfType(value)))
						oneArg = m;
				}
			}
			found = value != null ? (oneArg ?? noArg) : (noArg ?? oneArg);
			methodCache[key] = found;
			return found;
		}

		/// <summary>Calls a lifecycle method by name if the script has it; exceptions are logged.</summary>
		internal static object Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMessage(mb.GetType(), name, null);
			if (m == null || m.GetParameters().Length != 0)
				return null;
			try {
				return m.Invoke(mb, null);
			} catch (TargetInvocationException e) {
				Debug.LogException(e);
			}
			return null;
		}

		#endregion

		#region Lifecycle

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (c.gameObject.isAsset)
				return;
			if (buildDepth > 0) {
				builtComponents.Add(c);
				return;
			}
			if (mb != null && c.gameObject.activeInHierarchy)
				Awaken(mb);
		}

		static bool IsDeferred(MonoBehaviour mb)
		{
			return buildDepth > 0 && !mb.awoken && builtComponents.Contains(mb);
		}

		static void Awaken(MonoBehaviour mb)
		{
			if (!mb.awoken) {
				mb.awoken = true;
				Call(mb, "Awake");
			}
			if (mb.destroyed || !mb.gameObject.activeInHierarchy)
				return;
			if (mb.enabled && !mb.enableCalled) {
				mb.enableCalled = true;
				Call(mb, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (!mb.enableCalled)
				return;
			mb.enableCalled = false;
			Call(mb, "OnDisable");
		}

		internal static void BehaviourEnabledChanged(Behaviour b, bool value)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.destroyed || mb.gameObject == null || !mb.gameObject.activeInHierarchy || IsDeferred(mb))
				return;
			if (value)
				Awaken(mb);
			else
				Disable(mb);
		}

		/// <summary>Runs Awake/OnEnable or OnDisable down the part of the hierarchy whose activity changed.</summary>
		internal static void HierarchyActivityChanged(GameObject go, bool nowActive)
		{
			if (go.isAsset)
				return;
			foreach (Component c in go.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed || IsDeferred(mb))
					continue;
				if (nowActive) {
					if (go.activeInHierarchy)
						Awaken(mb);
				} else {
					Disable(mb);
					StopCoroutines(mb, co => true);
				}
			}
			foreach (Transform child in go.transform.children.ToArray()) {
				if (child.gameObject.activeSelf)
					HierarchyActivityChanged(child.gameObject, nowActive);
			}
		}

		internal static void BeginBuild(bool wantsDefaults)
		{
			buildDepth++;
			if (wantsDefaults)
				buildWantsDefaults = true;
		}

		/// <summary>Ends a build; the outermost end applies the serializer's defaults (scenes) and
		/// then runs Awake and OnEnable on the new scripts of active objects.</summary>
		internal static void EndBuild()
		{
			if (buildDepth > 1) {
				buildDepth--;
				return;
			}
			if (buildWantsDefaults) {
				foreach (Component c in builtComponents.ToArray()) {
					if (!c.destroyed && !c.gameObject.isAsset)
						Serializer.ApplyDefaults(c, true);
				}
			}
			buildDepth = 0;
			buildWantsDefaults = false;
			Component[] built = builtComponents.ToArray();
			builtComponents.Clear();
			foreach (Component c in built) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed && !mb.gameObject.isAsset && mb.gameObject.activeInHierarchy)
					Awaken(mb);
			}
		}

		static List<MonoBehaviour> ActiveBehaviours()
		{
			List<MonoBehaviour> result = new List<MonoBehaviour>();
			foreach (GameObject go in sceneObjects.ToArray()) {
				if (go.destroyed || !go.activeInHierarchy)
					continue;
				foreach (Component c in go.components) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.destroyed && mb.awoken && mb.enabled)
						result.Add(mb);
				}
			}
			return result;
		}

		static bool StillRunning(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour mb in ActiveBehaviours()) {
				if (mb.started || !StillRunning(mb))
					continue;
				mb.started = true;
				IEnumerator routine = Call(mb, "Start") as IEnumerator;
				if (routine != null)
					StartCoroutine(mb, routine, null);
			}
		}

		static void RunUpdates(string name)
		{
			foreach (MonoBehaviour mb in ActiveBehaviours()) {
				if (mb.started && StillRunning(mb))
					Call(mb, name);
			}
		}

		#endregion

		#region Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine();
			c.owner = owner;
			c.routine = routine;
			c.methodName = methodName;
			if (routine == null) {
				c.finished = true;
				return c;
			}
			if (owner.destroyed || !owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				c.finished = true;
				return c;
			}
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			c.lastStepFrame = Time.frames;
			c.waitingFor = null;
			bool more;
			try {
				more = c.routine.MoveNext();
			} catch (Exception e) {
				Debug.LogException(e);
				more = false;
			}
			if (c.finished)
				return;
			if (!more) {
				c.finished = true;
				coroutines.Remove(c);
				return;
			}
			object y = c.routine.Current;
			c.waitingFor = y;
			if (y is WaitForSeconds)
				c.resumeTime = Time.timeNow + ((WaitForSeconds)y).seconds;
			else if (y is IEnumerator) {
				Coroutine child = StartCoroutine(c.owner, (IEnumerator)y, null);
				child.parent = c;
				c.waitingFor = child;
			}
		}

		/// <summary>Stops a coroutine before its end; its enumerator is disposed, so that its finally
		/// blocks run.</summary>
		static void Finish(Coroutine c)
		{
			if (c.finished)
				return;
			c.finished = true;
			coroutines.Remove(c);
			Coroutine child = c.waitingFor as Coroutine;
			if (child != null && child.parent == c)
				Finish(child);
			IDisposable disposable = c.routine as IDisposable;
			if (disposable != null) {
				try {
					disposable.Dispose();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			object w = c.waitingFor;
			if (endOfFrame)
				return w is WaitForEndOfFrame;
			if (c.lastStepFrame == Time.frames)
				return false;
			if (w is WaitForEndOfFrame)
				return false;
			if (w is WaitForSeconds)
				return Time.timeNow + 1e-6 >= c.resumeTime;
			if (w is Coroutine)
				return ((Coroutine)w).finished;
			if (w is AsyncOperation)
				return ((AsyncOperation)w).isDone;
			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.finished)
					continue;
				if (c.owner.destroyed) {
					Finish(c);
					continue;
				}
				if (Ready(c, endOfFrame))
					Advance(c);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.owner == (object)owner && !c.finished && match(c))
					Finish(c);
			}
		}

		#endregion

		#region Invoke

		internal static void AddInvoke(MonoBehaviour target, string method, float time)
		{
			invokes.Add(new InvokeEntry { target = target, method = method, time = Time.timeNow + time });
		}

		internal static void CancelInvokes(MonoBehaviour target)
		{
			invokes.RemoveAll(e => e.target == (object)target);
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray()) {
				if (!invokes.Contains(e))
					continue;
				if (e.target.destroyed) {
					invokes.Remove(e);
					continue;
				}
				if (Time.timeNow + 1e-6 < e.time)
					continue;
				invokes.Remove(e);
				MethodInfo m = FindMessage(e.target.GetType(), e.method, null);
				if (m == null || m.GetParameters().Length != 0) {
					Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
					continue;
				}
				try {
					m.Invoke(e.target, null);
				} catch (TargetInvocationException ex) {
					Debug.LogException(ex);
				}
			}
		}

		#endregion

		#region Destroy

		internal static void ScheduleDestroy(Object obj, float t)
		{
			destroyQueue.Add(new DestroyEntry { target = obj, time = Time.timeNow + t });
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed || destroying.Contains(obj))
				return;
			destroying.Add(obj);
			try {
				obj.OnDestroyed();
			} finally {
				destroying.Remove(obj);
				obj.destroyed = true;
			}
		}

		static void ProcessDestroyQueue()
		{
			foreach (DestroyEntry e in destroyQueue.ToArray()) {
				if (Time.timeNow + 1e-6 < e.time)
					continue;
				destroyQueue.Remove(e);
				DestroyNow(e.target);
			}
		}

		static void CollectTree(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform child in go.transform.children)
				CollectTree(child.gameObject, into);
		}

		internal static void DestroyGameObject(GameObject go)
		{
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go, tree);
			foreach (GameObject g in tree) {
				foreach (Component c in g.components.ToArray()) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.destroyed)
						Disable(mb);
				}
			}
			foreach (GameObject g in tree) {
				foreach (Component c in g.components.ToArray()) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.destroyed && mb.awoken)
						Call(mb, "OnDestroy");
				}
			}
			Transform parent = go.transform.parent;
			if (parent != null)
				parent.children.Remove(go.transform);
			foreach (GameObject g in tree) {
				foreach (Component c in g.components) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null) {
						StopCoroutines(mb, co => true);
						CancelInvokes(mb);
					}
					c.destroyed = true;
				}
				int at = sceneObjects.FindIndex(x => ReferenceEquals(x, g));
				if (at >= 0)
					sceneObjects.RemoveAt(at);
				g.destroyed = true;
			}
		}

		internal static void DestroyComponent(Component c)
		{
			if (c is Transform) {
				Debug.LogWarning("Destroying the Transform of " + c.name + " is not allowed.");
				destroying.Remove(c);
				c.destroyed = false;
				return;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				Disable(mb);
				if (mb.awoken)
					Call(mb, "OnDestroy");
				StopCoroutines(mb, co => true);
				CancelInvokes(mb);
			}
			if (c.gameObject != null)
				c.gameObject.components.Remove(c);
		}

		#endregion

		#region Scenes

		internal static int SceneIndex(string name)
		{
			return name == null ? -1 : sceneOrder.IndexOf(name);
		}

		internal static string SceneName(int index)
		{
			return index >= 0 && index < sceneOrder.Count ? sceneOrder[index] : null;
		}

		internal static void RegisterScene(string name, Action build)
		{
			if (!scenes.ContainsKey(name))
				sceneOrder.Add(name);
			scenes[name] = build;
		}

		internal static void RequestLoad(string name, AsyncOperation op)
		{
			if (name == null || !scenes.ContainsKey(name)) {
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				if (op != null) {
					op.isDone = true;
					op.progress = 1f;
				}
				return;
			}
			if (op != null) {
				pendingAsync = op;
				pendingAsyncSeen = false;
			} else if (InFrame) {
				PendingLoad = name;
			} else {
				LoadScene(name);
			}
		}

		/// <summary>Destroys the objects not kept by DontDestroyOnLoad, then builds the scene.</summary>
		internal static void LoadScene(string name)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build)) {
				Debug.LogError("Level '" + name + "' couldn't be loaded: no such scene registered.");
				return;
			}
			foreach (GameObject go in sceneObjects.ToArray()) {
				if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad)
					DestroyNow(go);
			}
			LoadedScene = name;
			Time.levelLoadTime = Time.timeNow;
			BeginBuild(true);
			try {
				build();
			} finally {
				EndBuild();
			}
			int index = SceneIndex(name);
			foreach (MonoBehaviour mb in ActiveBehaviours()) {
				MethodInfo m = FindMessage(mb.GetType(), "OnLevelWasLoaded", index);
				if (m == null || m.GetParameters().Length != 1)
					continue;
				try {
					m.Invoke(mb, new object[] { index });
				} catch (TargetInvocationException e) {
					Debug.LogException(e);
				}
			}
		}

		static void ProcessPendingLoads()
		{
			if (PendingLoad != null) {
				string name = PendingLoad;
				PendingLoad = null;
				LoadScene(name);
			}
			if (pendingAsync != null) {
				AsyncOperation op = pendingAsync;
				if (!pendingAsyncSeen) {
					pendingAsyncSeen = true;
					op.progress = 0.9f;
				} else if (op.allowSceneActivation) {
					pendingAsync = null;
					LoadScene(op.sceneName);
					op.progress = 1f;
					op.isDone = true;
				}
			}
		}

		#endregion

		#region Frame

		/// <summary>One frame: the host's input, Start, Update, Invoke, coroutines, LateUpdate,
		/// end-of-frame coroutines, destroys, then level loads.</summary>
		internal static void Step(float frameTime, Action input)
		{
			InFrame = true;
			try {
				Time.Advance(frameTime);
				if (input != null) {
					try {
						input();
					} catch (Exception e) {
						Debug.LogException(e);
					}
				}
				RunStarts();
				RunUpdates("Update");
				RunInvokes();
				RunCoroutines(false);
				RunUpdates("LateUpdate");
				RunCoroutines(true);
				ProcessDestroyQueue();
			} finally {
				InFrame = false;
			}
			ProcessPendingLoads();
		}

		/// <summary>Destroys every object and forgets scenes, coroutines, invokes and the clock.</summary>
		internal static void Reset()
		{
			foreach (GameObject go in sceneObjects.ToArray()) {
				if (!go.destroyed && go.transform.parent == null)
					DestroyNow(go);
			}
			sceneObjects.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			destroying.Clear();
			builtComponents.Clear();
			buildDepth = 0;
			buildWantsDefaults = false;
			scenes.Clear();
			sceneOrder.Clear();
			LoadedScene = null;
			PendingLoad = null;
			pendingAsync = null;
			CreatingAssets = false;
			InFrame = false;
			Time.Reset();
			Resources.ClearCache();
		}

		#endregion
	}
}
