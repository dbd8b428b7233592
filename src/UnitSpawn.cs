using UnityEngine;

// Spawns guardians; a trap on a capture point guards it at its tier.
public class UnitSpawn : MonoBehaviour {
	public bool isGuardingCapturePoint;
	public int spawnTierLevel;
}
