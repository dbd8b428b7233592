// Stand-in for the Unity engine (not Unity itself): time, randomness, logging, input, resources, physics
// queries and the other engine services the scripts call. What Unity reads from the device or the scene
// file is plain state here, set by the host's part through UnityHost.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		internal static float unscaledTime { get; set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float timeScale = 1f;
	}

	/// <summary>
	/// The float Range uses NextDouble, which stays below 1, so max comes up only through float
	/// rounding, while Unity includes it.
	/// </summary>
	public static class Random
	{
		internal static System.Random rng = new System.Random();
		/// <summary>Integer range: the maximum is excluded.</summary>
		public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
		/// <summary>Float range: both ends included.</summary>
		public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			UnityHost.log.Add(message?.ToString());
			Console.WriteLine(message);
		}
	}

	public static class Application
	{
		public static string persistentDataPath => UnityHost.dataPath;
		/// <summary>
		/// Fixed to false here, unlike Unity, which reports the running platform.
		/// </summary>
		public static bool isMobilePlatform => false;
		public static void Quit() => UnityHost.Quit();
	}

	public enum DeviceType { Unknown, Handheld, Desktop }

	public static class SystemInfo
	{
		public static DeviceType deviceType => DeviceType.Desktop;
		/// <summary>
		/// Derived here from the machine name alone, so machines with the same name share it; Unity
		/// derives it per device.
		/// </summary>
		public static string deviceUniqueIdentifier => Convert.ToHexString(
			System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input
	{
		public static Vector3 mousePosition => UnityHost.mousePosition;
		public static bool GetKey(KeyCode key) => UnityHost.keys.Contains(key);
		/// <summary>True only in the frame the button was released.</summary>
		public static bool GetMouseButtonUp(int button) => UnityHost.mouseButtonsUp.Contains(button);
	}

	public enum CursorMode { Auto, ForceSoftware }

	public static class Cursor
	{
		/// <summary>
		/// Only the texture is kept; the hotspot and cursor mode that Unity applies are ignored.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => UnityHost.cursor = texture;
	}

	public static class Resources
	{
		public static Object Load(string path) => UnityHost.prefabs.TryGetValue(path, out GameObject prefab) ? prefab : null;
	}

	public static class LayerMask
	{
		static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		/// <summary>
		/// Knows only the built-in layer names; Unity also resolves layers named in the project
		/// settings.
		/// </summary>
		public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(builtIn, layerName);
	}

	public class Collider2D : Behaviour { }

	public static class Physics2D
	{
		/// <summary>The active colliders whose position lies within radius of point.</summary>
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
		{
			var hits = new List<Collider2D>();
			foreach (GameObject o in UnityHost.objects)
			{
				Collider2D c = o.GetComponent<Collider2D>();
				// Tests the object's position against the radius, not the collider's shape as
				// Unity does.
				if (c != null && c.enabled && !o.asset && o.activeInHierarchy && Vector2.Distance(o.transform.position, point) <= radius)
					hits.Add(c);
			}
			return hits.ToArray();
		}
	}

	public class Texture2D : Object
	{
		public Texture2D(int width, int height) { }
	}

	public class Sprite : Object { }

	public class Material : Object
	{
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
		public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero;
	}

	public class Renderer : Component
	{
		Material instanceMaterial;
		public bool enabled = true;
		public Material material => instanceMaterial ??= new Material();
	}

	public class SpriteRenderer : Renderer
	{
		public Color color = Color.white;
		public Sprite sprite;
	}

	public class Camera : Behaviour
	{
		public float aspect = 16f / 9f;
		public float fieldOfView = 60f;
		public Color backgroundColor;
		/// <summary>The first active camera tagged MainCamera.</summary>
		public static Camera main => UnityHost.objects.Find(o => o.tag == "MainCamera" && !o.asset && o.activeInHierarchy && o.GetComponent<Camera>() != null)?.GetComponent<Camera>();
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	public class YieldInstruction { }

	/// <summary>Waits scaled game time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	/// <summary>Waits unscaled time.</summary>
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.unscaledTime + time; }
		public override bool keepWaiting => Time.unscaledTime < until;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal System.Collections.IEnumerator routine;
		internal MonoBehaviour owner;
		internal object wait;
		internal float until;
		internal int frame;
		internal bool done;
	}
}
