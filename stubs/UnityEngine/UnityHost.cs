// Not Unity API: this class does what the Unity engine itself does for a scene (the frame loop, messages,
// coroutines, destroying, cloning prefabs) and holds what Unity would read from the device or the project
// (data path, scene index, input, pointer hits). Tests and the example drive the scripts through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class UnityHost
	{
		public static string dataPath;
		public static int sceneIndex;
		public static Vector3 mousePosition;
		public static Texture2D cursor;
		public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		public static readonly HashSet<int> mouseButtonsUp = new HashSet<int>();
		public static readonly List<GameObject> pointerHits = new List<GameObject>();
		public static readonly List<string> log = new List<string>();
		/// <summary>What a message or coroutine threw; Unity logs it and goes on.</summary>
		public static readonly List<Exception> errors = new List<Exception>();

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
		static int frame;
		static bool cloning;

		static UnityHost() { Reset(); }

		/// <summary>Unloads the scene (OnDestroy runs) and starts anew: time 0, an empty data folder.</summary>
		public static void Reset()
		{
			foreach (GameObject o in objects.ToArray())
				if (o.transform.parent == null) DestroyNow(o);
			objects.Clear(); prefabs.Clear(); coroutines.Clear(); doomed.Clear();
			keys.Clear(); mouseButtonsUp.Clear(); pointerHits.Clear(); log.Clear(); errors.Clear();
			Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0;
			Time.timeScale = 1f;
			sceneIndex = 0; frame = 0; cursor = null;
			if (dataPath != null && Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
			dataPath = Path.Combine(Path.GetTempPath(), "unityhost-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataPath);
		}

		public static void Seed(int seed) => Random.rng = new System.Random(seed);

		/// <summary>Makes go a prefab asset (no messages, not in the scene); a path registers it for Resources.Load.</summary>
		public static void Prefab(string path, GameObject go)
		{
			MarkAsset(go);
			if (path != null) prefabs[path] = go;
		}

		public static void Run(float seconds, float dt = 1f / 60f, Func<bool> until = null)
		{
			for (float t = 0; t < seconds && (until == null || !until()); t += dt)
				Frame(dt);
		}

		/// <summary>One frame: Start, Update, coroutines, due destroys, then the end of the frame.</summary>
		public static void Frame(float dt = 1f / 60f)
		{
			frame++;
			Time.unscaledDeltaTime = dt;
			Time.unscaledTime += dt;
			// A dt is used as given for Time.deltaTime, however large, while Unity caps
			// Time.deltaTime at Time.maximumDeltaTime.
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			var live = new List<MonoBehaviour>();
			foreach (GameObject o in objects.ToArray())
				foreach (Component c in o.components.ToArray())
					if (c is MonoBehaviour b && Live(b)) live.Add(b);
			foreach (MonoBehaviour b in live)
				if (!b.started && Live(b)) { b.started = true; Send(b, "Start"); }
			foreach (MonoBehaviour b in live)
				if (b.started && Live(b)) Send(b, "Update");
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && !(c.wait is WaitForEndOfFrame) && Ready(c)) Step(c);
			foreach (var d in doomed.ToArray())
				if (d.at <= Time.time) { doomed.Remove(d); DestroyNow(d.obj); }
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && c.wait is WaitForEndOfFrame) Step(c);
			mouseButtonsUp.Clear();
		}

		/// <summary>Application.Quit: OnApplicationQuit on every live script.</summary>
		internal static void Quit()
		{
			foreach (GameObject o in objects.ToArray())
				foreach (Component c in o.components.ToArray())
					if (c is MonoBehaviour b && Live(b)) Send(b, "OnApplicationQuit");
		}

		static bool Live(MonoBehaviour b) => !b.destroyed && b.enabled && !b.gameObject.asset && b.gameObject.activeInHierarchy;

		static bool Ready(Coroutine c)
		{
			if (c.wait is Coroutine inner) return inner.done;
			if (c.frame == frame) return false;
			if (c.wait is WaitForSeconds) return Time.time >= c.until;
			if (c.wait is CustomYieldInstruction custom) return !custom.keepWaiting;
			return true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, routine = routine };
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.Log("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				c.done = true;
				return c;
			}
			coroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			bool more = false;
			if (!c.owner.destroyed && c.owner.gameObject.activeInHierarchy)
			{
				try { more = c.routine.MoveNext(); }
				catch (Exception e) { Fail(e); }
			}
			if (!more)
			{
				c.done = true;
				coroutines.Remove(c);
				return;
			}
			c.wait = c.routine.Current;
			c.frame = frame;
			if (c.wait is WaitForSeconds w) c.until = Time.time + w.seconds;
			if (c.wait is IEnumerator nested) c.wait = StartCoroutine(c.owner, nested);
		}

		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>Calls a Unity message (Awake, Start, Update ...) the script declares, public or not.</summary>
		static void Send(MonoBehaviour b, string message)
		{
			// This looks up only a parameterless method, and a Start that returns IEnumerator is
			// just invoked with its result dropped, whereas Unity runs such a Start as a
			// coroutine.
			Type type = b.GetType();
			if (!messages.TryGetValue((type, message), out MethodInfo m))
			{
				for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				messages[(type, message)] = m;
			}
			if (m == null) return;
			try { m.Invoke(b, null); }
			catch (TargetInvocationException e) { Fail(e.InnerException); }
		}

		static void Fail(Exception e)
		{
			errors.Add(e);
			Console.Error.WriteLine(e);
		}

		internal static void Awake(Component c)
		{
			if (c is MonoBehaviour b && !b.awoken)
			{
				b.awoken = true;
				Send(b, "Awake");
			}
		}

		internal static void AwakeTree(GameObject go)
		{
			if (cloning) return;
			foreach (Component c in go.components.ToArray()) Awake(c);
			foreach (Transform child in go.transform)
				if (child.gameObject.active) AwakeTree(child.gameObject);
		}

		internal static void MarkAsset(GameObject go)
		{
			go.asset = true;
			foreach (Transform child in go.transform) MarkAsset(child.gameObject);
		}

		/// <summary>Unity's serializer leaves a new component's public lists empty, not null.</summary>
		internal static void InitLists(Component c)
		{
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
				if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) && f.GetValue(c) == null)
					f.SetValue(c, Activator.CreateInstance(f.FieldType));
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if ((object)obj != null) doomed.Add((obj, Time.time + t));
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) Destroyed(c);
				go.transform.parent?.children.Remove(go.transform);
				objects.Remove(go);
				go.destroyed = true;
			}
			else if (obj is Component c && !(c is Transform))
			{
				Destroyed(c);
				c.gameObject.components.Remove(c);
			}
		}

		static void Destroyed(Component c)
		{
			c.destroyed = true;
			if (c is MonoBehaviour b && b.awoken) Send(b, "OnDestroy");
		}

		/// <summary>
		/// Instantiate: copies the hierarchy with its components, their serialized fields copied and references
		/// into the copied hierarchy pointed at the copies; Awake runs on the copy once it is whole.
		/// </summary>
		internal static GameObject Clone(GameObject original, Vector3? position, Quaternion? rotation)
		{
			var map = new Dictionary<Object, Object>();
			cloning = true;
			GameObject copy = CopyTree(original, map);
			copy.name = original.name + "(Clone)";
			copy.transform.localPosition = position ?? original.transform.position;
			copy.transform.localRotation = rotation ?? original.transform.rotation;
			foreach (var pair in map)
				if (pair.Key is Component from && !(from is Transform))
					CopyFields(from, (Component)pair.Value, map);
			cloning = false;
			if (copy.activeInHierarchy) AwakeTree(copy);
			return copy;
		}

		static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer, active = original.active };
			map[original] = copy;
			map[original.transform] = copy.transform;
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			copy.transform.localScale = original.transform.localScale;
			foreach (Component c in original.components)
			{
				if (c is Transform) continue;
				var clone = (Component)Activator.CreateInstance(c.GetType());
				clone.go = copy;
				copy.components.Add(clone);
				map[c] = clone;
			}
			foreach (Transform child in original.transform)
				CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
			return copy;
		}

		/// <summary>
		/// This copies public fields only, whereas Unity's Instantiate also copies private fields
		/// marked SerializeField.
		/// </summary>
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					// Unity serializes public fields; of generic collections only List<T>.
					if (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly
						&& (!f.FieldType.IsGenericType || f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
						f.SetValue(to, Remap(f.GetValue(from), map));
		}

		/// <summary>
		/// Here an array, or an object of a plain serializable class, keeps the original's
		/// reference, whereas Unity's Instantiate gives the copy its own deep copy; only
		/// List&lt;T&gt; values get a new list.
		/// </summary>
		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			if (value is IList list && value.GetType().IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(Remap(item, map));
				return copy;
			}
			return value;
		}
	}
}
