/*
 * Exposes the saved game statistics through a static instance set in Awake.
 */
using UnityEngine;

public class GameStats : MonoBehaviour {
	public static GameStats instance;
	public SavedGameStats savedGameStats = new SavedGameStats();

	void Awake() {
		instance = this;
	}
}
