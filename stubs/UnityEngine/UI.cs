// Stand-in for the Unity engine (not Unity itself): the UI components the scripts touch, as plain state.
// Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
	}

	public struct ColorBlock
	{
		public Color highlightedColor, pressedColor;
		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f),
			pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f)
		};
	}

	public class Button : Selectable
	{
		public ColorBlock colors = ColorBlock.defaultColorBlock;
	}

	public class Toggle : Selectable
	{
		public bool isOn;
	}

	public class Slider : Selectable
	{
		float current, max = 1f;

		// Kept within 0..maxValue, as Unity's slider does on either setter.
		public float value { get => current; set => current = System.Math.Clamp(value, 0f, max); }
		public float maxValue { get => max; set { max = value; current = System.Math.Clamp(current, 0f, max); } }
	}

	public class InputField : Selectable
	{
		public string text = "";
	}

	public class Text : MonoBehaviour
	{
		public string text = "";
	}

	public class Image : MonoBehaviour
	{
		public Color color = Color.white;
		public Sprite sprite;
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }

		void Awake() { current = this; }

		/// <summary>The UI objects under the pointer, as the host's part has laid them out.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			foreach (GameObject hit in UnityHost.pointerHits)
				raycastResults.Add(new RaycastResult { gameObject = hit });
		}
	}

	public class PointerEventData
	{
		public Vector2 position;
		public PointerEventData(EventSystem eventSystem) { }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int buildIndex;
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() => new Scene { buildIndex = UnityHost.sceneIndex };
	}
}
