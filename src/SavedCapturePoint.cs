/*
 * Serializable snapshot of one capture point: its hierarchy index, type, owning faction, position,
 * guardian state, turret build queue and progress, and any building underway there, with vectors
 * kept as separate floats.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SavedCapturePoint
{
	public int siblingIndex;
	public string capturePointType;

	public string ownedByFaction;

	public float positionX;
	public float positionY;
	public float positionZ;

    public float bgMineRotationZ;

	public bool guardiansSpawned;
	public int savedGuardianSpawnTierLevel;

	public List<SavedObject> savedBuildTurretQueueObjects = new List<SavedObject>();
	public int buildTurretTimesSwitched;
	public float buildTurretbuildTimeSpent;

	public bool buildingAtCapturePoint;
	public string selectedCapturePointBuildTransform;
	public float buildPositionX;
	public float buildPositionY;
	public float buildPositionZ;
}
