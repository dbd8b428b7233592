using UnityEngine;

// What a debris piece is worth when the battlestation picks it up.
public class ResourceScript : MonoBehaviour {
	public int cashValue;
	public int upgradeValue;
}
