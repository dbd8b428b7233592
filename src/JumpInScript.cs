/*
 * Animates a jump hole. On Start it tints its BlackHole, StormCloud and Lightning children by
 * faction, grows the black hole from zero, and schedules both lightning and a close time. Update
 * spins the hole, flashes randomly posed lightning at random intervals, and starts the shrink once
 * the close time passes. When the shrink ends, the matching spawn point on EnemyWaveAIController
 * is marked Closed and the object is deactivated, and destroyed unless pooled. Pooled holes are
 * reopened through OpenHole, and subclasses hook in through the virtual Start, Scale and
 * SetColorAccordingToMapUnitTint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JumpInScript : MonoBehaviour {
    /// <summary>
    /// Chooses which spawn-point state on EnemyWaveAIController RelayJumpHoleClosed marks Closed.
    /// </summary>
    public enum SpawnPoint { Spawn1, Spawn2, Spawn3, Spawn4, Spawn5 }

    public float blackHoleMaxScale = 0.5f;
    public float growFactor = 0.02f;

    public float rotateZSpeed;
    public bool closeJumpHole;
    public float secondsToClosing;


    public float LightningInterval = 1.5f;
    public float randomInterval = 0.5f;
    public float randomLightningRotation = 120.0f;
    public float startLightningScale = 1.0f;
    public float randomLightningScale = 0.3f;

    public GameObject blackHole;
    public GameObject stormCloud;
    public GameObject lightning;
    
    SpriteRenderer blackHoleSprite;
    SpriteRenderer blackHoleOverlay;
    SpriteRenderer stormCloudSprite;
    SpriteRenderer lightningSprite;


    public float randomLightningTimer;
    public float closeJumpHoleTimer;
    /// <summary>
    /// Set once the shrink starts; it stops new lightning and keeps Update from starting the shrink
    /// again every frame.
    /// </summary>
    bool closing;

    public SpawnPoint spawnPoint;
    public GameController.Faction faction;
    
    public bool pooled;

    void Awake() {
        // Looked up by name: the prefab needs children called BlackHole (with the overlay as its
        // first child), StormCloud and Lightning, or these lookups throw.
        blackHole = transform.Find("BlackHole").gameObject;
        stormCloud = transform.Find("StormCloud").gameObject;
        lightning = transform.Find("Lightning").gameObject;

        blackHoleSprite = blackHole.GetComponent<SpriteRenderer>();
        blackHoleOverlay = blackHole.transform.GetChild(0).GetComponent<SpriteRenderer>();
        stormCloudSprite = stormCloud.GetComponent<SpriteRenderer>();
        lightningSprite = lightning.GetComponent<SpriteRenderer>();
    }

    public virtual void Start() {

        // Reads CapturePointsController.instance, so that controller must exist; factions with no
        // branch, such as Neutral, keep the sprites' own colours.
        SetColorAccordingToFaction();

        closing = false;
        closeJumpHole = false;

        stormCloudSprite.enabled = false;
        lightningSprite.enabled = false;

        
        
        

        

        // With the defaults the first flash comes 1.0 to 2.0 seconds after Start.
        randomLightningTimer = Time.time + LightningInterval + UnityEngine.Random.Range(-randomInterval, randomInterval);

        // Scale only changes x and y, so z stays at 1 throughout.
        blackHole.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);

        StartCoroutine(Scale(true));
        // Absolute close time; addTimeToClosing pushes it back.
        closeJumpHoleTimer = Time.time + secondsToClosing;
    }

    void Update() {
        
        if(rotateZSpeed > 0.0f) {
            blackHole.transform.Rotate(-Vector3.forward * rotateZSpeed * Time.deltaTime);
        }
        
        // Once due, the lightning gets a new scale, tilt and position every frame and stays lit
        // until 0.1 s past the due time. This gives a short flicker, after which the next interval
        // is drawn.
        if(randomLightningTimer <= Time.time && !closing) {

            // Ranges from startLightningScale minus 2*randomLightningScale up to
            // startLightningScale: the defaults 1.0 and 0.3 give 0.4 to 1.0.
            float lightningScale = startLightningScale - randomLightningScale + UnityEngine.Random.Range(-randomLightningScale, randomLightningScale);

            float randomLightningHanging = UnityEngine.Random.Range(-randomLightningRotation, randomLightningRotation);
            lightning.transform.localScale = new Vector3(lightningScale, lightningScale, 1.0f);
            lightning.transform.eulerAngles = new Vector3(0.0f, 0.0f, randomLightningHanging);

            // Keeps the flash within ±blackHoleMaxScale on each axis around the hole's centre.
            float xRandomPos = UnityEngine.Random.Range(-1.0f, 1.0f) * blackHoleMaxScale; 
            float yRandomPos = UnityEngine.Random.Range(-1.0f, 1.0f) * blackHoleMaxScale; 

            lightning.transform.localPosition = new Vector3(xRandomPos, yRandomPos, lightning.transform.localPosition.z);

            lightningSprite.enabled = true; 

            if(Time.time > randomLightningTimer + 0.1f) {
                lightningSprite.enabled = false;
                randomLightningTimer = Time.time + LightningInterval + UnityEngine.Random.Range(-randomInterval, randomInterval);
            }
        }
        
        
        // Time added after this point has no effect, because closing is already set and the shrink
        // is running.
        if(Time.time >= closeJumpHoleTimer && !closing) {
            
            lightningSprite.enabled = false;

            closing = true;
            StartCoroutine(Scale(false));
        }
    }

    public void addTimeToClosing(float seconds) {
        closeJumpHoleTimer += seconds;
    }


    /// <summary>
    /// Each frame adds the running elapsed time times growFactor, so growth accelerates. At 50 fps
    /// with growFactor 0.02, frame n adds 0.0004n, which reaches the 0.5 default after about 50
    /// frames, roughly one second. Shrinking uses half that rate. Both loops stop on the first
    /// frame past their bound, so the final scale can overshoot slightly.
    /// </summary>
    public virtual IEnumerator Scale(bool scaleUp) {

        float timer = 0.0f;
        if(scaleUp) {
            
            while(blackHoleMaxScale > blackHole.transform.localScale.x) {
                timer += Time.deltaTime;

                blackHole.transform.localScale += new Vector3 (1.0f, 1.0f, 0.0f) * timer * growFactor;
                yield return null;
            }
        }
        else {
            while(0.0f < blackHole.transform.localScale.x) {
                timer += Time.deltaTime;

                blackHole.transform.localScale -= new Vector3 (1.0f, 1.0f, 0.0f) * timer * growFactor * 0.5f;
                yield return null;
            }
            RelayJumpHoleClosed();
            gameObject.SetActive(false);
            // Pooled holes are only deactivated, so they can be reused through OpenHole.
            if(!pooled) {
                Destroy(gameObject);   
            }
        }
    }

    void RelayJumpHoleClosed() {
        
        if(spawnPoint == SpawnPoint.Spawn1) {
            EnemyWaveAIController.instance.spawn1JumpHoleState = EnemyWaveAIController.JumpHoleState.Closed;

        }
        else if(spawnPoint == SpawnPoint.Spawn2) {
            EnemyWaveAIController.instance.spawn2JumpHoleState = EnemyWaveAIController.JumpHoleState.Closed;

        }
        else if(spawnPoint == SpawnPoint.Spawn3) {
            EnemyWaveAIController.instance.spawn3JumpHoleState = EnemyWaveAIController.JumpHoleState.Closed;

        }
        else if(spawnPoint == SpawnPoint.Spawn4) {
            EnemyWaveAIController.instance.spawn4JumpHoleState = EnemyWaveAIController.JumpHoleState.Closed;

        }
        else if(spawnPoint == SpawnPoint.Spawn5) {
            EnemyWaveAIController.instance.spawn5JumpHoleState = EnemyWaveAIController.JumpHoleState.Closed;
        }
        
        
    }
    /// <summary>
    /// Restarts growth and lightning but leaves closeJumpHoleTimer alone. The caller must move that
    /// timer into the future, or Update begins closing again on the next frame.
    /// </summary>
    public void OpenHole() {
        closing = false;
        StartCoroutine(Scale(true));
        randomLightningTimer = Time.time + LightningInterval + UnityEngine.Random.Range(-randomInterval, randomInterval);
    }
    void SetColorAccordingToFaction() {
        if(faction == GameController.Faction.Schillae) {
            SetColorForSelectSprites(CapturePointsController.instance.schillaeColor);
        }
        else if(faction == GameController.Faction.Trolgar) {
            SetColorForSelectSprites(CapturePointsController.instance.trolgarColor);
        }
        else if(faction == GameController.Faction.Celestial) {
            SetColorForSelectSprites(CapturePointsController.instance.celestialColor);
        }
        else if(faction == GameController.Faction.Wanderer) {
            SetColorForSelectSprites(CapturePointsController.instance.wandererColor);
        }
        else if(faction == GameController.Faction.Unknown) {
            SetColorForSelectSprites(CapturePointsController.instance.unknownColor);
        }
        else if(faction == GameController.Faction.Guardian) {
            SetColorForSelectSprites(CapturePointsController.instance.guardianColor);
        }
        else if(faction == GameController.Faction.Player) {
            SetColorForSelectSprites(CapturePointsController.instance.playerColor);
        }
        
    }
    public virtual void SetColorAccordingToMapUnitTint() {
        SetColorForSelectSprites(BackgroundController.instance.unitTintColor);   
    }
    /// <summary>
    /// Color arguments convert implicitly to Color32 here.
    /// </summary>
    void SetColorForSelectSprites(Color32 colorToSet) {
        blackHoleSprite.color = colorToSet;
        blackHoleOverlay.color = colorToSet;
        stormCloudSprite.color = colorToSet;
        lightningSprite.color = colorToSet;
    }
}
