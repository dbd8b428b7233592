/*
 * Awake puts each copy in the static instance, so the last one awoken wins; the fields hold
 * build-queue selection data.
 */
using UnityEngine;

public class UnitInformation : MonoBehaviour {
	public static UnitInformation instance;
	public GameObject buildQueueContentParent;
	public GameObject selectedBuildQueueItem;
	public int selectedBuildQueueItemIndex;
	public BuildTurretScript selectedBuildTurret;

	void Awake() {
		instance = this;
	}
}
