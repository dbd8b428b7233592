using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FocusController : MonoBehaviour {
	public static FocusController instance;
	// The player's hangars, in the order of their focus buttons.
	public List<GameObject> focusHangarsList = new List<GameObject>();
	public Color focusedColor;

	void Awake() {
		instance = this;
	}

	public void SetColorFocused(GameObject button) {
		button.GetComponent<Image>().color = focusedColor;
	}
}
