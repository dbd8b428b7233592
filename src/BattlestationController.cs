/*
 * Drives the player's rotating battlestation, a ShipUnit subclass reachable through the static
 * instance. Awake finds objects under the parent, and Start hides the damage overlays, then builds
 * a distance-sorted list of active capture points and the subset within AI proximity range. Debris
 * touching it pays cash and upgrade points. placeTurret mounts turrets or hangars on slots facing
 * outward. SaveFunction writes rotation, hull, shield and the build queue into the scene's save
 * list.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

public class BattlestationController : ShipUnit {
	public static BattlestationController instance;
	private GameController gameController;
	public Sprite damagedBattlestation;
	public float rotationSpeed = 5f;
	private Quaternion battlestationQuaternion;
	private SpriteRenderer battlestationSprite;
	private GameObject battlestationBars;
	private SpriteRenderer battlestationDamaged;
	private SpriteRenderer battlestationDamaged2;
	private float hullDamageAlphaColorRatio;
	private Transform shieldSlot1;
	public Transform selectedBattlestationSlot;
	public BuildTurretScript buildTurretScript;
	public List<GameObject> capturePointsSorted = new List<GameObject>();
	public List<GameObject> closeProximitySectors = new List<GameObject>();

	public override void Awake(){
		instance = this;
		base.Awake ();			//shipunit awake
		faction = GameController.Faction.Player;
		gameController = GameObject.Find ("GameController").GetComponent<GameController>();
		battlestationSprite = GetComponent<SpriteRenderer> ();
		// StationDamaged, StationDamaged2 and BuildTurret are looked up under the parent
		// transform, so the station must sit under a parent holding them.
		battlestationDamaged = transform.parent.Find ("StationDamaged").gameObject.GetComponent<SpriteRenderer> ();
		battlestationDamaged2 = transform.parent.Find ("StationDamaged2").gameObject.GetComponent<SpriteRenderer> ();
		buildTurretScript = transform.parent.transform.Find ("BuildTurret").GetComponent<BuildTurretScript> ();

	}
	public override void Start () {
		base.Start ();
		Color tmpColor = battlestationDamaged.color;
		tmpColor.a = 0;
		battlestationDamaged.color = tmpColor;
		battlestationDamaged2.color = tmpColor;
		hullDamageAlphaColorRatio = 1 / maxHullAmount;
		// The starting shield value becomes the maximum shield.
		maxShieldAmount = shieldAmount;

		// The proximity lookup reads capturePointsSorted, so the sorted list must be built first.
		CreateOwnCapturePointList ();
		GetAllCloseProximitySectors ();
	}

	/// <summary>
	/// Turns clockwise at rotationSpeed degrees per second regardless of frame rate; the default of
	/// 5 gives a full turn every 72 seconds.
	/// </summary>
	void Update(){
		transform.Rotate(-Vector3.forward * rotationSpeed * Time.deltaTime);	//works with rigidbody2D constraint rotation off
	}

	public override void OnTriggerEnter2D (Collider2D other) {
		base.OnTriggerEnter2D (other);		//shipunit collision
		// Each debris piece adds its cashValue to cash and, when a LevelData exists, to the
		// level's scrap tally, and adds its upgradeValue to upgrade points; destroying it right
		// after keeps it from paying twice.
		if (other.tag == "Debris") {
			gameController.localPlayerData.currentCash += other.gameObject.GetComponent<ResourceScript> ().cashValue;
			if (LevelData.instance != null) {
				LevelData.instance.scrapCollected += other.gameObject.GetComponent<ResourceScript> ().cashValue;
			}
			gameController.localPlayerData.currentUpgradePoints += other.gameObject.GetComponent<ResourceScript> ().upgradeValue;
			Destroy (other.gameObject);
		}
	}
	/// <summary>
	/// Spreads hullDamage over 20 equal ticks spaced time/20 apart. For example, 100 damage over 4
	/// seconds removes 5 hull every 0.2 seconds. The bars are refreshed on each tick.
	/// </summary>
	IEnumerator TakeDamageOverTime (float hullDamage, float shieldDamage, float time) {
		int loopCount = 0;
		while (loopCount < 20) {
			hullAmount -= hullDamage/20;
			if (hullAmount <= 0) {
				ExplodeShip ();
			}

			hullBar.value = hullAmount * hullBarRatio;
			shieldBar.value = shieldAmount * shieldBarRatio;
			yield return new WaitForSeconds (time / 20);
			loopCount++;
		}
	}

	public void changeSprite() {
		battlestationSprite.sprite = damagedBattlestation;
	}
	
	public void placeTurret(Transform clickedParentSlot, GameObject turret){
		// Fallback rotation used when the slot matches none of the eight slots below; unlike
		// those, it ignores the prefab's own rotation.
		Quaternion quat = transform.rotation * Quaternion.Euler(new Vector3 (0,0,-90));

		// Each slot adds its own fixed angle to the station's current rotation so the item faces
		// outward from that side, and keeps the prefab's own rotation.
		if(clickedParentSlot == hangar1){
			quat = transform.rotation * Quaternion.Euler (new Vector3 (0, 0, -180)) * turret.transform.rotation;
		}else if(clickedParentSlot == hangar2){
			quat = transform.rotation * Quaternion.Euler (new Vector3 (0, 0, 0)) * turret.transform.rotation;
		}else if(clickedParentSlot == hangar3){
			quat = transform.rotation * Quaternion.Euler (new Vector3 (0, 0, 90)) * turret.transform.rotation;
		}else if(clickedParentSlot == hangar4){
			quat = transform.rotation * Quaternion.Euler (new Vector3 (0, 0, -90)) * turret.transform.rotation;
		}else if(clickedParentSlot == turretSlot1){
			quat = transform.rotation * Quaternion.Euler (new Vector3 (0, 0, 225)) * turret.transform.rotation;
		}else if(clickedParentSlot == turretSlot2){
			quat = transform.rotation * Quaternion.Euler (new Vector3 (0, 0, -45)) * turret.transform.rotation;
		}else if(clickedParentSlot == turretSlot3){
			quat = transform.rotation * Quaternion.Euler (new Vector3 (0, 0, 45)) * turret.transform.rotation;
		}else if(clickedParentSlot == turretSlot4){
			quat = transform.rotation * Quaternion.Euler (new Vector3 (0, 0, 135)) * turret.transform.rotation;
		}

		GameObject placedTurret = Instantiate (turret, clickedParentSlot.transform.position, quat) as GameObject;
		// Parenting to the slot makes the placed item turn with the station.
		placedTurret.transform.SetParent (clickedParentSlot);

		UIVisibilityManager.instance.PlaceHangarFocusIcon (placedTurret);

		// Turret is checked before Hangar; an object with neither component keeps its prefab
		// faction.
		if (placedTurret.GetComponent<Turret> () != null) {
			placedTurret.GetComponent<Turret> ().faction = GameController.Faction.Player;
			placedTurret.GetComponent<Turret> ().isBuiltByPlayer = true;
		} else if (placedTurret.GetComponent<Hangar> () != null) {
			placedTurret.GetComponent<Hangar> ().faction = GameController.Faction.Player;
			placedTurret.GetComponent<Hangar> ().isBuiltByPlayer = true;
		}

		// The placed prefab must carry an UpgradableItem; every type except the repair weapon then
		// takes the player's global upgrades.
		if (placedTurret.GetComponent<UpgradableItem> ().turretEnumName != UpgradableItem.TurretEnumName.RepairWeapon) {
			GlobalTurretUpgrades.instance.LoadGlobalSettingsFromList (placedTurret.GetComponent<UpgradableItem>(), GameController.Faction.Player);
		}
	}
	/// <summary>
	/// The list is rebuilt from scratch on each call and keeps only active capture points.
	/// </summary>
	public void CreateOwnCapturePointList(){
		capturePointsSorted.Clear ();
		for (int i = 0; i < CapturePointsController.instance.capturePoints.Count; i++) {
			if (CapturePointsController.instance.capturePoints [i].gameObject.activeSelf) {
				capturePointsSorted.Add (CapturePointsController.instance.capturePoints [i]);
			}
		}
		capturePointsSorted = SortObjectsByDistance (capturePointsSorted, gameObject);
	}
	/// <summary>
	/// Sorts the given list in place by ascending 2D distance to compareToObject and returns that
	/// same list.
	/// </summary>
	List<GameObject> SortObjectsByDistance(List<GameObject> listToSort, GameObject compareToObject){
		listToSort.Sort ((c1, c2) =>Vector2.Distance(compareToObject.transform.position, c1.transform.position).CompareTo(Vector2.Distance(compareToObject.transform.position, c2.transform.position)));
		return listToSort;
	}
	/// <summary>
	/// Because capturePointsSorted is ordered by distance, the result is too. If no point lies
	/// inside closeProximityRange, the nearest point is used instead, so at least one active
	/// capture point must exist.
	/// </summary>
	public void GetAllCloseProximitySectors(){
		closeProximitySectors.Clear ();
		for (int i = 0; i < capturePointsSorted.Count; i++) {
			if (Vector2.Distance (transform.position, capturePointsSorted [i].transform.position) < AIController.instance.closeProximityRange) {
				closeProximitySectors.Add (capturePointsSorted [i]);
			}
		}
		if (closeProximitySectors.Count == 0) {
			closeProximitySectors.Add (capturePointsSorted [0]);		//set closest point as closest proximity point and nearest point if no close proximitypoints are availeble
		}
	}
	/// <summary>
	/// Reruns both lookups in the same order as Start, since the proximity list depends on the
	/// freshly sorted list.
	/// </summary>
	public void RecalibrateAIForMap(){
		CreateOwnCapturePointList ();
		GetAllCloseProximitySectors ();
	}
	public override void SaveFunction (object sender, EventArgs args) {
		base.SaveFunction (sender, args);

		Quaternion saveRotation = transform.rotation;

		SavedBattlestation savedBattlestation = new SavedBattlestation ();
		// Only the z angle is kept; Update turns the station only about z.
		savedBattlestation.rotationZ = saveRotation.eulerAngles.z;
		savedBattlestation.currentHull = hullAmount;
		savedBattlestation.currentShield = shieldAmount;
		// Each queued unit is saved through the ShipUnit on its ShipSprite child. The build timer,
		// switch count and build position are rewritten with the same values on every pass, so
		// they are saved only when the queue is non-empty.
		for (int i = 0; i < buildTurretScript.unitsToBuildList.Count; i++) {
			SavedObject savedBuildTurretQueueObject = new SavedObject ();
			buildTurretScript.unitsToBuildList [i].transform.Find ("ShipSprite").GetComponent<ShipUnit> ().SetShipObjectSaveValues (savedBuildTurretQueueObject);
			savedBattlestation.savedBuildTurretQueueObjects.Add (savedBuildTurretQueueObject);
			savedBattlestation.buildTurretTimesSwitched = buildTurretScript.timesSwitched;
			savedBattlestation.buildTurretbuildTimeSpent = buildTurretScript.buildTimeSpent;
			savedBattlestation.buildPositionX = buildTurretScript.positionToBuildAt1.x;
			savedBattlestation.buildPositionY = buildTurretScript.positionToBuildAt1.y;
			savedBattlestation.buildPositionZ = buildTurretScript.positionToBuildAt1.z;
		}

		SaveMaster.instance.GetListForScene ().savedBattlestation.Add (savedBattlestation);
	}
}
