using UnityEngine;
using System.Collections.Generic;

public class GameUnitsScanner : MonoBehaviour {
	public static GameUnitsScanner instance;
	// The root objects of the player's ships.
	public List<GameObject> playerShipsList = new List<GameObject>();

	void Awake() {
		instance = this;
	}
}
