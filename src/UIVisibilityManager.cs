using UnityEngine;

public class UIVisibilityManager : MonoBehaviour {
	public static UIVisibilityManager instance;
	public GameObject boardingConfirmMenu;
	public GameObject darkeningPanel;

	void Awake() {
		instance = this;
	}

	// The screen is darkened while a menu is open.
	public void SetDarkeningPanel() {
		darkeningPanel.SetActive(boardingConfirmMenu.activeSelf);
	}

	// A placed hangar gets a focus entry; turrets have none.
	public void PlaceHangarFocusIcon(GameObject placedItem) {
		if (placedItem.GetComponent<playerHangar>() != null) {
			FocusController.instance.focusHangarsList.Add(placedItem);
		}
	}
}
