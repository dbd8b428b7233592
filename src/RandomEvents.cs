using UnityEngine;

public class RandomEvents : MonoBehaviour {
	// The events that save themselves, kept by name in SavedEnvironmentalEvent.
	public enum RandomEventSpecified { AsteroidField, BlackHole }
}
