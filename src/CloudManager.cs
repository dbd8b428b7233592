using UnityEngine;
using UnityEngine.UI;

public class CloudManager : MonoBehaviour {
	public static CloudManager instance;
	public Color choiceColor;
	public Color selectedChoiceColor;
	public int selectedChoiceIndex;

	void Awake() {
		instance = this;
	}

	// Marks the clicked choice among its siblings, so one choice shows as picked.
	public void OnClickFeedbackChoice(GameObject parent, int index) {
		selectedChoiceIndex = index;
		for (int i = 0; i < parent.transform.childCount; i++) {
			Image image = parent.transform.GetChild(i).GetComponent<Image>();
			if (image != null) {
				image.color = i == index ? selectedChoiceColor : choiceColor;
			}
		}
	}
}
