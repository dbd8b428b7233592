using UnityEngine;

public class Acceleration : MonoBehaviour {
	public float maxSpeed;
	// Speed before research bonuses, which are always computed from it.
	public float originalMaxSpeed;
}
