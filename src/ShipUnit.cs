using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A ship's hull, shield, marines and fittings. Sits on the ship's "ShipSprite" child; the
/// parent is the ship itself.
/// </summary>
public class ShipUnit : MonoBehaviour {
	public GameController.Faction faction;
	public float hullAmount;
	public float shieldAmount;
	public float maxHullAmount;
	public float maxShieldAmount;
	public float maxHullAmountOriginal;
	public float maxShieldAmountOriginal;
	public Slider hullBar;
	public Slider shieldBar;
	public float hullBarRatio;
	public float shieldBarRatio;
	public int amountMarines;
	public Slider marinesBar;
	public bool doLaunchAnimation;
	public float launchAnimationTime = 0.5f;
	public Transform hangar1;
	public Transform hangar2;
	public Transform hangar3;
	public Transform hangar4;
	public Transform turretSlot1;
	public Transform turretSlot2;
	public Transform turretSlot3;
	public Transform turretSlot4;
	public List<Transform> hangarSlots = new List<Transform>();

	private Vector3 launchedScale;
	private float launchTimer;

	public virtual void Awake() {
		if (hangarSlots.Count == 0) {
			foreach (Transform hangar in new Transform[] { hangar1, hangar2, hangar3, hangar4 }) {
				if (hangar != null) {
					hangarSlots.Add(hangar);
				}
			}
		}
		launchedScale = transform.localScale;
	}

	public virtual void Start() {
		SaveMaster.SaveEvent += SaveFunction;
		SetUpHealthBars();
		UpdateMarinesBar();
	}

	void Update() {
		// The launch grows the ship from nothing to its full size over launchAnimationTime.
		if (doLaunchAnimation) {
			launchTimer += Time.deltaTime;
			float grown = Math.Min(launchTimer / launchAnimationTime, 1f);
			transform.localScale = launchedScale * grown;
			if (grown >= 1f) {
				doLaunchAnimation = false;
				launchTimer = 0;
			}
		}
	}

	public virtual void OnTriggerEnter2D(Collider2D other) {
		// A plain ship takes nothing from what it touches; subclasses add their pickups.
	}

	void OnDestroy() {
		SaveMaster.SaveEvent -= SaveFunction;
	}

	public virtual void SaveFunction(object sender, EventArgs args) {
		SavedObject savedObject = new SavedObject();
		SetShipObjectSaveValues(savedObject);
		SaveMaster.instance.GetListForScene().savedObjects.Add(savedObject);
	}

	public void SetShipObjectSaveValues(SavedObject savedObject) {
		Transform ship = transform.parent;
		savedObject.objectType = SavedObject.ObjectType.Ship;
		savedObject.faction = faction.ToString();
		savedObject.tag = ship.tag;
		savedObject.objectName = ship.name;
		savedObject.positionX = ship.position.x;
		savedObject.positionY = ship.position.y;
		savedObject.positionZ = ship.position.z;
		savedObject.rotationZ = ship.eulerAngles.z;
		savedObject.hullAmount = hullAmount;
		savedObject.shieldAmount = shieldAmount;
		savedObject.maxHullAmount = maxHullAmount;
		savedObject.maxShieldAmount = maxShieldAmount;
		savedObject.maxHullAmountOriginal = maxHullAmountOriginal;
		savedObject.maxShieldAmountOriginal = maxShieldAmountOriginal;
		savedObject.originalValuesSet = true;
		savedObject.amountMarines = amountMarines;
	}

	/// <summary>
	/// Bars run from 0 to 1, so each ratio turns an amount into its share of the current maximum.
	/// </summary>
	public void SetUpHealthBars() {
		hullBarRatio = 1 / maxHullAmount;
		shieldBarRatio = 1 / maxShieldAmount;
		if (hullBar != null) {
			hullBar.value = hullAmount * hullBarRatio;
		}
		if (shieldBar != null) {
			shieldBar.value = shieldAmount * shieldBarRatio;
		}
	}

	public void UpdateMarinesBar() {
		if (marinesBar != null) {
			marinesBar.value = amountMarines;
		}
	}

	public void DelayedHullDamage(float damage, float time) {
		StartCoroutine(HullDamageOverTime(damage, time));
	}

	/// <summary>
	/// Applies damage in 20 equal ticks spread over time seconds.
	/// </summary>
	IEnumerator HullDamageOverTime(float damage, float time) {
		for (int i = 0; i < 20; i++) {
			hullAmount -= damage / 20;
			SetUpHealthBars();
			if (hullAmount <= 0) {
				ExplodeShip();
				yield break;
			}
			yield return new WaitForSeconds(time / 20);
		}
	}

	public void ExplodeShip() {
		Destroy(transform.parent.gameObject);
	}
}
