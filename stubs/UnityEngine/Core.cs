// Stand-in for the core of the Unity engine (UnityEngine.Object, GameObject, Component, Transform, RectTransform,
// Behaviour, MonoBehaviour, coroutines, Time, Input, Debug) and for the player loop that Unity runs around the
// game's scripts. Written from the game's calls; only what the scripts, the other stand-ins and the start use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	public class Object {
		string _name = string.Empty;
		internal bool destroyed;

		public virtual string name {
			get { return _name; }
			set { _name = value; }
		}

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b) {
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}
		public override bool Equals(object o) {
			return ReferenceEquals(this, o);
		}
		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public static T Instantiate<T>(T original) where T : Object {
			return (T)Instantiate((Object)original, null);
		}
		public static Object Instantiate(Object original, Transform parent) {
			GameObject source = original as GameObject;
			if (source == null) source = ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject clone = CloneTree(source, map);
			clone.name = source.name + "(Clone)";
			foreach (var pair in map) {
				if (pair.Key is Component) CopyFields((Component)pair.Key, (Component)pair.Value, map);
			}
			if (parent == null) {
				PlayerLoop.AddRoot(clone);
			} else {
				clone.transform._parent = parent;
				parent.children.Add(clone.transform);
			}
			if (!PlayerLoop.loading && clone.activeInHierarchy) PlayerLoop.Activate(clone);
			return original is GameObject ? clone : map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map) {
			var go = new GameObject(source.name, false);
			go.activeSelf_ = source.activeSelf_;
			map[source] = go;
			foreach (var c in source.components) {
				if (c is Transform) {
					map[c] = go.transform;
					continue;
				}
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				map[c] = copy;
			}
			foreach (var child in source.transform.children) {
				var childCopy = CloneTree(child.gameObject, map);
				childCopy.transform._parent = go.transform;
				go.transform.children.Add(childCopy.transform);
			}
			return go;
		}

		// Scripts keep their public and [SerializeField] fields; engine components keep their whole state.
		// References into the copied hierarchy point at the copy.
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			if (from is Behaviour) ((Behaviour)to).enabled_ = ((Behaviour)from).enabled_;
			bool engine = (from.GetType().Namespace ?? "").StartsWith("UnityEngine");
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly) continue;
					bool serialized = f.IsPublic ? (f.Attributes & FieldAttributes.NotSerialized) == 0 : f.IsDefined(typeof(SerializeField), true);
					if (!engine && !serialized) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map));
				}
			}
		}

		/// <summary>
		/// Only Unity objects are remapped and generic lists rebuilt; arrays and other class
		/// instances stay shared with the original here, whereas Unity's Instantiate copies their
		/// serialized values too.
		/// </summary>
		static object CopyValue(object value, Dictionary<Object, Object> map) {
			if (value is Object) {
				Object mapped;
				if (map.TryGetValue((Object)value, out mapped)) return mapped;
				return value;
			}
			if (value is IList && value.GetType().IsGenericType) {
				var list = (IList)Activator.CreateInstance(value.GetType());
				foreach (var item in (IList)value) list.Add(CopyValue(item, map));
				return list;
			}
			return value;
		}

		public static void Destroy(Object obj) {
			if ((object)obj == null || obj.destroyed) return;
			PlayerLoop.destroyQueue.Add(obj);
		}

		public static T FindObjectOfType<T>() where T : Object {
			foreach (var root in PlayerLoop.RootsSnapshot()) {
				if (!root.activeInHierarchy) continue;
				var found = root.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return null;
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf_ = true;
		Transform _transform;
		static readonly HashSet<Type> adding = new HashSet<Type>();

		public GameObject(string name, params Type[] components) : this(name, true) {
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(string name, bool inScene) {
			this.name = name;
			// Every object gets a RectTransform in this stub; in Unity a new GameObject has a
			// plain Transform.
			_transform = new RectTransform();
			Attach(_transform);
			if (inScene) PlayerLoop.AddRoot(this);
		}

		internal void Attach(Component c) {
			c.gameObject = this;
			components.Add(c);
		}

		public Transform transform {
			get { return _transform; }
		}

		public bool activeSelf {
			get { return activeSelf_; }
		}

		public bool activeInHierarchy {
			get {
				for (Transform t = _transform; ; t = t._parent) {
					if (!t.gameObject.activeSelf_) return false;
					if (t._parent == null) return PlayerLoop.IsRoot(t.gameObject);
				}
			}
		}

		public void SetActive(bool value) {
			if (activeSelf_ == value) return;
			bool was = activeInHierarchy;
			activeSelf_ = value;
			if (PlayerLoop.loading || was == activeInHierarchy) return;
			if (value) PlayerLoop.Activate(this);
			else PlayerLoop.Deactivate(this);
		}

		public T GetComponent<T>() {
			foreach (var c in components) {
				if (!c.destroyed && c is T) return (T)(object)c;
			}
			return default(T);
		}
		public Component GetComponent(Type type) {
			foreach (var c in components) {
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}
		public T[] GetComponents<T>() {
			var result = new List<T>();
			foreach (var c in components) {
				if (!c.destroyed && c is T) result.Add((T)(object)c);
			}
			return result.ToArray();
		}
		public T GetComponentInChildren<T>(bool includeInactive = false) {
			var all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var result = new List<T>();
			Collect(this, includeInactive, result);
			return result.ToArray();
		}
		static void Collect<T>(GameObject go, bool includeInactive, List<T> result) {
			if (!includeInactive && !go.activeInHierarchy) return;
			result.AddRange(go.GetComponents<T>());
			foreach (var child in go._transform.children.ToArray()) Collect(child.gameObject, includeInactive, result);
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}
		// Required types come first; a type already being added (two types that require each other) is not added twice.
		public Component AddComponent(Type type) {
			adding.Add(type);
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				// Only the first required type is honoured here; Unity's RequireComponent can name
				// up to three and adds each of them.
				var required = rc.m_Type0;
				if (required != null && !adding.Contains(required) && GetComponent(required) == null) AddComponent(required);
			}
			adding.Remove(type);
			if (typeof(Transform).IsAssignableFrom(type)) return _transform;
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (!PlayerLoop.loading && c is MonoBehaviour && activeInHierarchy) PlayerLoop.Wake((MonoBehaviour)c);
			return c;
		}

		public void SendMessage(string methodName, object value = null) {
			bool received = false;
			foreach (var c in components.ToArray()) {
				var mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				var m = PlayerLoop.FindMethod(mb.GetType(), methodName, value != null ? 1 : 0);
				if (m == null) continue;
				received = true;
				var args = m.GetParameters().Length == 1 ? new object[] { value } : null;
				PlayerLoop.Invoke(mb, m, args);
			}
			if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
		}

		public static GameObject Find(string name) {
			if (name.IndexOf('/') != -1) {
				var path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash == -1 ? path : path.Substring(0, slash);
				foreach (var root in PlayerLoop.RootsSnapshot()) {
					if (root.name != rootName) continue;
					var t = slash == -1 ? root.transform : root.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (var root in PlayerLoop.RootsSnapshot()) {
				var found = FindActiveByName(root, name);
				if (found != null) return found;
			}
			return null;
		}
		static GameObject FindActiveByName(GameObject go, string name) {
			if (!go.activeInHierarchy) return null;
			if (go.name == name) return go;
			foreach (var child in go._transform.children.ToArray()) {
				var found = FindActiveByName(child.gameObject, name);
				if (found != null) return found;
			}
			return null;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }

		public Transform transform {
			get { return gameObject.transform; }
		}
		/// <summary>
		/// Setting name on a component stores it on the component only, while reading gives the
		/// GameObject's name; in Unity both go to the GameObject.
		/// </summary>
		public override string name {
			get { return gameObject.name; }
		}

		public T GetComponent<T>() {
			return gameObject.GetComponent<T>();
		}
	}

	public class Transform : Component, IEnumerable {
		internal Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		/// <summary>
		/// Euler angles are stored as given, with no wrapping into 0–360 as Unity does when reading
		/// them.
		/// </summary>
		public Vector3 localEulerAngles { get; set; }

		public Transform parent {
			get { return _parent; }
		}

		// World positions are not kept: the stand-in places by local coordinates only.
		public void SetParent(Transform p, bool worldPositionStays) {
			bool was = gameObject.activeInHierarchy;
			if (_parent != null) _parent.children.Remove(this);
			else PlayerLoop.RemoveRoot(gameObject);
			_parent = p;
			if (p != null) p.children.Add(this);
			else PlayerLoop.AddRoot(gameObject);
			bool now = gameObject.activeInHierarchy;
			if (PlayerLoop.loading || was == now) return;
			if (now) PlayerLoop.Activate(gameObject);
			else PlayerLoop.Deactivate(gameObject);
		}

		public Transform Find(string path) {
			Transform t = this;
			foreach (var part in path.Split('/')) {
				Transform next = null;
				foreach (var child in t.children) {
					if (child.gameObject.name == part && !child.destroyed) {
						next = child;
						break;
					}
				}
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public int childCount {
			get { return children.Count; }
		}
		public Transform GetChild(int index) {
			return children[index];
		}

		/// <summary>
		/// The angles are added component by component here, whereas Unity composes the turn as a
		/// rotation.
		/// </summary>
		public void Rotate(float x, float y, float z) {
			localEulerAngles = localEulerAngles + new Vector3(x, y, z);
		}

		public IEnumerator GetEnumerator() {
			return children.ToArray().GetEnumerator();
		}
	}

	public class RectTransform : Transform {
		public Vector2 sizeDelta { get; set; }
		/// <summary>
		/// The pivot is fixed at the centre with no setter, unlike Unity, where it can be set.
		/// </summary>
		public Vector2 pivot { get; } = new Vector2(0.5f, 0.5f);

		/// <summary>
		/// anchoredPosition is just localPosition's x and y here; in Unity it is measured from the
		/// anchors, so the two can differ.
		/// </summary>
		public Vector2 anchoredPosition {
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Rect rect {
			get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); }
		}
	}

	public class Behaviour : Component {
		internal bool enabled_ = true;

		public bool enabled {
			get { return enabled_; }
			set {
				if (enabled_ == value) return;
				enabled_ = value;
				var mb = this as MonoBehaviour;
				if (mb == null || !mb.loopAwoken || PlayerLoop.loading || !gameObject.activeInHierarchy) return;
				PlayerLoop.Call(mb, value ? "OnEnable" : "OnDisable");
			}
		}

		public bool isActiveAndEnabled {
			get { return enabled_ && !destroyed && gameObject.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour {
		internal bool loopAwoken;
		internal bool loopStarted;
		internal readonly List<Coroutine> loopCoroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) {
			return PlayerLoop.StartCoroutine(this, routine, null);
		}
		public Coroutine StartCoroutine(string methodName) {
			if (!gameObject.activeInHierarchy) return PlayerLoop.StartCoroutine(this, null, methodName);
			var m = PlayerLoop.FindMethod(GetType(), methodName, 0);
			return PlayerLoop.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
		}
		public void StopCoroutine(IEnumerator routine) {
			foreach (var c in loopCoroutines.ToArray()) {
				if (c.routine == routine) PlayerLoop.Finish(c);
			}
		}
		public void StopCoroutine(string methodName) {
			foreach (var c in loopCoroutines.ToArray()) {
				if (c.methodName == methodName) PlayerLoop.Finish(c);
			}
		}
		public void StopAllCoroutines() {
			foreach (var c in loopCoroutines.ToArray()) PlayerLoop.Finish(c);
		}
	}

	public sealed class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal object waitFor;
		internal float waitStart;
		internal int yieldFrame;
	}

	public sealed class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame {
	}

	public static class Time {
		/// <summary>
		/// This clock moves only in PlayerLoop.Step, by exactly 1/60 s a frame, unlike Unity's,
		/// which follows real frame times.
		/// </summary>
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Input {
		internal static bool down, up, held;

		/// <summary>
		/// Only button 0 is reported here; Unity also reports the other mouse buttons.
		/// </summary>
		public static bool GetMouseButtonDown(int button) {
			return button == 0 && down;
		}
		public static bool GetMouseButtonUp(int button) {
			return button == 0 && up;
		}
	}

	public static class Debug {
		public static void Log(object message) {
			Console.WriteLine(message);
		}
		public static void LogWarning(object message) {
			Console.WriteLine("Warning: " + message);
		}
		public static void LogError(object message) {
			Console.WriteLine("Error: " + message);
		}
		public static void LogException(Exception e) {
			Console.WriteLine("Exception: " + e);
		}
	}

	/// <summary>
	/// Stand-in only: what Unity does around the scripts. Builds a scene, runs frames of 1/60 s and delivers the
	/// player's presses.
	/// </summary>
	public static class PlayerLoop {
		public const float FrameSec = 1f / 60f;
		internal static bool loading;
		internal static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<GameObject> rootList = new List<GameObject>();
		static readonly HashSet<GameObject> rootSet = new HashSet<GameObject>();
		static readonly List<Coroutine> running = new List<Coroutine>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static bool pendingDown, pendingUp;

		public static event Action onReset;
		public static int exceptionCount { get; private set; }

		public static IEnumerable<GameObject> roots {
			get { return RootsSnapshot(); }
		}

		internal static GameObject[] RootsSnapshot() {
			return rootList.ToArray();
		}
		internal static bool IsRoot(GameObject go) {
			return rootSet.Contains(go);
		}
		internal static void AddRoot(GameObject go) {
			if (rootSet.Add(go)) rootList.Add(go);
		}
		internal static void RemoveRoot(GameObject go) {
			if (rootSet.Remove(go)) rootList.Remove(go);
		}

		public static void Reset() {
			foreach (var root in rootList) MarkDestroyed(root);
			rootList.Clear();
			rootSet.Clear();
			running.Clear();
			destroyQueue.Clear();
			Time.time = 0;
			Time.frameCount = 0;
			Time.deltaTime = 0;
			Input.down = Input.up = Input.held = false;
			pendingDown = pendingUp = false;
			loading = false;
			exceptionCount = 0;
			if (onReset != null) onReset();
		}

		public static void BeginScene() {
			loading = true;
		}
		public static void EndScene() {
			loading = false;
			foreach (var root in RootsSnapshot()) {
				if (root.activeInHierarchy) Activate(root);
			}
		}

		public static GameObject MakePrefab(GameObject go) {
			if (go.transform._parent != null) {
				go.transform._parent.children.Remove(go.transform);
				go.transform._parent = null;
			}
			RemoveRoot(go);
			return go;
		}

		public static void Step() {
			Time.frameCount++;
			Time.deltaTime = FrameSec;
			Time.time = (float)(Time.frameCount / 60.0);
			Input.down = pendingDown;
			Input.up = pendingUp;
			pendingDown = pendingUp = false;

			var behaviours = ActiveBehaviours();
			foreach (var mb in behaviours) {
				if (!mb.loopStarted && mb.isActiveAndEnabled) {
					mb.loopStarted = true;
					Call(mb, "Start");
				}
			}
			foreach (var mb in ActiveBehaviours()) {
				if (mb.loopStarted && mb.isActiveAndEnabled) Call(mb, "Update");
			}
			foreach (var co in running.ToArray()) {
				if (co.done || co.yieldFrame == Time.frameCount) continue;
				var w = co.waitFor;
				if (w == null
					|| (w is WaitForSeconds && Time.time - co.waitStart >= ((WaitForSeconds)w).seconds)
					|| (w is Coroutine && ((Coroutine)w).done)) {
					Advance(co);
				}
			}
			foreach (var mb in ActiveBehaviours()) {
				if (mb.loopStarted && mb.isActiveAndEnabled) Call(mb, "LateUpdate");
			}
			DestroyPending();
			foreach (var co in running.ToArray()) {
				if (!co.done && co.waitFor is WaitForEndOfFrame) Advance(co);
			}
			GUI.BeginFrame();
			foreach (var mb in ActiveBehaviours()) {
				if (mb.loopStarted && mb.isActiveAndEnabled) Call(mb, "OnGUI");
			}
			DestroyPending();
		}

		public static void Run(float seconds) {
			int frames = (int)Math.Round(seconds * 60.0);
			for (int i = 0; i < frames; i++) Step();
		}

		public static void Press(bool down) {
			if (down && !Input.held) pendingDown = true;
			if (!down && Input.held) pendingUp = true;
			Input.held = down;
		}

		public static bool PointerDown(GameObject go) {
			if (go == null || !go.activeInHierarchy) return false;
			Press(true);
			var data = new EventSystems.PointerEventData();
			return Bubble<EventSystems.IPointerDownHandler>(go, h => h.OnPointerDown(data));
		}

		public static bool PointerClick(GameObject go) {
			Press(false);
			if (go == null || !go.activeInHierarchy) return false;
			var data = new EventSystems.PointerEventData();
			return Bubble<EventSystems.IPointerClickHandler>(go, h => h.OnPointerClick(data));
		}

		public static bool Tap(GameObject go) {
			bool handled = PointerDown(go);
			Step();
			handled |= PointerClick(go);
			Step();
			return handled;
		}

		// The event goes to the first object, from the target up its parents, that has an enabled handler.
		static bool Bubble<T>(GameObject go, Action<T> handle) {
			for (Transform t = go.transform; t != null; t = t._parent) {
				bool found = false;
				foreach (var h in t.gameObject.GetComponents<T>()) {
					var b = h as Behaviour;
					if (b != null && !b.isActiveAndEnabled) continue;
					found = true;
					try {
						handle(h);
					} catch (Exception e) {
						LogCaught(e);
					}
				}
				if (found) return true;
			}
			return false;
		}

		public static void Pause(bool paused) {
			foreach (var mb in ActiveBehaviours()) {
				if (mb.isActiveAndEnabled) Call(mb, "OnApplicationPause", paused);
			}
		}
		public static void Quit() {
			foreach (var mb in ActiveBehaviours()) Call(mb, "OnApplicationQuit");
		}

		static List<MonoBehaviour> ActiveBehaviours() {
			var result = new List<MonoBehaviour>();
			foreach (var root in RootsSnapshot()) {
				if (root.activeSelf_) CollectActive(root, result);
			}
			return result;
		}
		static void CollectActive(GameObject go, List<MonoBehaviour> result) {
			foreach (var c in go.components) {
				if (c is MonoBehaviour && !c.destroyed) result.Add((MonoBehaviour)c);
			}
			foreach (var child in go.transform.children) {
				if (child.gameObject.activeSelf_) CollectActive(child.gameObject, result);
			}
		}

		// Awake (once) and OnEnable for an object that has just become active, then its active children.
		internal static void Activate(GameObject go) {
			foreach (var c in go.components.ToArray()) {
				var mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed && go.activeInHierarchy) Wake(mb);
			}
			foreach (var child in go.transform.children.ToArray()) {
				if (child.gameObject.activeSelf_ && child.gameObject.activeInHierarchy) Activate(child.gameObject);
			}
		}
		internal static void Wake(MonoBehaviour mb) {
			if (!mb.loopAwoken) {
				mb.loopAwoken = true;
				Call(mb, "Awake");
			}
			if (mb.enabled_ && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
		}

		// OnDisable and the end of every coroutine for an object that has just become inactive.
		internal static void Deactivate(GameObject go) {
			foreach (var c in go.components.ToArray()) {
				var mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				if (mb.loopAwoken && mb.enabled_) Call(mb, "OnDisable");
				mb.StopAllCoroutines();
			}
			foreach (var child in go.transform.children.ToArray()) {
				if (child.gameObject.activeSelf_) Deactivate(child.gameObject);
			}
		}

		static void DestroyPending() {
			while (destroyQueue.Count > 0) {
				var obj = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				if (obj.destroyed) continue;
				var go = obj as GameObject;
				if (go != null) {
					if (go.activeInHierarchy) Deactivate(go);
					var p = go.transform._parent;
					if (p != null) p.children.Remove(go.transform);
					else RemoveRoot(go);
					MarkDestroyed(go);
				} else {
					var mb = obj as MonoBehaviour;
					if (mb != null) {
						if (mb.loopAwoken && mb.enabled_ && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable");
						mb.StopAllCoroutines();
						Call(mb, "OnDestroy");
					}
					((Component)obj).gameObject.components.Remove((Component)obj);
					obj.destroyed = true;
				}
			}
		}
		static void MarkDestroyed(GameObject go) {
			foreach (var c in go.components.ToArray()) {
				var mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed) {
					mb.StopAllCoroutines();
					if (mb.loopAwoken && !loading) Call(mb, "OnDestroy");
				}
				c.destroyed = true;
			}
			go.destroyed = true;
			foreach (var child in go.transform.children.ToArray()) MarkDestroyed(child.gameObject);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			if (!owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			owner.loopCoroutines.Add(co);
			running.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co) {
			bool more;
			try {
				more = co.routine.MoveNext();
			} catch (Exception e) {
				LogCaught(e);
				more = false;
			}
			if (co.done) return;
			if (!more) {
				Finish(co);
				return;
			}
			var w = co.routine.Current;
			co.yieldFrame = Time.frameCount;
			if (w is IEnumerator) w = StartCoroutine(co.owner, (IEnumerator)w, null);
			if (w is WaitForSeconds) co.waitStart = Time.time;
			co.waitFor = w;
		}

		internal static void Finish(Coroutine co) {
			co.done = true;
			running.Remove(co);
			co.owner.loopCoroutines.Remove(co);
		}

		internal static MethodInfo FindMethod(Type type, string name, int parameterCount) {
			var key = (type, name, parameterCount);
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			MethodInfo fallback = null;
			for (Type t = type; t != null && found == null; t = t.BaseType) {
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name != name) continue;
					if (m.GetParameters().Length == parameterCount) {
						found = m;
						break;
					}
					if (fallback == null && m.GetParameters().Length <= 1) fallback = m;
				}
			}
			found = found ?? fallback;
			methods[key] = found;
			return found;
		}

		internal static void Call(MonoBehaviour mb, string name, params object[] args) {
			var m = FindMethod(mb.GetType(), name, args.Length);
			if (m == null || m.GetParameters().Length != args.Length) return;
			Invoke(mb, m, args.Length == 0 ? null : args);
		}

		internal static void Invoke(object target, MethodInfo m, object[] args) {
			try {
				m.Invoke(target, args);
			} catch (TargetInvocationException e) {
				LogCaught(e.InnerException);
			}
		}

		static void LogCaught(Exception e) {
			exceptionCount++;
			Debug.LogException(e);
		}
	}
}
