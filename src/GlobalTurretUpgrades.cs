using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The upgrade level each faction holds for each turret type; newly placed items take it on.
/// </summary>
public class GlobalTurretUpgrades : MonoBehaviour {
	public static GlobalTurretUpgrades instance;

	[System.Serializable]
	public class GlobalTurretSetting {
		public GameController.Faction faction;
		public UpgradableItem.TurretEnumName turretEnumName;
		public int upgradeLevel;
	}
	public List<GlobalTurretSetting> globalSettingsList = new List<GlobalTurretSetting>();

	void Awake() {
		instance = this;
	}

	public void LoadGlobalSettingsFromList(UpgradableItem item, GameController.Faction faction) {
		foreach (GlobalTurretSetting setting in globalSettingsList) {
			if (setting.faction == faction && setting.turretEnumName == item.turretEnumName) {
				item.upgradeLevel = setting.upgradeLevel;
			}
		}
	}
}
