using UnityEngine;

public class PauseScript : MonoBehaviour {
	public static PauseScript instance;
	// The time scale from before the pause.
	public float previousTimeScale = 1f;

	void Awake() {
		instance = this;
	}

	public void UnPauseAndReturnToPrevious() {
		Time.timeScale = previousTimeScale;
	}
}
