using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A hangar the player steers: a launch request sends out one fighter, which starts on the
/// hangar's focus target.
/// </summary>
public class playerHangar : MonoBehaviour {
	public GameObject hangarFocusTarget;
	public int amountMarinesForBoarder;
	public bool launchFighter;
	public GameObject fighterPrefab;
	// Every fighter launched from here, with the target it focuses on.
	public Dictionary<GameObject, GameObject> launchedFighters = new Dictionary<GameObject, GameObject>();

	void Update() {
		if (launchFighter && fighterPrefab != null) {
			launchFighter = false;
			GameObject fighter = Instantiate(fighterPrefab, transform.position, transform.rotation) as GameObject;
			launchedFighters[fighter] = hangarFocusTarget;
		}
	}

	public void SetFocusSpecificAllExistingFighters() {
		foreach (GameObject fighter in new List<GameObject>(launchedFighters.Keys)) {
			if (fighter == null) {
				launchedFighters.Remove(fighter);
			}
			else {
				launchedFighters[fighter] = hangarFocusTarget;
			}
		}
	}
}
