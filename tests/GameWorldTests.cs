/*
 * Tests for the research controller, the capture points and the battlestation, run on scenes built
 * with the Scene helpers and advanced with UnityHost frames. Research tiers are set on the
 * controller's enum fields from plain ints. Each Set method then pushes its tier to the ships
 * listed in the scanner's `playerShipsList`, and the tests read the results back from the ship's
 * components. The capture point test draws its own random numbers from the same seed as the host
 * and predicts each point's type, owner and trap tier roll by roll. The station tests check the
 * debris pickup, turret placement and capture point sorting.
 */
using System.Collections.Generic;
using System.Linq;
using LorraNex;
using UnityEngine;
using Xunit;
using static Scene;
using RC = ResearchController;

// Research, capture points, the battlestation.
public class GameWorldTests
{
	/// <summary>
	/// Adds a scanner that lists the ship and a research controller with fixed improvement factors.
	/// `set` can choose tiers before the controller is built.
	/// </summary>
	static ResearchController Research(GameObject ship, System.Action<RC> set = null)
	{
		// The ship is put in the scanner's `playerShipsList`, and that is the list whose ships the
		// tests see changed.
		Add<GameUnitsScanner>("Scanner", null, s => s.playerShipsList.Add(ship));
		return Add<RC>("Research", null, r =>
		{
			// With these factors and the tier 0 base values of speed 10, shield 50, hull 100 and
			// radius 5, tier 1 gives 10 × 1.1 = 11, 50 × 1.2 = 60, 100 × 1.25 = 125 and 5 + 2 = 7.
			// FusionDrive gives 12 and OptronicScanner gives 9, the tier 2 values.
			r.speedImprovementFactor = 0.1f;
			r.shieldImprovementFactor = 0.2f;
			r.hullImprovementFactor = 0.25f;
			r.visionImprovementFactor = 2;
			set?.Invoke(r);
		});
	}

	[Fact]
	public void ResearchLoadedTiersReachThePlayerShipsAndAreSaved()
	{
		UnityHost.Reset();
		SaveMaster sm = Base(SaveMaster.SaveSlot.None);
		GameObject ship = Ship("Frigate");
		RC rc = Research(ship, r =>
		{
			r.engineMod = RC.EngineMod.FusionDrive;
			r.improvedVision = RC.ImprovedVision.OptronicScanner;
			r.marineTraining = RC.MarineTraining.MarineTactics3;
			r.improvedScrap = RC.ImprovedScrap.RefineryMechanics3;
			r.improvedHangars = RC.ImprovedHangars.BomberAmountPerSquadBonus;
		});
		UnityHost.Frame();
		// The cash bonus is already set after the first frame, before `OnLoadGame` is called. 0.15
		// is the RefineryMechanics3 value.
		Assert.Equal(0.15f, rc.researchCashUpgrdBonus);
		// Applies the loaded tiers to the player's ships: speed, vision, marines and hangars.
		rc.OnLoadGame();
		Revealer rev = ship.GetComponent<Revealer>();
		Hangar h = ship.GetComponentInChildren<Hangar>();
		Assert.Equal(12f, ship.GetComponent<Acceleration>().maxSpeed, 4);
		Assert.Equal((9f, 9f), (rev.radius, rev.setRevealRadius));
		// MarineTactics3 gives 0.3 attack and 0.24 defence, the same as tier 3 in the bonus test
		// below.
		Assert.Equal((0.3f, 0.24f), (rc.marineAttackBonus, rc.marineDefenseBonus));
		// BomberAmountPerSquadBonus builds fighters in 8, two per squad, with room for 6.
		Assert.Equal((8f, 2, 6), (h.oneBuildTime, h.amountPerSquad, h.maxAmountFighters));

		// `InitializeList` runs before the save event is fired, and the event writes the
		// controller into the local player's data.
		sm.InitializeList();
		sm.FireSaveEvent();
		// The saved tiers are enum names stored as text, next to the bonuses and the factors.
		SavedResearchController saved = GameController.instance.localPlayerData.savedResearchController;
		Assert.Equal(("FusionDrive", "OptronicScanner", "MarineTactics3", "RefineryMechanics3", "BomberAmountPerSquadBonus"),
			(saved.engineMod, saved.improvedVision, saved.marineTraining, saved.improvedScrap, saved.improvedHangars));
		Assert.Equal((0.15f, 0.3f, 0.1f), (saved.researchCashUpgrdBonus, saved.marineAttackBonus, saved.speedImprovementFactor));
		Assert.Empty(UnityHost.errors);
	}

	// One tier for engine, shield, hull and vision; 4 is NewUnit.
	[Theory]
	[InlineData(0, 10f, 50f, 100f, 5f, 0f)]
	[InlineData(1, 11f, 60f, 125f, 7f, 7f)]
	[InlineData(4, 13f, 50f, 100f, 5f, 5f)]
	public void ResearchSettersApplyTheirTierFormulas(int tier, float speed, float shield, float hull, float radius, float reveal)
	{
		UnityHost.Reset();
		GameObject ship = Ship("Frigate");
		RC rc = Research(ship);
		UnityHost.Frame();
		// Setting the enum fields changes nothing on the ship by itself. Each Set…AllOwnUnits call
		// below applies one of them.
		rc.engineMod = (RC.EngineMod)tier;
		rc.shieldMod = (RC.ShieldMod)tier;
		rc.hullMod = (RC.HullMod)tier;
		rc.improvedVision = (RC.ImprovedVision)tier;
		// Tier 4 is NewUnit. For speed it acts like tier 3, 10 × (1 + 0.1 × 3) = 13, while shield,
		// hull and radius stay at their base values.
		rc.SetEngineSpeedAllOwnUnits();
		rc.SetShieldSettingsAllOwnUnits();
		rc.SetHullSettingsAllOwnUnits();
		rc.SetVisionSettingsAllOwnUnits();
		ShipUnit u = ship.GetComponentInChildren<ShipUnit>();
		Revealer rev = ship.GetComponent<Revealer>();
		Assert.Equal(speed, ship.GetComponent<Acceleration>().maxSpeed, 4);
		Assert.Equal((shield, shield, hull), (u.maxShieldAmount, ship.GetComponentInChildren<ShieldScript>().maxShieldAmount, u.maxHullAmount));
		// The bar ratios follow the new maximums, for example 1/125 at hull tier 1.
		Assert.Equal(1 / hull, u.hullBarRatio, 6);
		Assert.Equal(1 / shield, u.shieldBarRatio, 6);
		// The reveal radius does not always match the radius: tier 0 leaves it at 0, tier 1 sets
		// 7, and NewUnit sets 5.
		Assert.Equal((radius, reveal), (rev.radius, rev.setRevealRadius));
		Assert.Empty(UnityHost.errors);
	}

	// One tier for scrap, marines and hangars; scrap's 4 is NewUnit. Bonuses start at 0.5.
	[Theory]
	[InlineData(0, 0.5f, 0.5f, 0.5f, 12f, 1)]
	[InlineData(1, 0.05f, 0.10f, 0.08f, 9f, 1)]
	[InlineData(2, 0.10f, 0.20f, 0.16f, 8f, 1)]
	[InlineData(3, 0.15f, 0.30f, 0.24f, 8f, 1)]
	[InlineData(4, 0.5f, 0.40f, 0.32f, 8f, 2)]
	public void CashMarineAndHangarBonusesFollowTheTier(int tier, float cash, float attack, float defense, float buildTime, int perSquad)
	{
		UnityHost.Reset();
		GameObject ship = Ship("Frigate");
		// All three bonuses start at 0.5, so a setter that leaves a bonus alone shows up as 0.5 in
		// the expected values.
		RC rc = Research(ship, r => r.researchCashUpgrdBonus = r.marineAttackBonus = r.marineDefenseBonus = 0.5f);
		UnityHost.Frame();
		rc.improvedScrap = (RC.ImprovedScrap)tier;
		rc.marineTraining = (RC.MarineTraining)tier;
		rc.improvedHangars = (RC.ImprovedHangars)tier;
		// Cash goes up by 0.05 per tier from 1 to 3. Tier 0 and NewUnit leave it at its start
		// value.
		rc.SetCashAndUpgradeBonus();
		rc.SetMarineBonus();
		rc.SetImprovedHangarsMod();
		// Marine attack is 0.1 per tier and defence 0.08 per tier, up to 0.40 and 0.32 at tier 4.
		// Tier 0 leaves both untouched.
		Assert.Equal((cash, attack, defense), (rc.researchCashUpgrdBonus, rc.marineAttackBonus, rc.marineDefenseBonus));
		Hangar h = ship.GetComponentInChildren<Hangar>();
		// Build time is 12 at tier 0, 9 at tier 1 and 8 from tier 2 on. Only tier 4 builds two per
		// squad, with room for 6 fighters. Below that the maximum stays 0.
		Assert.Equal((buildTime, perSquad, perSquad == 2 ? 6 : 0), (h.oneBuildTime, h.amountPerSquad, h.maxAmountFighters));
		Hangar loose = new GameObject().AddComponent<Hangar>();
		loose.originalOneBuildTime = 10;
		rc.SetHangarSettingsForHangar(loose);
		// A hangar outside any ship keeps its 10 at tier 0. At higher tiers it gets the same 9 or
		// 8 as the ship's hangar, which starts at 12, so the tiers set a fixed time rather than
		// scaling the hangar's own time.
		Assert.Equal((tier == 0 ? 10 : buildTime, perSquad), (loose.oneBuildTime, loose.amountPerSquad));
		Assert.Empty(UnityHost.errors);
	}

	// level: -1 no LevelData, 0-1 its difficulty, 3 a tutorial. The guardian trap prefab's own tier is 7.
	[Theory]
	[InlineData(-1)]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(3)]
	public void CapturePointsAwakeRollsTypeOwnerIncomeAndTraps(int level)
	{
		UnityHost.Reset();
		// The host and the local `rng` use the same seed, so the expected values are computed from
		// the same sequence of draws as the points themselves.
		UnityHost.Seed(2);
		Trap(7);
		if (level >= 0)
			Add<LevelData>("LevelData", null, l => { l.mainDifficulty = (LevelData.MainDifficulty)(level % 3); l.gameCategory = (LevelData.GameCategory)(level / 3); });
		// Twelve capture points. `c.capturePoints` gives the order in which the draws are
		// replayed.
		CapturePointsController c = Points(new float[12]);
		// The replay assumes the controller takes its draws from this sequence, point by point, in
		// the same order as the code below.
		var rng = new System.Random(2);
		var seen = new HashSet<string>();
		foreach (GameObject p in c.capturePoints)
		{
			var type = CapturePointScript.CapturePointType.Standard;
			var owner = GameController.Faction.Neutral;
			int tier = -1;
			// In a tutorial each point uses one draw for its type, Standard or Special, and stays
			// neutral without a trap.
			if (level == 3)
				type = (CapturePointScript.CapturePointType)rng.Next(0, 2);
			else
			{
				// Roll 0–9: 8 and 9 give a Special point, and 4 and above give a guardian owner.
				// For example, roll 5 is a guardian Standard point whose trap tier is a second
				// draw, 1 or 2.
				int roll = rng.Next(0, 10);
				type = (CapturePointScript.CapturePointType)(roll / 8);
				if (roll >= 4)
				{
					owner = GameController.Faction.Guardian;
					// A guardian Special point's trap tier comes from the level: 7, the prefab's
					// own tier, without LevelData, 2 on difficulty 0 and 3 on difficulty 1.
					tier = roll >= 8 ? (level < 0 ? 7 : level == 0 ? 2 : 3) : rng.Next(0, 2) + 1;
				}
			}
			seen.Add(type + " " + owner);
			CapturePointScript cp = p.GetComponent<CapturePointScript>();
			Assert.Equal((type, owner), (cp.capturePointType, cp.ownedByFaction));
			// Income depends only on the type: Standard earns 1 cash and 0.1 upgrade per second,
			// Special earns 2 and 0.15.
			Assert.Equal(type == 0 ? (1f, 0.1f) : (2f, 0.15f), (cp.cashPerSecond, cp.upgrPerSecond));
			// A neutral point is white and a guardian point is red.
			Assert.Equal(owner == 0 ? Color.white : Red, cp.assetColor);
			Assert.Equal((Color.white, Green, Red), (cp.neutralColor, cp.playerColor, cp.guardianColor));
			Assert.Equal((3f, 2f, 10f, 6f, 2f), (cp.captureTime, cp.captureRange, cp.nearbyCapturePointVicinityRange, cp.nearbyVicinityRange, cp.scanTime));
			if (tier < 0)
			{
				Assert.Null(cp.guardianTrap);
				continue;
			}
			// Each trap is placed under its point, marked as guarding it, and set to the rolled
			// tier. The point also stores that tier so it can be saved.
			UnitSpawn trap = cp.guardianTrap.GetComponent<UnitSpawn>();
			Assert.Equal((cp.transform, true, tier, tier), (trap.transform.parent, trap.isGuardingCapturePoint, trap.spawnTierLevel, cp.savedGuardianSpawnTierLevel));
		}
		// With this seed, twelve points show three type and owner pairs outside the tutorial and
		// two inside it.
		Assert.Equal(level == 3 ? 2 : 3, seen.Count);
		Assert.Empty(UnityHost.errors);
	}

	[Fact]
	public void ReloadAfterLoadGameRebuildsTrapsAndRecolours()
	{
		UnityHost.Reset();
		// In a tutorial, Awake places no traps, so any trap here comes from the reload.
		Trap();
		Add<LevelData>("LevelData", null, l => l.gameCategory = LevelData.GameCategory.Tutorial);
		// Two points, a and b, which the test then changes to a loaded state.
		CapturePointsController c = Points(0, 0);
		CapturePointScript a = c.capturePoints[0].GetComponent<CapturePointScript>(), b = c.capturePoints[1].GetComponent<CapturePointScript>();
		SpriteRenderer sprite = a.gameObject.AddComponent<SpriteRenderer>();
		SpriteRenderer build = Child("BuildTurret", a.transform).AddComponent<SpriteRenderer>();
		// What a load restores on the points.
		a.ownedByFaction = GameController.Faction.Guardian;
		a.capturePointType = CapturePointScript.CapturePointType.Special;
		a.savedGuardianSpawnTierLevel = 3;
		b.ownedByFaction = GameController.Faction.Player;
		b.capturePointType = CapturePointScript.CapturePointType.Standard;
		c.captureRange = 4;
		// Reloading colours each point, sets its income and range from the controller, and
		// rebuilds a trap only on guardian points.
		c.ReloadSettingsAfterLoadGame();

		// Red reaches the point's colour field, its own SpriteRenderer and its BuildTurret child.
		// 2 is the Special income.
		Assert.Equal((Red, Red, Red, 2f), (a.assetColor, sprite.color, build.color, a.cashPerSecond));
		UnitSpawn trap = a.guardianTrap.GetComponent<UnitSpawn>();
		// The rebuilt trap uses the saved tier, 3, not a tier from the level.
		Assert.Equal((a.transform, true, 3), (trap.transform.parent, trap.isGuardingCapturePoint, trap.spawnTierLevel));
		// The player's point turns green, earns the Standard 1 and takes the controller's capture
		// range of 4.
		Assert.Equal((Green, 1f, 4f), (b.assetColor, b.cashPerSecond, b.captureRange));
		Assert.Null(b.guardianTrap);
		Assert.Empty(UnityHost.errors);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void DebrisEnteringTheStationIsPickedUp(bool levelData)
	{
		UnityHost.Reset();
		Add<GameController>("GameController");
		if (levelData) Add<LevelData>("LevelData");
		// `Station` builds the battlestation with a range of 10 and its capture points. The half
		// second of frames below lets it start before any debris arrives.
		BattlestationController st = Station(10, 3);
		UnityHost.Run(0.5f);
		GameObject[] pieces = { new GameObject("Debris") { tag = "Debris" }, new GameObject("Rock") };
		foreach (GameObject piece in pieces)
		{
			ResourceScript r = piece.AddComponent<ResourceScript>();
			r.cashValue = 40;
			r.upgradeValue = 3;
			// The trigger is called by hand for each piece. Both pieces carry 40 cash and 3
			// upgrade points.
			st.OnTriggerEnter2D(piece.AddComponent<Collider2D>());
		}
		UnityHost.Frame();
		PlayerStatistics p = GameController.instance.localPlayerData;
		// Only the piece tagged Debris is collected, so the totals are 40 and 3, not 80 and 6.
		Assert.Equal((40, 3), (p.currentCash, p.currentUpgradePoints));
		if (levelData) Assert.Equal(40, LevelData.instance.scrapCollected);
		// Unity's `==` reports a destroyed object as null, so the collected debris is gone while
		// the untagged rock remains. Without LevelData the pickup still runs with no errors.
		Assert.True(pieces[0] == null);
		Assert.False(pieces[1] == null);
		Assert.Empty(UnityHost.errors);
	}

	// kind: 0 a turret, 1 a hangar, 2 a repair weapon; the prefab is turned by 10 degrees.
	[Theory]
	[InlineData("Hangar1", 1, 190f)]
	[InlineData("TurretSlot1", 0, 235f)]
	[InlineData("TurretSlot4", 2, 145f)]
	public void PlaceTurretParentsTheItemToTheSlotForThePlayer(string slot, int kind, float z)
	{
		UnityHost.Reset();
		Add<GameController>("GameController");
		Add<UIVisibilityManager>("UI");
		Add<FocusController>("Focus");
		Add<GlobalTurretUpgrades>("Upgrades", null, g =>
		{
			// Each tuple is faction, turret kind and level. The test expects 3 for a turret and 2
			// for a hangar, not the 9 listed under the other faction. The repair weapon stays at 0
			// even though an entry lists 5 for it.
			foreach (var (f, t, lvl) in new[] { (1, 0, 3), (1, 1, 2), (1, 2, 5), (2, 0, 9) })
				g.globalSettingsList.Add(new GlobalTurretUpgrades.GlobalTurretSetting { faction = (GameController.Faction)f, turretEnumName = (UpgradableItem.TurretEnumName)t, upgradeLevel = lvl });
		});
		BattlestationController st = Station(10, 3);
		// With no rotation the station keeps the slot angles fixed during the frame.
		st.rotationSpeed = 0;
		UnityHost.Frame();
		var prefab = new GameObject("Item");
		UnityHost.Prefab(null, prefab);
		// Each expected angle is the slot's facing plus this 10, for example 180 + 10 = 190 for
		// Hangar1.
		prefab.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 10));
		prefab.AddComponent<UpgradableItem>().turretEnumName = (UpgradableItem.TurretEnumName)kind;
		if (kind == 1) { prefab.AddComponent<Hangar>(); prefab.AddComponent<playerHangar>(); }
		else prefab.AddComponent<Turret>();

		Transform s = st.transform.Find(slot);
		// The slot is moved off the station's origin, so the position check shows the item is put
		// at the slot and not at the station's origin.
		s.localPosition = new Vector3(1, 0, 0);
		// The placed item becomes the slot's only child, is marked as built by the player, and
		// takes its upgrade level from the global list.
		st.placeTurret(s, prefab);
		GameObject placed = Assert.Single(s.Cast<Transform>()).gameObject;
		Assert.Equal(s.position, placed.transform.position);
		Assert.Equal(z, placed.transform.eulerAngles.z, 3);
		var owner = kind == 1 ? (placed.GetComponent<Hangar>().faction, placed.GetComponent<Hangar>().isBuiltByPlayer) : (placed.GetComponent<Turret>().faction, placed.GetComponent<Turret>().isBuiltByPlayer);
		Assert.Equal((GameController.Faction.Player, true), owner);
		Assert.Equal(kind == 0 ? 3 : kind == 1 ? 2 : 0, placed.GetComponent<UpgradableItem>().upgradeLevel);
		// Only a hangar is added to the focus controller's hangar list.
		Assert.Equal(kind == 1, FocusController.instance.focusHangarsList.Contains(placed));
		Assert.Empty(UnityHost.errors);
	}

	// Points at x 8, 2, -4 and an inactive one at 3; too short a range falls back to the nearest.
	[Theory]
	[InlineData(5f, "Point1 Point2")]
	[InlineData(1f, "Point1")]
	public void StationSortsCapturePointsAndFindsCloseSectors(float range, string close)
	{
		UnityHost.Reset();
		Add<GameController>("GameController");
		BattlestationController st = Station(range, 8, 2, -4, 3);
		// The point at x 3 is inactive and is left out of both lists.
		CapturePointsController.instance.capturePoints[3].SetActive(false);
		UnityHost.Frame();
		// Active points are sorted by their distance from the station: 2, then 4 for the point at
		// −4, then 8.
		Assert.Equal("Point1 Point2 Point0", string.Join(" ", st.capturePointsSorted.Select(p => p.name)));
		// With range 5, the points at distance 2 and 4 are close. With range 1 none is, and the
		// nearest one, at 2, is used instead.
		Assert.Equal(close, string.Join(" ", st.closeProximitySectors.Select(p => p.name)));
		Assert.Empty(UnityHost.errors);
	}
}
