/*
 * Drives the jump hole, black hole, asteroid field, background, allied reinforcement and small
 * effect scripts through UnityHost frames, then checks their timing, saved state and transforms.
 * Each test starts with Reset, builds its objects with the Scene helpers from the save tests or
 * with the builders here, steps time with Frame or Run, and asserts on what results.
 * Assert.Empty(errors) catches anything a script's message or coroutine threw, because UnityHost
 * records such exceptions rather than letting them fail the test.
 */
using System;
using TransitionalObjects;
using UnityEngine;
using Xunit;
using static Scene;
using static UnityEngine.UnityHost;
using Hole = EnemyWaveAIController.JumpHoleState;
using Spawn = JumpInScript.SpawnPoint;

// Jump holes, black hole, asteroids, background, reinforcement, effects.
public class GameEventTests
{
	// A jump hole and the children it needs; a path makes it a prefab.
	static T JumpHole<T>(Action<T> set, string prefab = null) where T : JumpInScript, new()
	{
		// Without a prefab path the hole is held inactive while its children and script are added,
		// so set runs before the object wakes. With a path the hole is an asset, so its scripts
		// get no Start or Update until it is cloned.
		var go = new GameObject("Hole");
		if (prefab != null) Prefab(prefab, go); else go.SetActive(false);
		// BlackHole gets its own Overlay child, and StormCloud and Lightning sit beside it.
		Add<SpriteRenderer>(Add<SpriteRenderer>(go, "BlackHole").gameObject, "Overlay");
		Add<SpriteRenderer>(go, "StormCloud");
		Add<SpriteRenderer>(go, "Lightning");
		T h = go.AddComponent<T>();
		set(h);
		go.SetActive(true);
		return h;
	}

	/// <summary>
	/// The hole's size is read as the x scale of its blackHole object.
	/// </summary>
	static float Size(JumpInScript h) => h.blackHole.transform.localScale.x;

	[Fact]
	public void JumpHoleGrowsFlashesAndClosesItsSpawn()
	{
		Reset();
		Seed(7);
		var wave = Add<EnemyWaveAIController>("Wave");
		var hole = JumpHole<JumpInScript>(h => { h.secondsToClosing = 4; h.spawnPoint = Spawn.Spawn3; });
		var bolt = hole.lightning.GetComponent<SpriteRenderer>();
		hole.transform.position = V(0, 0, -1);
		// One frame runs Start, and Time.time is already 1/60 when it does.
		Frame();
		// Polls until the lightning renderer first switches on, for at most 3 s.
		Run(3, until: () => bolt.enabled);
		// By then the hole has grown to at least half scale, and more than a second has passed.
		Assert.True(bolt.enabled && Size(hole) >= 0.5f && Time.time > 1);
		Run(0.2f);
		// 0.2 s later the flash is over, and the bolt has taken the hole's z of −1 that was set
		// above.
		Assert.True(!bolt.enabled && hole.lightning.transform.position.z == -1);
		// Brings the clock to about 3.9 s, just short of the 4 s secondsToClosing, so the hole
		// must still be full-size and the wave controller must list spawn 3 as Open.
		Run(3.9f - Time.time);
		Assert.True(Size(hole) >= 0.5f && wave.spawn3JumpHoleState == Hole.Open);
		Run(3);
		// Three seconds later the hole compares equal to null, as a destroyed Unity object does,
		// and spawn 3 is Closed.
		Assert.True(hole == null && wave.spawn3JumpHoleState == Hole.Closed);
		Assert.Empty(errors);
	}

	[Fact]
	public void PooledHoleHidesAndReopensForAddedTime()
	{
		Reset();
		var wave = Add<EnemyWaveAIController>("Wave");
		// A pooled hole with one second to closing.
		var hole = JumpHole<JumpInScript>(h => { h.secondsToClosing = 1; h.pooled = true; h.spawnPoint = Spawn.Spawn5; });
		Run(4);
		// After 4 s the hole is hidden but not destroyed, and spawn 5 is marked Closed.
		Assert.True(hole != null && !hole.gameObject.activeSelf && wave.spawn5JumpHoleState == Hole.Closed);
		// Reopening by hand: mark the spawn Open, reactivate the object, call OpenHole, then add
		// six seconds to the time to closing.
		wave.spawn5JumpHoleState = Hole.Open;
		hole.gameObject.SetActive(true);
		hole.OpenHole();
		hole.addTimeToClosing(6);
		Run(2.8f);
		// At 2.8 s into the reopened run the hole is showing and full-grown; by 6.8 s it has
		// hidden again and closed spawn 5.
		Assert.True(hole.gameObject.activeSelf && Size(hole) >= 0.5f);
		Run(4);
		Assert.True(!hole.gameObject.activeSelf && wave.spawn5JumpHoleState == Hole.Closed);
	}

	// A ship root, its ShipSprite (ShipUnit, Collider2D) and Shield.
	static ShipUnit Ship(float x)
	{
		// Only the root is placed at (x, 0), so the asserts read a ship's position from
		// transform.parent.
		GameObject sprite = Child("ShipSprite", new GameObject("Ship").transform);
		sprite.transform.parent.position = V(x, 0);
		sprite.AddComponent<Collider2D>();
		Add<ShieldScript>(sprite, "Shield").shieldAmount = 50;
		var s = sprite.AddComponent<ShipUnit>();
		s.hullAmount = s.maxHullAmount = 100;
		return s;
	}

	/// <summary>
	/// open goes to secondsToClosing and round goes to additionalPullStart. Each damage round costs
	/// 10 hull and 4 shield, which is how the black hole tests count.
	/// </summary>
	static BlackHoleScript BlackHole(float open, float round) => JumpHole<BlackHoleScript>(h =>
	{
		h.gameObject.AddComponent<RandomEvent>().randomEventSpecified = RandomEvents.RandomEventSpecified.BlackHole;
		h.effectRadius = 5; h.secondsToClosing = open; h.additionalPullStart = round; h.delayToStartPull = 0.5f;
		h.pullForce = 1; h.hullDamage = 10; h.shieldDamage = 4;
	});

	[Fact]
	public void BlackHolePullsAndDamagesShipsInRange()
	{
		Reset();
		// near is at x = 3, inside the effect radius of 5, and far is at x = 20, outside it.
		ShipUnit near = Ship(3), far = Ship(20);
		BlackHole(4, 1);
		Run(8);
		// near has been pulled all the way to the hole, which stays at the origin.
		Assert.Equal(Vector3.zero, near.transform.parent.position);
		// Four rounds of damage: 100 − 4 × 10 = 60 hull, and 50 − 4 × 4 = 34 shield on the Shield
		// child.
		Assert.Equal(60, near.hullAmount, 3);
		Assert.Equal(34, near.transform.Find("Shield").GetComponent<ShieldScript>().shieldAmount, 3);
		Assert.True(far.transform.parent.position == V(20, 0) && far.hullAmount == 100);
		Assert.Empty(errors);
	}

	/// <summary>
	/// Saves builds a SaveMaster and calls InitializeList before any save is fired; Saved fires a
	/// save and returns the environmental events stored for the current scene.
	/// </summary>
	static SaveMaster Saves() { var s = Add<SaveMaster>("SaveMaster"); s.InitializeList(); return s; }
	static SavedEnvironmentalEvent[] Saved(SaveMaster s) { s.FireSaveEvent(); return s.GetListForScene().savedEnvironmentalEvents.ToArray(); }

	[Fact]
	public void BlackHoleRoundsTakeLatecomersAndSaveTimeLeftUntilTheLast()
	{
		Reset();
		SaveMaster save = Saves();
		BlackHole(5, 2);
		Run(1);
		// A ship that arrives one second in, after the hole is already open.
		ShipUnit late = Ship(4);
		SavedEnvironmentalEvent saved = Assert.Single(Saved(save));
		Assert.Equal("BlackHole", saved.randomEventSpecified);
		// Time left is 5 − (Time.time − 1/60): the hole's clock counts from the first frame, when
		// Time.time is already 1/60.
		Assert.Equal(5 + 1 / 60f - Time.time, saved.eventTimeLeft, 3);
		Run(6);
		// The latecomer still takes two rounds: 100 − 2 × 10 = 80 hull.
		Assert.Equal(80, late.hullAmount, 3);
		// Once the hole has closed, nothing is saved for it.
		Assert.Empty(Saved(save));
	}

	/// <summary>
	/// An asteroid field with two overlay sprites, A and B, a 5 s event time, and overlay alpha
	/// capped at 0.5.
	/// </summary>
	static AsteroidField Field() => Add<AsteroidField>("Field", null, f =>
	{
		f.gameObject.AddComponent<RandomEvent>();
		Add<SpriteRenderer>(f.overlay = Child("Overlay", f.transform), "A");
		Add<SpriteRenderer>(f.overlay, "B");
		f.asteroidsParent = Child("Asteroids", f.transform);
		f.eventTime = 5; f.maxAlphaOnSprites = 0.5f;
	});

	[Fact]
	public void AsteroidFieldFadesInThenDisappears()
	{
		Reset();
		AsteroidField field = Field();
		// Overlay alpha starts at 0, and after 2 s it lies within 0.47–0.5, just under the cap.
		Assert.Equal(0, field.spriteRendererList[1].color.a);
		Run(2);
		Assert.InRange(field.spriteRendererList[1].color.a, 0.47f, 0.5f);
		Run(1.5f);
		// By 3.5 s the asteroids are hidden, and by 5.5 s the whole field has been destroyed.
		Assert.False(field.asteroidsParent.activeSelf);
		Run(2);
		Assert.True(field == null);
		Assert.Empty(errors);
	}

	[Fact]
	public void AsteroidFieldIsSavedOnlyWhileItLives()
	{
		Reset();
		SaveMaster save = Saves();
		// The field is moved to (7, 8) so the saved y of 8 can be checked.
		Field().transform.position = V(7, 8);
		Run(1);
		SavedEnvironmentalEvent saved = Assert.Single(Saved(save));
		Assert.Equal(("AsteroidField", 8f), (saved.randomEventSpecified, saved.eventPositionY));
		// The same clock as the black hole: 5 + 1/60 − Time.time.
		Assert.Equal(5 + 1 / 60f - Time.time, saved.eventTimeLeft, 3);
		Run(2.5f);
		// At 3.5 s, when the asteroids have been hidden, the field no longer appears in the save.
		Assert.Empty(Saved(save));
	}

	[Fact]
	public void BackgroundSetsCameraTintGraphicsAndIsSaved()
	{
		Reset();
		// Seed 2 fixes which of the three combinations gets picked; the asserts read the chosen
		// index back rather than hard-coding it.
		Seed(2);
		SaveMaster save = Saves();
		Add<Camera>("Main", null, c => { c.tag = "MainCamera"; c.aspect = 2; });
		var bg = Add<BackgroundController>("BG", null, b =>
		{
			// The BG camera starts at a field of view of 50, and the controller must set it to 60
			// while the main camera has aspect 2.
			b.bgCamera = Add<Camera>("BGCamera", null, c => c.fieldOfView = 50);
			b.schillaeBG = new GameObject("S"); b.trolgarBG = new GameObject("T");
			b.celestialBG = new GameObject("C"); b.unknownBG = new GameObject("U");
			// Combination k gives camera colour (k,0,0), tint (0,k,0), main graphic k+1 and
			// secondary graphic 2k.
			for (int k = 0; k < 3; k++)
				b.backgroundCombinations.Add(new BackgroundCombinationItem { bgCameraColor = C(k, 0, 0), unitTintColor = C(0, k, 0),
					bgMainGraphic = (BackgroundController.BGGraphic)(k + 1), bgSecondaryGraphic = (BackgroundController.BGGraphic)(k * 2) });
		});
		int i = bg.currentBGIndex;
		Assert.Equal((C(i, 0, 0), C(0, i, 0), 60f), (bg.bgCamera.backgroundColor, bg.unitTintColor, bg.bgCamera.fieldOfView));
		GameObject[] graphics = { bg.schillaeBG, bg.trolgarBG, bg.celestialBG, bg.unknownBG };
		for (int g = 0; g < 4; g++)
			Assert.Equal(g == i || g + 1 == i * 2, graphics[g].activeSelf);
		save.FireSaveEvent();
		// The chosen index lands in the scene's saved background entry.
		Assert.Equal(i, save.GetListForScene().savedBackgroundController.currentBGIndex);
	}

	[Fact]
	public void AlliedUnitJumpsInThroughAHoleAndLaunches()
	{
		Reset();
		// The player's colour is blue, and the spawned hole must show it.
		Add<CapturePointsController>("CapturePoints", null, c => c.playerColor = C(0, 0, 1));
		// Registered under JumpHoles/JumpInHoleHuman; since the spawn is given no other hole, the
		// one it opens comes from here.
		JumpHole<JumpInScript>(h => { h.faction = GameController.Faction.Player; h.secondsToClosing = 9; }, "JumpHoles/JumpInHoleHuman");
		var unit = new GameObject("Ally");
		// The ally is a prefab with no path and is handed to the spawn directly. Its ShipSprite is
		// scaled 2 × 2 so the launch growth can be checked.
		Prefab(null, unit);
		Add<ShipUnit>(unit, "ShipSprite").transform.localScale = V(2, 2, 1);
		var spawn = Add<AlliedUnitSpawn>("Spawn", null, s => { s.playerUnitPrefab = unit; s.spawnPosition = V(4, 1); });
		spawn.spawnAnPlayerUnit = true;
		// Two frames are enough for the hole to be open at spawnPosition, tinted in the player's
		// colour.
		Frame(); Frame();
		Transform hole = spawn.playerSpawnJumpHole.transform;
		Assert.Equal((V(4, 1), C(0, 0, 1)), (hole.position, hole.Find("BlackHole").GetComponent<SpriteRenderer>().color));
		Run(3, until: () => GameObject.Find("Ally(Clone)") != null);
		// The ally comes out about 2 s in, within a 0.1 s window.
		Assert.InRange(Time.time, 2, 2.1f);
		Transform ally = GameObject.Find("Ally(Clone)").transform, sprite = ally.Find("ShipSprite");
		Assert.True(ally.position == V(4, 1) && sprite.GetComponent<ShipUnit>().doLaunchAnimation);
		Frame();
		// One frame into the launch the sprite is still below full size, between 0.01 and 1; 0.6 s
		// later it is back to 2 × 2 and the launch flag is off.
		Assert.InRange(sprite.localScale.x, 0.01f, 1f);
		Run(0.6f);
		Assert.True(sprite.localScale == V(2, 2, 1) && !sprite.GetComponent<ShipUnit>().doLaunchAnimation);
		Assert.Empty(errors);
	}

	static LoopingSprite Loop(float x, float y) => Add<LoopingSprite>("Loop", null, l => { l.renderer = l.gameObject.AddComponent<SpriteRenderer>(); l.scrollSpeed = new Vector2(x, y); });
	static Vector2 Offset(LoopingSprite l) => l.renderer.material.GetTextureOffset("_MainTex");

	[Fact]
	public void EffectsScrollOrbitDriftAndScale()
	{
		Reset();
		LoopingSprite loop = Loop(0.5f, -0.25f);
		// The pivot is at (1, 1), and the moon starts 3 units to its right at (4, 1).
		var pivot = new GameObject("Pivot") { transform = { position = V(1, 1) } }.transform;
		var orbit = Add<Orbit2D>("Moon", null, o => { o.transform.position = V(4, 1); o.distance = 9; o.pivotObject = pivot; o.direction1 = new GameObject("Dir").transform; o.speed = 90; });
		var far = new GameObject("Far"); // ParralaxItem is internal
		// ParralaxItem isn't public, so it is added through an AddComponent<T> built by
		// reflection, and its fields are set the same way.
		object p = typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(typeof(Orbit2D).Assembly.GetType("ParralaxItem")).Invoke(far, null);
		// minDirection equals maxDirection, so the drift direction is fixed at (1, 2) whatever the
		// random pick.
		foreach (var (f, v) in new (string, object)[] { ("minDirection", V(1, 2)), ("maxDirection", V(1, 2)), ("rotationAxis", Vector3.forward), ("rotationSpeed", 30f), ("scale", 2f) })
			p.GetType().GetField(f).SetValue(p, v);
		var grow = Add<ScalingTransition>("Grow", null, s => { s.duration = 2; s.endPoint = V(2, 2, 1); });
		// Eight steps of 0.125 s, a power of two, keep the time sums exact, so positions can be
		// compared with ==.
		Run(1, 0.125f);
		// x moves to 0.5 after 1 s; y moves to −0.25 and wraps to 0.75.
		Assert.True(Offset(loop).x == 0.5f && Offset(loop).y == 0.75f);
		// The moon has made a quarter turn about (1, 1), from (4, 1) to (1, 4). The far item has
		// drifted to (2, 4), twice its direction. The scale transition is halfway to (2, 2, 1).
		Assert.Equal((V(1, 4), V(2, 4), V(1, 1, 0.5f)), (orbit.transform.position, far.transform.position, grow.gameObject.transform.localScale));
		// A rotation of 30° per second about z, run for 1 s.
		Assert.Equal(30, far.transform.eulerAngles.z, 3);
		pivot.position = V(1, 2);
		Run(2, 0.125f);
		// After the pivot moves to (1, 2), the moon keeps its 3-unit radius around the new
		// position.
		Assert.Equal(3, Vector3.Distance(orbit.transform.position, pivot.position), 4);
		// Three seconds in all, past the 2 s duration, so the scale rests at endPoint.
		Assert.Equal(V(2, 2, 1), grow.gameObject.transform.localScale);
		var copy = new GameObject("Copy").AddComponent<ScalingTransition>();
		// Clone carries over parent, duration and endPoint from grow, while startPoint comes out
		// as zero.
		copy.Clone(grow);
		Assert.Equal((grow.parent, 2f, Vector3.zero, V(2, 2, 1)), (copy.parent, copy.duration, copy.startPoint, copy.endPoint));
		Assert.Empty(errors);
	}

	[Theory]
	[InlineData(-0.3f, 0.7f)]
	[InlineData(1.25f, 0.25f)]
	[InlineData(-2.75f, 0.25f)]
	public void LoopingSpriteWrapsOffsetIntoZeroToOne(float speed, float wrapped)
	{
		Reset();
		LoopingSprite loop = Loop(speed, speed);
		// Wrapped after 1 s: −0.3 → 0.7, 1.25 → 0.25 and −2.75 → 0.25. The y offset moves at the
		// same speed and must also land in [0, 1).
		Run(1, 0.125f);
		Assert.InRange(Offset(loop).y, 0f, 0.9999f);
		Assert.Equal(wrapped, Offset(loop).x, 4);
	}
}
