/*
 * Builds save-game scenes in code and checks that SaveMaster writes them under UnityHost.dataPath
 * and reads them back. The Scene helpers put together the objects the saving scripts work on
 * (controllers, a ship with hangars and a turret, capture points, a battlestation), and the event
 * tests share them through using static. The tests save a sector and reload it with a new
 * SaveMaster, check the folder each slot uses, round-trip options and game stats, and pack the
 * Saves folder into one archive and back. Each test starts from UnityHost.Reset, so it sees an
 * empty data folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using LorraNex;
using UnityEngine;
using Xunit;
using static Scene;

// The host's part: what a scene holds, built in code; inspector values are set before Awake.
static class Scene
{
	public static readonly Color Red = new Color(1, 0, 0), Green = new Color(0, 1, 0);

	/// <summary>
	/// The object stays inactive through parenting, AddComponent and set, and is activated only
	/// after all three.
	/// </summary>
	public static T Add<T>(string name, Transform parent = null, Action<T> set = null) where T : Component, new()
	{
		var go = new GameObject(name);
		go.SetActive(false);
		go.transform.SetParent(parent);
		T c = go.AddComponent<T>();
		set?.Invoke(c);
		go.SetActive(true);
		return c;
	}

	/// <summary>
	/// Only names and parents the object, which keeps its own active flag; a null parent leaves it
	/// at the root.
	/// </summary>
	public static GameObject Child(string name, Transform parent)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent);
		return go;
	}

	public static T Add<T>(GameObject parent, string name) where T : Component, new() => Child(name, parent.transform).AddComponent<T>();
	public static Vector3 V(float x, float y, float z = 0) => new Vector3(x, y, z);
	public static Color C(float r, float g, float b) => new Color(r, g, b);

	/// <summary>
	/// Adds the three singletons a save needs; difficulty defaults to the enum value 0.
	/// </summary>
	public static SaveMaster Base(SaveMaster.SaveSlot slot, LevelData.MainDifficulty difficulty = 0)
	{
		Add<GameController>("GameController");
		Add<LevelData>("LevelData", null, l => l.mainDifficulty = difficulty);
		return Add<SaveMaster>("SaveMaster", null, s => s.saveSlot = slot);
	}

	/// <summary>
	/// Registers the guardian trap prefab under RandomEvents/GuardianTrap, with its UnitSpawn tier.
	/// </summary>
	public static void Trap(int tier = 0)
	{
		var trap = new GameObject("GuardianTrap");
		UnityHost.Prefab("RandomEvents/GuardianTrap", trap);
		trap.AddComponent<UnitSpawn>().spawnTierLevel = tier;
	}

	// A player ship: engine and revealer on the root; ShipSprite with ShipUnit, its Shield and hangar slots
	// (one holding a hangar, one empty, one holding a turret).
	public static GameObject Ship(string name, bool active = true)
	{
		// Built inactive so every part is in place before anything wakes; active = false keeps it
		// asleep, as with the queued ship in the save test.
		var ship = new GameObject(name);
		ship.SetActive(false);
		Acceleration e = ship.AddComponent<Acceleration>();
		e.maxSpeed = e.originalMaxSpeed = 10;
		ship.AddComponent<Revealer>().radius = 5;
		GameObject sprite = Child("ShipSprite", ship.transform);
		ShipUnit u = sprite.AddComponent<ShipUnit>();
		u.faction = GameController.Faction.Player;
		u.hullAmount = u.maxHullAmount = u.maxHullAmountOriginal = 100;
		u.shieldAmount = u.maxShieldAmount = u.maxShieldAmountOriginal = 50;
		ShieldScript s = Child("Shield", sprite.transform).AddComponent<ShieldScript>();
		s.shieldAmount = s.maxShieldAmount = 50;
		// The hangar's current build time of 12 differs from its original of 10, so the two can be
		// told apart.
		u.hangar1 = Child("Hangar1", sprite.transform).transform;
		Hangar h = Child("Hangar", u.hangar1).AddComponent<Hangar>();
		h.originalOneBuildTime = 10;
		h.oneBuildTime = 12;
		h.amountSquads = 3;
		u.hangar2 = Child("Hangar2", sprite.transform).transform;
		u.hangar3 = Child("Hangar3", sprite.transform).transform;
		Child("Gun", u.hangar3).AddComponent<Turret>();
		ship.SetActive(active);
		return ship;
	}

	/// <summary>
	/// One capture point per x, at (x, 0) under the controller, with a 3 s capture time and white,
	/// green and red for neutral, player and guardian.
	/// </summary>
	public static CapturePointsController Points(params float[] x) => Add<CapturePointsController>("CapturePoints", null, c =>
	{
		c.neutralColor = Color.white;
		c.playerColor = Green;
		c.guardianColor = Red;
		c.captureTime = 3;
		for (int i = 0; i < x.Length; i++)
			Child("Point" + i, c.transform).AddComponent<CapturePointScript>().transform.position = new Vector3(x[i], 0, 0);
	});

	// The battlestation with its parts, capture points at x and the AI's close range.
	public static BattlestationController Station(float range, params float[] x)
	{
		Trap();
		Add<AIController>("AIController", null, a => a.closeProximityRange = range);
		Points(x);
		var root = new GameObject("Battlestation");
		foreach (string part in new[] { "StationDamaged", "StationDamaged2" })
			Child(part, root.transform).AddComponent<SpriteRenderer>();
		Child("BuildTurret", root.transform).AddComponent<BuildTurretScript>();
		return Add<BattlestationController>("ShipSprite", root.transform, b =>
		{
			b.gameObject.AddComponent<SpriteRenderer>();
			// The save test reads hull 500 and shield 300 back from the saved battlestation.
			b.hullAmount = b.maxHullAmount = 500;
			b.shieldAmount = 300;
			b.hangar1 = Child("Hangar1", b.transform).transform;
			b.turretSlot1 = Child("TurretSlot1", b.transform).transform;
			b.turretSlot4 = Child("TurretSlot4", b.transform).transform;
		});
	}

	/// <summary>
	/// Every file below dir as a relative path in ordinal order, so the expected arrays compare
	/// regardless of culture and of the order the file system lists them.
	/// </summary>
	public static string[] Files(string dir) => Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
		.Select(f => Path.GetRelativePath(dir, f)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
}

// Saving and loading a slot, options and stats, packing the saves folder.
public class GameSaveTests
{
	/// <summary>
	/// The Saves folder inside the current data folder; Reset gives each test a fresh data folder.
	/// </summary>
	static string Saves => Path.Combine(UnityHost.dataPath, "Saves");

	[Fact]
	public void SaveInSectorPlayKeepsEverySubscriberAndANewSaveMasterLoadsIt()
	{
		UnityHost.Reset();
		// The saved list must record scene index 3 as its sceneID.
		UnityHost.sceneIndex = 3;
		SaveMaster sm = Base(SaveMaster.SaveSlot.Slot1, LevelData.MainDifficulty.Legend);
		GameObject ship = Ship("Frigate");
		ship.transform.position = new Vector3(2, 3, 0);
		// Close range 10 and one capture point at x = 4.
		BattlestationController st = Station(10, 4);
		// Queued is built inactive and sits only in the build turret's queue, and it must come
		// back as that queue's single saved object.
		st.buildTurretScript.unitsToBuildList.Add(Ship("Queued", false));
		st.buildTurretScript.timesSwitched = 2;
		Add<ResearchController>("Research", null, r => r.engineMod = ResearchController.EngineMod.FusionDrive);
		Add<Camera>("Main Camera").tag = "MainCamera";
		BackgroundController bg = Add<BackgroundController>("Background", null, b =>
		{
			b.bgCamera = Add<Camera>("BgCamera");
			b.schillaeBG = new GameObject(); b.trolgarBG = new GameObject(); b.celestialBG = new GameObject(); b.unknownBG = new GameObject();
			b.backgroundCombinations.Add(new BackgroundCombinationItem());
		});
		Add<AsteroidField>("Asteroids", null, a =>
		{
			a.overlay = Child("Overlay", a.transform);
			a.asteroidsParent = Child("Rocks", a.transform);
			a.eventTime = 30;
			a.gameObject.AddComponent<RandomEvent>().randomEventSpecified = RandomEvents.RandomEventSpecified.AsteroidField;
		});
		Add<BlackHoleScript>("BlackHole", null, b =>
		{
			foreach (string part in new[] { "BlackHole", "StormCloud", "Lightning" })
				Child(part, b.transform).AddComponent<SpriteRenderer>();
			Child("Overlay", b.transform.Find("BlackHole")).AddComponent<SpriteRenderer>();
			b.secondsToClosing = 20;
			b.additionalPullStart = 4;
			b.gameObject.AddComponent<RandomEvent>().randomEventSpecified = RandomEvents.RandomEventSpecified.BlackHole;
		});
		// One second of frames lets every script start and runs the events down to 29 and 19
		// seconds left.
		UnityHost.Run(1f);
		// Changed after the run, so the save must carry these live values: hull 60 and cash 1234.
		ship.transform.Find("ShipSprite").GetComponent<ShipUnit>().hullAmount = 60;
		GameController.instance.localPlayerData.currentCash = 1234;
		sm.SaveInSectorPlay();

		// The old SaveMaster is destroyed and a frame is run so the destroy takes effect. Then the
		// player data and level settings held in memory are cleared, so the asserts can pass only
		// if loading reads them from disk.
		UnityEngine.Object.Destroy(sm.gameObject);
		UnityHost.Frame();
		GameController.instance.localPlayerData = null;
		LevelData.instance.savedLevelDataSettings = null;
		// A new SaveMaster on the same slot loads both the player data and the map data.
		sm = Add<SaveMaster>("SaveMaster", null, s => s.saveSlot = SaveMaster.SaveSlot.Slot1);
		sm.LoadData();
		sm.LoadMapData();
		PlayerStatistics player = GameController.instance.localPlayerData;
		Assert.Equal(1234, player.currentCash);
		Assert.Equal("FusionDrive", player.savedResearchController.engineMod);
		SavedObjectList list = Assert.Single(sm.savedLists);
		Assert.Equal(3, list.sceneID);
		SavedObject f = list.savedObjects.Single(o => o.objectName == "Frigate");
		// Enums come back as their names: faction Player, engineMod FusionDrive, difficulty
		// Legend.
		Assert.Equal((60f, 100f, 2f, 3f, "Player"), (f.hullAmount, f.maxHullAmount, f.positionX, f.positionY, f.faction));
		Assert.Contains(list.savedObjects, o => o.objectName == "Battlestation");
		SavedBattlestation s = Assert.Single(list.savedBattlestation);
		Assert.Equal((500f, 300f, 2), (s.currentHull, s.currentShield, s.buildTurretTimesSwitched));
		Assert.Equal("Queued", Assert.Single(s.savedBuildTurretQueueObjects).objectName);
		Assert.Equal(bg.currentBGIndex, list.savedBackgroundController.currentBGIndex);
		// 30 − 1 = 29 and 20 − 1 = 19 after the one-second run, rounded and sorted by name.
		Assert.Equal(new[] { ("AsteroidField", 29), ("BlackHole", 19) }, list.savedEnvironmentalEvents
			.Select(e => (e.randomEventSpecified, (int)Math.Round(e.eventTimeLeft))).OrderBy(e => e.Item1));
		Assert.Equal("Legend", LevelData.instance.savedLevelDataSettings.mainDifficulty);
		Assert.True(sm.CheckIfSaveExists());
		// Slots are asked for by number here, and slot 1 is the one just written.
		Assert.True(sm.CheckIfSaveSlotInUse(1));
		Assert.Equal("Legend", sm.GetDifficultyFromSavedLevelData(1));
		// A level data file holding any other type is refused before that type is built.
		using (FileStream other = File.Create(UnityHost.dataPath + "/Saves/slot2/savedLevelData.binary"))
			new BinaryFormatter().Serialize(other, new Hashtable());
		Assert.Throws<SerializationException>(() => sm.GetDifficultyFromSavedLevelData(2));
		Assert.Empty(UnityHost.errors);
	}

	[Theory]
	[InlineData(SaveMaster.SaveSlot.Skirmish, "skirmish")]
	[InlineData(SaveMaster.SaveSlot.Slot4, "slot4")]
	[InlineData(SaveMaster.SaveSlot.None, null)]
	public void EachSlotSavesIntoItsOwnFolderAndNoneNowhere(SaveMaster.SaveSlot slot, string folder)
	{
		UnityHost.Reset();
		SaveMaster sm = Base(slot, LevelData.MainDifficulty.Hard);
		sm.LoadMapData();
		sm.SaveInSectorPlay();
		// Four files per slot, under Saves/<folder>; SaveSlot.None writes none at all.
		string[] written = folder == null ? new string[0] :
			new[] { "save", "savedLevelData", "savedMapObjects", "savedObjects" }.Select(f => folder + "/" + f + ".binary").ToArray();
		Assert.Equal(written, Files(Saves));
		Assert.Equal(folder != null, sm.CheckIfSaveExists());
		Assert.Equal(folder == "slot4", sm.CheckIfSaveSlotInUse(4));
		// A slot not in use reports an empty difficulty, and slot 1 is never in use in this test.
		Assert.Equal(folder == "slot4" ? "Hard" : "", sm.GetDifficultyFromSavedLevelData(4));
		Assert.False(sm.CheckIfSaveSlotInUse(1));
	}

	[Fact]
	public void OptionsAndGameStatsRoundTrip()
	{
		UnityHost.Reset();
		// Neither a settings file nor a stats file exists yet in the fresh data folder.
		SaveMaster sm = Add<SaveMaster>("SaveMaster");
		GameStats stats = Add<GameStats>("GameStats");
		SavedGameStats kept = stats.savedGameStats;
		// With no settings file, LoadOptionsData reports false; with no stats file, LoadGameStats
		// keeps the object GameStats already holds.
		Assert.False(sm.LoadOptionsData());
		sm.LoadGameStats();
		Assert.Same(kept, stats.savedGameStats);

		sm.SaveOptionsData();
		sm.SaveGameStats();
		// Both are nulled so that only a read from disk can restore them.
		sm.savedOptionsSettings = null;
		stats.savedGameStats = null;
		Assert.True(sm.LoadOptionsData());
		sm.LoadGameStats();
		Assert.NotNull(sm.savedOptionsSettings);
		Assert.NotNull(stats.savedGameStats);
		// Options go under settings/ and game stats under Saves/stats/, and nothing else is
		// written.
		Assert.Equal(new[] { "Saves/stats/gameStats.binary", "settings/savedSettings.binary" }, Files(UnityHost.dataPath));
	}

	[Fact]
	public void SavesFolderPacksAndUnpacksByteForByte()
	{
		UnityHost.Reset();
		SaveMaster sm = Base(SaveMaster.SaveSlot.Slot2);
		Add<GameStats>("GameStats");
		sm.SaveInSectorPlay();
		sm.SaveGameStats();
		// Nothing has been packed yet, so unpacking reports false.
		Assert.False(sm.DeCompressSavesDirectory());
		// Each file's bytes, keyed by relative path, for comparison after the round trip.
		var before = Files(Saves).ToDictionary(f => f, f => File.ReadAllBytes(Path.Combine(Saves, f)));

		sm.CompressSavesDirectory();
		// Packing a second time over the existing archive must still leave one saves.gz that
		// unpacks to the original files.
		sm.CompressSavesDirectory();
		// With the originals deleted, saves.gz is the only file left.
		foreach (string f in before.Keys) File.Delete(Path.Combine(Saves, f));
		Assert.Equal(new[] { "saves.gz" }, Files(Saves));
		Assert.True(sm.DeCompressSavesDirectory());
		Assert.Equal(before.Keys.Append("saves.gz").OrderBy(f => f, StringComparer.Ordinal), Files(Saves));
		// Each restored file matches its saved bytes exactly.
		foreach (var f in before) Assert.Equal(f.Value, File.ReadAllBytes(Path.Combine(Saves, f.Key)));
	}
}
