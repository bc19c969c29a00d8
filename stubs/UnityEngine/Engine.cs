// Stand-in for the Unity engine: the player loop, scenes and messages, driven by the host through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal const float FixedStep = 0.02f;
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Component> components = new List<Component>();
		static List<Component> pending = new List<Component>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		static List<Invocation> invokes = new List<Invocation>();
		static List<Object> destroys = new List<Object>();
		static List<KeyValuePair<string, AsyncOperation>> additive = new List<KeyValuePair<string, AsyncOperation>>();
		static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
		static string levelToLoad;
		internal static int building;
		static float fixedTime;
		internal static bool editMode;
		static readonly object EndOfFrame = new object();

		class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float at;
		}

		public static void RegisterScene(string name, Action build)
		{
			builders[name] = build;
		}

		public static void Start(string scene, bool editMode)
		{
			// A new start ends the world of an earlier one in the same process; prefabs stay.
			foreach (GameObject g in objects.FindAll(g => !g.asset))
			{
				g.destroyed = true;
				g.components.ForEach(c => c.destroyed = true);
			}
			objects = new List<GameObject>();
			components = new List<Component>();
			pending = new List<Component>();
			coroutines = new List<Coroutine>();
			invokes = new List<Invocation>();
			destroys = new List<Object>();
			additive = new List<KeyValuePair<string, AsyncOperation>>();
			touching = new HashSet<(Collider2D, Collider2D)>();
			levelToLoad = null;
			building = 0;
			fixedTime = 0;
			Engine.editMode = editMode;
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Reload();
			Cursor.visible = true;
			Build(scene, false);
			LoadPending();
		}

		public static void TouchDown(float x, float y) { Input.Queue(0, x, y); }
		public static void TouchMove(float x, float y) { Input.Queue(1, x, y); }
		public static void TouchUp() { Input.Queue(2, 0, 0); }
		public static void PressKey(KeyCode key) { Input.QueueKey(key); }
		public static void SetAxis(string name, float value) { Input.axes[name] = value; }
		public static void SetScreen(int width, int height) { Screen.nextWidth = width; Screen.nextHeight = height; }

		public static GameObject MakePrefab(GameObject root)
		{
			root.transform.SetParent(null, true);
			foreach (GameObject g in Tree(root))
			{
				g.asset = true;
			}
			components.RemoveAll(c => c.gameObject.asset);
			return root;
		}

		public static List<GameObject> SceneObjects()
		{
			return objects.FindAll(g => !g.destroyed && !g.asset);
		}

		public static void Run(float seconds)
		{
			// Each frame stands for a fixed sixtieth of a second in this stub, unlike Unity, whose
			// frames follow real time: seconds are multiplied by 60 and rounded, so Run(0.5f)
			// gives 30 frames.
			int frames = (int)Math.Round(seconds * 60f);
			for (int i = 0; i < frames; i++)
			{
				Frame();
			}
		}

		public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }
		public static void Focus(bool focused) { Broadcast("OnApplicationFocus", focused); }

		public static void Quit()
		{
			Broadcast("OnApplicationQuit", null);
			foreach (GameObject g in objects.ToArray())
			{
				if (!g.destroyed && !g.asset && g.transform.parent == null)
				{
					DestroyNow(g);
				}
			}
		}

		public static void Frame()
		{
			Time.BeginFrame();
			Screen.BeginFrame();
			Input.BeginFrame();
			Starts();
			if (!editMode)
			{
				while (fixedTime + FixedStep <= Time.time + 1e-5f)
				{
					fixedTime += FixedStep;
					Time.deltaTime = FixedStep;
					Starts();
					Each("FixedUpdate");
					Rigidbody.Step();
					Physics2D.Step(touching);
				}
				// Update then sees a delta of timeScale / 60 (1/60 at a scale of 1) rather than
				// Unity's measured, scaled frame time.
				Time.deltaTime = Time.timeScale / 60f;
			}
			Each("Update");
			RunInvokes();
			RunCoroutines(false);
			Each("LateUpdate");
			if (editMode)
			{
				Each("OnDrawGizmos", true);
			}
			RunCoroutines(true);
			List<Object> due = destroys;
			destroys = new List<Object>();
			due.ForEach(DestroyNow);
			LoadPending();
			List<KeyValuePair<string, AsyncOperation>> loads = additive;
			additive = new List<KeyValuePair<string, AsyncOperation>>();
			foreach (KeyValuePair<string, AsyncOperation> a in loads)
			{
				Build(a.Key, true);
				a.Value.isDone = true;
			}
			objects.RemoveAll(g => g.destroyed);
			components.RemoveAll(c => c.destroyed);
			coroutines.RemoveAll(c => c.done);
		}

		static void LoadPending()
		{
			while (levelToLoad != null)
			{
				string name = levelToLoad;
				levelToLoad = null;
				foreach (GameObject g in objects.ToArray())
				{
					if (!g.destroyed && !g.asset && !g.keep && g.transform.parent == null)
					{
						DestroyNow(g);
					}
				}
				Build(name, false);
			}
		}

		internal static void LoadLevel(string name)
		{
			levelToLoad = name;
		}

		internal static AsyncOperation LoadAdditive(string name)
		{
			AsyncOperation op = new AsyncOperation();
			additive.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			return op;
		}

		static void Build(string name, bool add)
		{
			Action build;
			if (!builders.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (!add)
			{
				Application.loadedLevelName = name;
			}
			building++;
			try
			{
				build();
			}
			finally
			{
				building--;
			}
			List<Component> list = pending;
			pending = new List<Component>();
			Activate(list);
		}

		internal static void Register(GameObject g)
		{
			objects.Add(g);
		}

		internal static void Activate(List<Component> list)
		{
			if (building > 0)
			{
				pending.AddRange(list);
				return;
			}
			foreach (Component c in list)
			{
				Refresh(c);
			}
		}

		internal static bool IsOn(Component c)
		{
			Behaviour b = c as Behaviour;
			return !c.destroyed && c.gameObject.activeInHierarchy && (b == null || b.m_Enabled);
		}

		internal static void Refresh(Component c)
		{
			if (building > 0 || c.destroyed)
			{
				return;
			}
			if (!c.gameObject.activeInHierarchy)
			{
				if (c.enabledSent)
				{
					c.enabledSent = false;
					Send(c, "OnDisable", null);
				}
				return;
			}
			if (!c.awoken)
			{
				c.awoken = true;
				Send(c, "Awake", null);
			}
			bool on = IsOn(c);
			if (on && !c.enabledSent)
			{
				c.enabledSent = true;
				Send(c, "OnEnable", null);
			}
			else if (!on && c.enabledSent && !c.destroyed)
			{
				c.enabledSent = false;
				Send(c, "OnDisable", null);
			}
		}

		internal static void RefreshTree(GameObject root)
		{
			foreach (GameObject g in Tree(root))
			{
				foreach (Component c in g.components.ToArray())
				{
					Refresh(c);
				}
				if (!g.activeInHierarchy)
				{
					coroutines.ForEach(co => { if (co.owner.gameObject == g) co.done = true; });
				}
			}
		}

		internal static List<GameObject> Tree(GameObject root)
		{
			List<GameObject> list = new List<GameObject>();
			Collect(root.transform, list);
			return list;
		}

		static void Collect(Transform t, List<GameObject> list)
		{
			list.Add(t.gameObject);
			foreach (Transform child in t.children)
			{
				Collect(child, list);
			}
		}

		internal static MethodInfo Find(Type type, string name)
		{
			Dictionary<string, MethodInfo> byName;
			if (!methods.TryGetValue(type, out byName))
			{
				methods[type] = byName = new Dictionary<string, MethodInfo>();
			}
			MethodInfo found;
			if (!byName.TryGetValue(name, out found))
			{
				for (Type t = type; t != null && found == null; t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == name && m.GetParameters().Length <= 1)
						{
							found = m;
							break;
						}
					}
				}
				byName[name] = found;
			}
			return found;
		}

		internal static bool Call(object target, MethodInfo m, object arg)
		{
			try
			{
				m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		internal static bool Send(Component c, string message, object arg, bool always = false)
		{
			MethodInfo m = Find(c.GetType(), message);
			if (m == null || (editMode && !always && !c.GetType().IsDefined(typeof(ExecuteInEditMode), true)))
			{
				return false;
			}
			return Call(c, m, arg);
		}

		static void Starts()
		{
			for (int i = 0; i < components.Count; i++)
			{
				Component c = components[i];
				if (c.awoken && !c.started && IsOn(c))
				{
					c.started = true;
					Send(c, "Start", null);
				}
			}
		}

		static void Each(string message, bool always = false)
		{
			int n = components.Count;
			for (int i = 0; i < n; i++)
			{
				Component c = components[i];
				if (c.started && IsOn(c))
				{
					Send(c, message, null, always);
				}
			}
		}

		static void Broadcast(string message, object arg)
		{
			foreach (Component c in components.ToArray())
			{
				if (c.awoken && !c.destroyed && c.gameObject.activeInHierarchy)
				{
					Send(c, message, arg);
				}
			}
		}

		internal static bool SendToObject(GameObject g, string message, object arg)
		{
			bool any = false;
			foreach (Component c in g.components.ToArray())
			{
				any |= Send(c, message, arg, true);
			}
			return any;
		}

		internal static void Destroy(Object o)
		{
			if (o is Component && !(o as Component).destroyed && o is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted.");
				return;
			}
			destroys.Add(o);
		}

		internal static void DestroyNow(Object o)
		{
			if (o == null)
			{
				return;
			}
			GameObject g = o as GameObject;
			Component one = o as Component;
			List<Component> list = new List<Component>();
			List<GameObject> tree = g != null ? Tree(g) : new List<GameObject>();
			if (g != null)
			{
				tree.ForEach(x => list.AddRange(x.components));
			}
			else if (one != null)
			{
				list.Add(one);
			}
			foreach (Component c in list)
			{
				if (c.enabledSent)
				{
					c.enabledSent = false;
					Send(c, "OnDisable", null);
				}
			}
			foreach (Component c in list)
			{
				if (c.awoken && !c.destroyed)
				{
					Send(c, "OnDestroy", null);
				}
				c.destroyed = true;
			}
			tree.ForEach(x => x.destroyed = true);
			if (g != null)
			{
				g.transform.DetachFromParent();
			}
			else if (one != null)
			{
				one.gameObject.components.Remove(one);
			}
			o.destroyed = true;
			coroutines.ForEach(co => { if (co.owner.destroyed) co.done = true; });
			invokes.RemoveAll(i => i.owner.destroyed);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.owner = owner;
			co.routine = routine;
			co.name = name;
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			co.frame = Time.frameCount;
			try
			{
				if (!co.routine.MoveNext())
				{
					co.done = true;
					return;
				}
			}
			catch (Exception e)
			{
				co.done = true;
				Debug.LogException(e);
				return;
			}
			object y = co.routine.Current;
			co.wait = y is WaitForEndOfFrame ? EndOfFrame : y;
			co.resumeAt = y is WaitForSeconds ? Time.time + ((WaitForSeconds)y).seconds : 0f;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || (co.wait == EndOfFrame) != endOfFrame)
				{
					continue;
				}
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
				{
					co.done = true;
					continue;
				}
				bool ready = endOfFrame || co.frame < Time.frameCount;
				if (co.wait is WaitForSeconds)
				{
					ready = ready && Time.time >= co.resumeAt;
				}
				else if (co.wait is AsyncOperation)
				{
					ready = ready && ((AsyncOperation)co.wait).isDone;
				}
				else if (co.wait is Coroutine)
				{
					ready = ready && ((Coroutine)co.wait).done;
				}
				if (ready)
				{
					Step(co);
				}
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in coroutines)
			{
				if (co.owner == owner && match(co))
				{
					co.done = true;
				}
			}
		}

		internal static void Invoke(MonoBehaviour owner, string method, float delay)
		{
			Invocation i = new Invocation();
			i.owner = owner;
			i.method = method;
			i.at = Time.time + delay;
			invokes.Add(i);
		}

		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.at > Time.time || i.owner.destroyed)
				{
					continue;
				}
				invokes.Remove(i);
				MethodInfo m = Find(i.owner.GetType(), i.method);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
					continue;
				}
				Call(i.owner, m, null);
			}
		}
	}
}
