/*
 * Holds the close proximity range behind a static instance set in Awake.
 */
using UnityEngine;

public class AIController : MonoBehaviour {
	public static AIController instance;
	public float closeProximityRange;

	void Awake() {
		instance = this;
	}
}
