/*
 * Spawns a player unit on request: setting spawnAnPlayerUnit makes Update start a coroutine that
 * opens a jump hole at spawnPosition, then creates the unit there with its launch animation.
 */
using UnityEngine;
using System.Collections;

public class AlliedUnitSpawn : MonoBehaviour {
	public static AlliedUnitSpawn instance;
	public GameObject playerSpawnJumpHole;
	public GameObject playerUnitPrefab;
	public bool spawnAnPlayerUnit = false;
	public Vector3 spawnPosition;

	void Awake () {
		instance = this;
	}

	void Update () {
		if(spawnAnPlayerUnit && Time.timeScale > 0.1f){
			StartCoroutine (SpawnPlayerUnit ());
			spawnAnPlayerUnit = false;
		}
	}

	IEnumerator SpawnPlayerUnit(){
		// Copied so a later change to spawnPosition cannot separate the unit from its jump hole.
		Vector3 spawnAtPosition = spawnPosition;

		playerSpawnJumpHole = Instantiate (Resources.Load ("JumpHoles/JumpInHoleHuman")) as GameObject;
		playerSpawnJumpHole.transform.position = spawnAtPosition;
		yield return new WaitForSeconds (2 * Time.timeScale);
		GameObject unit = Instantiate (playerUnitPrefab, spawnAtPosition, Quaternion.Euler (0, 0, 0)) as GameObject;
		unit.GetComponentInChildren<ShipUnit> ().doLaunchAnimation = true;
	}
}
