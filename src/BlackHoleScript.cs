/*
 * A black-hole hazard built on the jump-hole base. Once the base has grown the sprite, it gathers
 * ship roots inside effectRadius and waits delayToStartPull. It then drags those ships toward its
 * centre for timeToPull seconds, and every additionalPullStart seconds it deals delayed hull and
 * shield damage. The ship list is refilled before each damage round but never pruned, so null
 * entries are skipped wherever it is read. It joins the save event on Start, records its type,
 * remaining time and position when saving, and leaves the event after the last round or on
 * destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BlackHoleScript : JumpInScript
{
    public List<GameObject> unitsWithinAOE;

    public float delayToStartPull;
    public float additionalPullStart; 

    public float timeToPull;
    public float pullForce;
    
    public float hullDamage;
    public float shieldDamage;

    public float effectRadius;

    private int roundsToGiveDamage;

    public override void Start() {
        base.Start();

        SaveMaster.SaveEvent += SaveFunction;

        AddUnitsInAOEToList();
        
        
        // The coroutine suspends at its WaitForSeconds before it reads timeToPull or
        // roundsToGiveDamage, so the values assigned below are in place when it uses them.
        StartCoroutine(StartGravitation(delayToStartPull));

        
        // The int cast drops any remainder: secondsToClosing 20 with additionalPullStart 4 gives 5
        // rounds, and 22 with 4 also gives 5.
        roundsToGiveDamage = (int)(secondsToClosing/additionalPullStart);

        timeToPull = secondsToClosing;

        // The Scale override below only deactivates the object when it finishes closing, so this
        // timed Destroy, ten seconds after the planned close, is what removes it.
        Destroy(gameObject, secondsToClosing + 10.0f);
    }
    
    /// <summary>
    /// Grows with the same accelerating step as the base Scale. When deltaTime is zero (time scale
    /// 0), a fixed 0.013 is added so the hole still grows or shrinks while paused. Closing here
    /// just deactivates the object, with no spawn-point relay and no Destroy.
    /// </summary>
    public override IEnumerator Scale(bool scaleUp) {

        float timer = 0.0f;
        if(scaleUp) {          
            while(blackHoleMaxScale > blackHole.transform.localScale.x) {
                timer += Time.deltaTime;
                if(Time.deltaTime == 0) {
                    timer += 0.013f;
                }
                blackHole.transform.localScale += new Vector3 (1.0f, 1.0f, 0.0f) * timer * growFactor;
                yield return null;
            }
        }
        else {
            while(0.0f < blackHole.transform.localScale.x) {
                timer += Time.deltaTime;
                if(Time.deltaTime == 0) {
                    timer += 0.013f;
                }
                blackHole.transform.localScale -= new Vector3 (1.0f, 1.0f, 0.0f) * timer * growFactor * 0.5f;
                yield return null;
            }
            gameObject.SetActive(false);
           
        }
    }

    /// <summary>
    /// Damage is handed to each ship's ShipUnit, and to its Shield child if one exists, as delayed
    /// damage spread over timeToGiveDamage. Entries whose ShipSprite child is gone are passed over.
    /// </summary>
    private void StartGivingDamage(float timeToGiveDamage) {
        for(int i = 0; i < unitsWithinAOE.Count; i++) {
            if(unitsWithinAOE[i] != null && unitsWithinAOE[i].transform.Find("ShipSprite") != null) {
                unitsWithinAOE[i].transform.Find("ShipSprite").GetComponent<ShipUnit>().DelayedHullDamage(hullDamage, timeToGiveDamage);
                if(unitsWithinAOE[i].transform.Find("ShipSprite").Find("Shield") != null) {
                    unitsWithinAOE[i].transform.Find("ShipSprite").Find("Shield").GetComponent<ShieldScript>().DelayedShieldDamage(shieldDamage, timeToGiveDamage);
                }
            }
        }
    }
    
    
    /// <summary>
    /// Colliders carrying ShipUnit are mapped to their parent object, which is what gets pulled.
    /// Contains keeps each parent listed once even though this runs again every round. A radius of
    /// zero or less skips the scan and leaves the list as assigned.
    /// </summary>
    private void AddUnitsInAOEToList() {
        if(effectRadius > 0.0f) {
            Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, effectRadius);

            for(int i = 0; i < hitColliders.Length; i++) {
                if(hitColliders[i].transform.GetComponent<ShipUnit>() != null && !unitsWithinAOE.Contains(hitColliders[i].transform.parent.gameObject)) {
                    unitsWithinAOE.Add(hitColliders[i].transform.parent.gameObject);
                }
            }        
        }        
    }

    IEnumerator StartGravitation(float whenToStart) {
        yield return new WaitForSeconds(whenToStart);

        StartCoroutine(CenterPull(timeToPull));

        StartCoroutine(GiveRoundsOfDamage(additionalPullStart));
    }

    /// <summary>
    /// MoveTowards steps each ship at most pullForce*deltaTime toward the centre and never
    /// overshoots, so ships that reach the centre stay there until the pull time ends.
    /// </summary>
    IEnumerator CenterPull(float effectTime) {
        effectTime = Time.time + effectTime;
        if(unitsWithinAOE != null) {       
            while (Time.time < effectTime)
            {
                for(int i = 0; i < unitsWithinAOE.Count; i++) {
                    if(unitsWithinAOE[i] != null) {
                        unitsWithinAOE[i].transform.position = Vector3.MoveTowards(unitsWithinAOE[i].transform.position, transform.position, pullForce * Time.deltaTime);
                    }                
                }            
                yield return new WaitForSeconds(Time.deltaTime);
            }
        }        
    }
    /// <summary>
    /// Each round rescans first, so ships that drifted in later are also hit. The delay given to
    /// the damage equals the gap between rounds.
    /// </summary>
    IEnumerator GiveRoundsOfDamage(float waitTime){
            for(int i = 0; i < roundsToGiveDamage; i++){
                yield return new WaitForSeconds(waitTime);
                AddUnitsInAOEToList();
                StartGivingDamage(waitTime);
            }
        // After the final round the hazard no longer adds itself to saves; the second removal in
        // OnDestroy has no effect once the handler is gone.
        SaveMaster.SaveEvent -= SaveFunction;
    }

    void OnDestroy () {
        SaveMaster.SaveEvent -= SaveFunction;
    }
    
    void SaveFunction (object sender, System.EventArgs args) {
        SavedEnvironmentalEvent environmentalEvent = new SavedEnvironmentalEvent();
        environmentalEvent.randomEventSpecified = transform.GetComponent<RandomEvent>().randomEventSpecified.ToString();
        // Seconds left until closing, taken from the absolute close time the base class keeps.
        environmentalEvent.eventTimeLeft = closeJumpHoleTimer - Time.time;
        environmentalEvent.eventPositionX = transform.position.x;
        environmentalEvent.eventPositionY = transform.position.y;
        environmentalEvent.eventPositionZ = transform.position.z;
        SaveMaster.instance.GetListForScene().savedEnvironmentalEvents.Add(environmentalEvent);
    }
}
