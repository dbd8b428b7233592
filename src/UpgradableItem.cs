/*
 * Data-only component: one of three item kinds, plus its upgrade level.
 */
using UnityEngine;

public class UpgradableItem : MonoBehaviour {
	public enum TurretEnumName { LaserTurret, Hangar, RepairWeapon }
	public TurretEnumName turretEnumName;
	public int upgradeLevel;
}
