// The start. Unity is the host that runs these scripts; this program plays the host's part and no more:
// it builds in code what a battle scene would hold, with the project's own components, advances frames,
// does what a button or the physics engine would, and prints what happened.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using LanriTo;

static class Program
{
	/// <summary>
	/// Any first argument other than "online", or no argument at all, runs Battle; arguments after
	/// the first are not read.
	/// </summary>
	static void Main(string[] args)
	{
		if (args.Length > 0 && args[0] == "online") Online();
		else Battle();
	}

	// A scene object: its inspector values are set before Awake, as a scene file would.
	static T Add<T>(string name, Transform parent = null, Action<T> inspector = null) where T : Component, new()
	{
		var go = new GameObject(name);
		// Components added to an inactive object hold off Awake, so the inspector callback sets
		// fields before Awake reads them.
		go.SetActive(false);
		if (parent != null) go.transform.SetParent(parent);
		T c = go.AddComponent<T>();
		inspector?.Invoke(c);
		// Activation runs Awake before Add returns; Start waits for the next frame.
		go.SetActive(true);
		return c;
	}

	static GameObject Child(string name, Transform parent)
	{
		// Unlike Add, the child is created active; a component added to it still waits for Awake
		// while its parent is inactive.
		var go = new GameObject(name);
		go.transform.SetParent(parent);
		return go;
	}

	// A jump hole: the BlackHole (with its overlay), StormCloud and Lightning sprites JumpInScript drives.
	static void JumpHoleParts(Transform hole)
	{
		Child("BlackHole", hole).AddComponent<SpriteRenderer>();
		// Overlay is found by name under BlackHole, so BlackHole must be created first.
		Child("Overlay", hole.Find("BlackHole")).AddComponent<SpriteRenderer>();
		Child("StormCloud", hole).AddComponent<SpriteRenderer>();
		Child("Lightning", hole).AddComponent<SpriteRenderer>();
	}

	static GameObject Ship(string name, Vector3 at)
	{
		var ship = new GameObject(name);
		// The ship stays inactive while its parts are assembled, as in Add, so ShipUnit and
		// ShieldScript wake only after their values are set.
		ship.SetActive(false);
		ship.transform.position = at;
		Acceleration engine = ship.AddComponent<Acceleration>();
		// Both speeds are 2, so research bonuses start from an unmodified base.
		engine.maxSpeed = engine.originalMaxSpeed = 2f;
		ship.AddComponent<LorraNex.Revealer>().radius = 5f;
		GameObject sprite = Child("ShipSprite", ship.transform);
		// ShipUnit goes on the child because its save code reads the name, tag and position from
		// transform.parent, which is the ship root.
		ShipUnit unit = sprite.AddComponent<ShipUnit>();
		unit.faction = GameController.Faction.Player;
		// SetUpHealthBars divides 1 by each maximum, so none may be zero; with 100 the hull ratio
		// is 0.01.
		unit.hullAmount = unit.maxHullAmount = unit.maxHullAmountOriginal = 100f;
		unit.shieldAmount = unit.maxShieldAmount = unit.maxShieldAmountOriginal = 50f;
		unit.amountMarines = 12;
		sprite.AddComponent<Collider2D>();
		ShieldScript shield = Child("Shield", sprite.transform).AddComponent<ShieldScript>();
		shield.shieldAmount = shield.maxShieldAmount = 50f;
		// Activation runs Awake on the children: with all four hangar fields null, ShipUnit
		// collects no hangar slots and records the current scale as its full launched size.
		ship.SetActive(true);
		return ship;
	}

	static void Battle()
	{
		UnityHost.Seed(7);
		UnityHost.sceneIndex = 2;
		Console.WriteLine("data path: " + UnityHost.dataPath);

		// The two prefabs Resources.Load asks for: blank placeholders, no art.
		var trap = new GameObject("GuardianTrap");
		UnityHost.Prefab("RandomEvents/GuardianTrap", trap);
		trap.AddComponent<UnitSpawn>();
		var hole = new GameObject("JumpInHoleHuman");
		UnityHost.Prefab("JumpHoles/JumpInHoleHuman", hole);
		JumpHoleParts(hole.transform);
		hole.AddComponent<JumpInScript>().secondsToClosing = 2f;

		// GameController, LevelData, EnemyWaveAIController, AIController and FocusController set
		// their static instance in Awake, so each is reachable through it as soon as its Add
		// returns.
		Add<GameController>("GameController");
		// Slot1 matches the Saves/slot1 folder listed after the last save.
		SaveMaster saveMaster = Add<SaveMaster>("SaveMaster", null, s => s.saveSlot = SaveMaster.SaveSlot.Slot1);
		// LevelData.CreateLevelDataSettings stores Hard by name, and the last print reads it back
		// through GetDifficultyFromSavedLevelData.
		Add<LevelData>("LevelData", null, l => l.mainDifficulty = LevelData.MainDifficulty.Hard);
		Add<EnemyWaveAIController>("EnemyWaveAIController");
		Add<AIController>("AIController", null, a => a.closeProximityRange = 8f);
		Add<UIVisibilityManager>("UIVisibilityManager");
		Add<FocusController>("FocusController");
		Add<GlobalTurretUpgrades>("GlobalTurretUpgrades");
		Add<Camera>("Main Camera").tag = "MainCamera";

		BackgroundController background = Add<BackgroundController>("Background", null, b =>
		{
			// The background camera is made by a nested Add, so it is already awake when the
			// background controller wakes.
			b.bgCamera = Add<Camera>("BackgroundCamera");
			b.schillaeBG = new GameObject("SchillaeBG");
			b.trolgarBG = new GameObject("TrolgarBG");
			b.celestialBG = new GameObject("CelestialBG");
			b.unknownBG = new GameObject("UnknownBG");
			// The first combination leaves bgSecondaryGraphic at the enum's default value; the
			// second sets all four fields.
			b.backgroundCombinations.Add(new BackgroundCombinationItem { bgCameraColor = new Color(0, 0, 0.2f), unitTintColor = new Color(0.8f, 0.9f, 1f), bgMainGraphic = BackgroundController.BGGraphic.TrolgarBG });
			b.backgroundCombinations.Add(new BackgroundCombinationItem { bgCameraColor = new Color(0.2f, 0, 0), unitTintColor = new Color(1f, 0.8f, 0.8f), bgMainGraphic = BackgroundController.BGGraphic.SchillaeBG, bgSecondaryGraphic = BackgroundController.BGGraphic.UnknownBG });
		});
		// No frame has run yet, so this shows the index and colours as the controller left them on
		// waking.
		Console.WriteLine($"background {background.currentBGIndex}: camera {background.bgCamera.backgroundColor}, unit tint {background.unitTintColor}");

		CapturePointsController points = Add<CapturePointsController>("CapturePoints", null, c =>
		{
			c.neutralColor = Color.white;
			c.guardianColor = new Color(1, 0, 0);
			// The points are children made before the controller wakes, at x = 4i − 6, which gives
			// −6, −2, 2 and 6, all at y = 5.
			for (int i = 0; i < 4; i++)
				Child("CapturePoint" + i, c.transform).AddComponent<CapturePointScript>().transform.position = new Vector3(4 * i - 6, 5, 0);
		});
		// capturePoints is read as the controller filled it; a trap tier is printed only for
		// points whose guardianTrap is set.
		foreach (GameObject p in points.capturePoints)
		{
			CapturePointScript cp = p.GetComponent<CapturePointScript>();
			Console.WriteLine($"{p.name}: {cp.capturePointType}, owner {cp.ownedByFaction}, {cp.cashPerSecond}/s" + (cp.guardianTrap != null ? $", guardian trap tier {cp.savedGuardianSpawnTierLevel}" : ""));
		}

		GameObject player = Ship("PlayerShip", new Vector3(3, 0, 0));
		Add<GameUnitsScanner>("GameUnitsScanner").playerShipsList.Add(player);

		// The station root is a plain active object, and its children get their components before
		// the controller's object is added under it.
		var station = new GameObject("Battlestation");
		Child("StationDamaged", station.transform).AddComponent<SpriteRenderer>();
		Child("StationDamaged2", station.transform).AddComponent<SpriteRenderer>();
		Child("BuildTurret", station.transform).AddComponent<BuildTurretScript>();
		// Named ShipSprite like a ship's child, with Hangar1 under it, so the station mirrors the
		// ship layout.
		BattlestationController battlestation = Add<BattlestationController>("ShipSprite", station.transform, b =>
		{
			b.gameObject.AddComponent<SpriteRenderer>();
			b.hullAmount = b.maxHullAmount = 500f;
			b.shieldAmount = b.maxShieldAmount = 300f;
			b.hangar1 = Child("Hangar1", b.transform).transform;
		});

		ResearchController research = Add<ResearchController>("ResearchController", null, r =>
		{
			r.speedImprovementFactor = 0.1f;
			r.shieldImprovementFactor = 0.2f;
			r.hullImprovementFactor = 0.25f;
			r.visionImprovementFactor = 2;
		});
		AlliedUnitSpawn allies = Add<AlliedUnitSpawn>("AlliedUnitSpawn", null, a =>
		{
			// Ship builds an active AlliedFrigate in the scene, which then serves as the prefab;
			// its copies are found later by the name AlliedFrigate(Clone), the suffix Unity gives
			// instantiated objects.
			a.playerUnitPrefab = Ship("AlliedFrigate", Vector3.zero);
			UnityHost.Prefab(null, a.playerUnitPrefab);
			a.spawnPosition = new Vector3(-4, -4, 0);
		});

		// Three seconds of frames let Start and the first updates run before the station's
		// rotation and nearby sectors are read.
		UnityHost.Run(3f);
		Console.WriteLine($"after 3 s: station rotated to {battlestation.transform.eulerAngles.z:F1} degrees, nearest sectors {string.Join(", ", battlestation.closeProximitySectors.Select(s => s.name))}");

		var debris = new GameObject("Debris") { tag = "Debris" };
		ResourceScript value = debris.AddComponent<ResourceScript>();
		value.cashValue = 40;
		value.upgradeValue = 3;
		battlestation.OnTriggerEnter2D(debris.AddComponent<Collider2D>());
		// Unity destroys objects at the end of a frame, so one frame runs before debris == null
		// can turn true; that test uses Unity's overloaded equality.
		UnityHost.Frame();
		PlayerStatistics stats = GameController.instance.localPlayerData;
		Console.WriteLine($"debris picked up: cash {stats.currentCash}, upgrade points {stats.currentUpgradePoints}, scrap {LevelData.instance.scrapCollected}, debris gone: {debris == null}");

		research.engineMod = ResearchController.EngineMod.FusionDrive;
		research.SetEngineSpeedAllOwnUnits();
		research.hullMod = ResearchController.HullMod.Neutronium;
		research.SetHullSettingsAllOwnUnits();
		research.improvedScrap = ResearchController.ImprovedScrap.RefineryMechanics2;
		research.SetCashAndUpgradeBonus();
		// Max hull lives on ShipUnit in the ShipSprite child, while max speed is on the root's
		// Acceleration.
		ShipUnit playerUnit = player.transform.Find("ShipSprite").GetComponent<ShipUnit>();
		Console.WriteLine($"research: engine {research.engineMod} -> max speed {player.GetComponent<Acceleration>().maxSpeed:F2}, hull {research.hullMod} -> max hull {playerUnit.maxHullAmount}, cash bonus {research.researchCashUpgrdBonus}");

		allies.spawnAnPlayerUnit = true;
		UnityHost.Run(2.2f);
		GameObject ally = GameObject.Find("AlliedFrigate(Clone)");
		ShipUnit allyUnit = ally.GetComponentInChildren<ShipUnit>();
		// ShipUnit.Update grows the scale linearly over 0.5 s, so a launch 0.2 s under way shows
		// scale 0.40.
		Console.WriteLine($"allied unit jumped in at {ally.transform.position}, launching: {allyUnit.doLaunchAnimation} (scale {allyUnit.transform.localScale.x:F2}), jump hole open: {allies.playerSpawnJumpHole != null}");
		// Growth is capped at 1, so after 1.5 s more any launch has finished: the scale equals the
		// size recorded in Awake and doLaunchAnimation is false.
		UnityHost.Run(1.5f);
		Console.WriteLine($"allied unit launched: scale {allyUnit.transform.localScale.x:F2}, jump hole closed: {allies.playerSpawnJumpHole == null} (spawn 1 {EnemyWaveAIController.instance.spawn1JumpHoleState})");

		AsteroidField asteroids = Add<AsteroidField>("AsteroidField", null, a =>
		{
			a.overlay = Child("Overlay", a.transform);
			Child("Dust", a.overlay.transform).AddComponent<SpriteRenderer>();
			a.asteroidsParent = Child("Asteroids", a.transform);
			a.maxAlphaOnSprites = 0.6f;
			a.eventTime = 6f;
			a.gameObject.AddComponent<RandomEvent>().randomEventSpecified = RandomEvents.RandomEventSpecified.AsteroidField;
		});
		BlackHoleScript blackHole = Add<BlackHoleScript>("BlackHole", null, b =>
		{
			JumpHoleParts(b.transform);
			// At (1, 0, 0) the black hole is 2 units from the player ship placed at (3, 0, 0),
			// within its effectRadius of 4 if the ship has not moved.
			b.transform.position = new Vector3(1, 0, 0);
			b.effectRadius = 4f;
			b.secondsToClosing = 8f;
			b.additionalPullStart = 2f;
			b.pullForce = 0.5f;
			b.hullDamage = 10f;
			b.shieldDamage = 5f;
			b.gameObject.AddComponent<RandomEvent>().randomEventSpecified = RandomEvents.RandomEventSpecified.BlackHole;
		});
		UnityHost.Run(1f);
		Console.WriteLine($"asteroid field fading in: alpha {asteroids.spriteRendererList[0].color.a:F2}; black hole holds {blackHole.unitsWithinAOE.Count} ship(s)");
		saveMaster.SaveInSectorPlay();
		Console.WriteLine($"saved mid-event: {saveMaster.GetListForScene().savedEnvironmentalEvents.Count} environmental events");
		// With the earlier 1 s this makes 10 s since both events were added, more than the 8 s
		// secondsToClosing and the 6 s eventTime.
		UnityHost.Run(9f);
		Console.WriteLine($"black hole over: player ship at {player.transform.position}, hull {playerUnit.hullAmount:F0}, shield {player.transform.Find("ShipSprite/Shield").GetComponent<ShieldScript>().shieldAmount:F0}; asteroid field gone: {asteroids == null}");

		saveMaster.SaveInSectorPlay();
		foreach (string file in Directory.GetFiles(Path.Combine(UnityHost.dataPath, "Saves", "slot1")))
			Console.WriteLine($"saved {Path.GetFileName(file)} ({new FileInfo(file).Length} bytes)");
		saveMaster.LoadData();
		saveMaster.LoadMapData();
		SavedObjectList loaded = saveMaster.GetListForScene();
		Console.WriteLine($"loaded slot 1: cash {GameController.instance.localPlayerData.currentCash}, {loaded.savedObjects.Count} ships, station hull {loaded.savedBattlestation[0].currentHull}, engine research {GameController.instance.localPlayerData.savedResearchController.engineMod}, background {loaded.savedBackgroundController.currentBGIndex}, difficulty {saveMaster.GetDifficultyFromSavedLevelData(1)}");
		Console.WriteLine($"errors: {UnityHost.errors.Count}");
	}

	static void Online()
	{
		// Debug mode points AppNewsService and Bugmetrics at localhost:8888 instead of the public
		// backend.
		Backend.debug = true;
		var desktop = new GameObject("Desktop");
		// Both objects stay inactive until nick is set, so their Awake sees it.
		desktop.SetActive(false);
		desktop.AddComponent<test>().nick = "desktop";
		var android = new GameObject("Android");
		android.SetActive(false);
		android.AddComponent<test>().nick = "android";
		desktop.SetActive(true);
		android.SetActive(true);
		new GameObject("News").AddComponent<testAppNews>();
		GameObject bugs = new GameObject("Bugs");
		bugs.AddComponent<testBugmetrics>();
		// Frames at about real speed, since the backend answers in real time.
		var end = DateTime.UtcNow.AddSeconds(20);
		// The loop stops after 20 s of wall time or once six log lines mention latency, whichever
		// comes first.
		while (DateTime.UtcNow < end && UnityHost.log.Count(l => l.Contains("latency")) < 6)
		{
			UnityHost.Frame(0.02f);
			System.Threading.Thread.Sleep(20);
		}
		// Bugmetrics destroys itself once its post is done, failed or not, so a null lookup means
		// the report finished; the lookup is also null if no Bugmetrics was ever added.
		Console.WriteLine("bug report sent: " + (bugs.GetComponent<Bugmetrics>() == null));
		Application.Quit();
		Console.WriteLine($"errors: {UnityHost.errors.Count}");
	}
}
