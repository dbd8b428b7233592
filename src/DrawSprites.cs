using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Draws a unit in the UI: one Image child per sprite of objectToDrawFrom, in hierarchy order.
/// </summary>
public class DrawSprites : MonoBehaviour {
	public GameObject objectToDrawFrom;
	public List<SpriteRenderer> spriteObjectsList = new List<SpriteRenderer>();

	public void AddSpriteObjectsToList() {
		spriteObjectsList.Clear();
		AddSprites(objectToDrawFrom.transform);
	}

	void AddSprites(Transform t) {
		if (t.GetComponent<SpriteRenderer>() != null) {
			spriteObjectsList.Add(t.GetComponent<SpriteRenderer>());
		}
		for (int i = 0; i < t.childCount; i++) {
			AddSprites(t.GetChild(i));
		}
	}

	// Replaces what was drawn before with one Image per collected sprite.
	public void DrawSpritesFromObjectToUI() {
		for (int i = 0; i < transform.childCount; i++) {
			Destroy(transform.GetChild(i).gameObject);
		}
		foreach (SpriteRenderer sprite in spriteObjectsList) {
			GameObject imageObject = new GameObject(sprite.name);
			imageObject.transform.SetParent(transform);
			Image image = imageObject.AddComponent<Image>();
			image.sprite = sprite.sprite;
			image.color = sprite.color;
		}
	}
}
