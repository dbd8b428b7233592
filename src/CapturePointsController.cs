/*
 * A singleton that configures every child capture point from one set of inspector values. On Awake
 * it records the children, hands each the allegiance colours, and copies ranges and timings. It
 * also rolls each point's type and owner and sets cash and upgrade rates by type. Points owned by
 * the Guardian faction get a spawned guardian trap whose tier is stored for saving. After a load,
 * ReloadSettingsAfterLoadGame reapplies the shared values and rebuilds traps from the saved type,
 * owner and tier instead of rolling again. Other scripts read the colour fields through instance
 * for faction tinting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class CapturePointsController : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake, so it stays null until this object has woken; a second controller would
    /// replace it.
    /// </summary>
    public static CapturePointsController instance = null;

    public float captureTime;

    [Header("Allegiance Colors")]    
    public Color neutralColor;
    public Color playerColor;
    public Color enemyColor;
    public Color alliedColor;
    public Color schillaeColor;
    public Color trolgarColor;
    public Color celestialColor;
    public Color unknownColor;
    public Color wandererColor;
    public Color guardianColor;

    /// <summary>
    /// Base cash income per second for Standard and Special points; the upgr values are the
    /// matching per-second upgrade bonuses.
    /// </summary>
    public float strdCapturePointCashPerSecond = 1.0f;
    public float specCapturePointCashPerSecond = 2.0f;
    public float upgrBonusPerSecondStrd = 0.1f;
    public float upgrBonusPerSecondSpec = 0.15f;
    public float captureRange = 2.0f;
    public float nearbyCapturePointVicinityRange = 10.0f;
    public float nearbyVicinityRange = 6.0f;
    public float scanTime = 2.0f;

    /// <summary>
    /// Filled once in Awake with every direct child, in hierarchy order.
    /// </summary>
    public List<GameObject> capturePoints = new List<GameObject>();
    
    private void Awake() {
        instance = this;

        GetAllCapturePoints();
        // Colours are applied before SetSettingsForCapturePoints, so the guardian colour chosen
        // during the type roll overwrites the neutral assetColor set here.
        SetCapturePointColors();
        SetSettingsForCapturePoints();
    }

    void SetCapturePointColors() {
        for(int i = 0; i < transform.childCount; i++) {
            // Every direct child must carry CapturePointScript or this throws; each point starts
            // with a neutral assetColor.
            transform.GetChild(i).GetComponent<CapturePointScript>().assetColor = neutralColor;
            transform.GetChild(i).GetComponent<CapturePointScript>().neutralColor = neutralColor;
            transform.GetChild(i).GetComponent<CapturePointScript>().enemyColor = enemyColor;
            transform.GetChild(i).GetComponent<CapturePointScript>().playerColor = playerColor;            
            transform.GetChild(i).GetComponent<CapturePointScript>().schillaeColor = schillaeColor;            
            transform.GetChild(i).GetComponent<CapturePointScript>().trolgarColor = trolgarColor;            
            transform.GetChild(i).GetComponent<CapturePointScript>().celestialColor = celestialColor;            
            transform.GetChild(i).GetComponent<CapturePointScript>().wandererColor = wandererColor;            
            transform.GetChild(i).GetComponent<CapturePointScript>().unknownColor = unknownColor;            
            transform.GetChild(i).GetComponent<CapturePointScript>().guardianColor = guardianColor;            
        }
    }

    void GetAllCapturePoints() {
        for(int i = 0; i < transform.childCount; i++) {
            capturePoints.Add(transform.GetChild(i).gameObject);
        }
    }
    void SetSettingsForCapturePoints() {
        for(int i = 0; i < transform.childCount; i++) {
            CapturePointScript capturePointScript = transform.GetChild(i).GetComponent<CapturePointScript>();
            capturePointScript.nearbyCapturePointVicinityRange = nearbyCapturePointVicinityRange;
            capturePointScript.nearbyVicinityRange = nearbyVicinityRange;
            capturePointScript.captureRange = captureRange;
            capturePointScript.captureTime = captureTime;
            capturePointScript.scanTime = scanTime;

            // Type and owner are rolled before the cash block below, which reads capturePointType.
            SetCapturePointType(capturePointScript);


            // Standard and Special get separate income and upgrade rates; with the defaults a
            // Special point earns twice the cash of a Standard one.
            if(capturePointScript.capturePointType == CapturePointScript.CapturePointType.Standard) {
                capturePointScript.cashPerSecond = strdCapturePointCashPerSecond;
                capturePointScript.upgrPerSecond = upgrBonusPerSecondStrd;
            }
            if(capturePointScript.capturePointType == CapturePointScript.CapturePointType.Special) {
                capturePointScript.cashPerSecond = specCapturePointCashPerSecond;
                capturePointScript.upgrPerSecond = upgrBonusPerSecondSpec;
            }
        }
        
    }
    /// <summary>
    /// Nothing is rolled here. Type, owner and savedGuardianSpawnTierLevel come from the loaded
    /// data, so a Guardian point's trap is rebuilt at its saved tier. Colours and turret tint are
    /// then reapplied to match the loaded owner.
    /// </summary>
    public void ReloadSettingsAfterLoadGame() {
         for(int i = 0; i < transform.childCount; i++) {
            CapturePointScript capturePointScript = transform.GetChild(i).GetComponent<CapturePointScript>();
            capturePointScript.nearbyCapturePointVicinityRange = nearbyCapturePointVicinityRange;
            capturePointScript.nearbyVicinityRange = nearbyVicinityRange;
            capturePointScript.captureRange = captureRange;
            capturePointScript.captureTime = captureTime;
            capturePointScript.scanTime = scanTime;

            // Types other than Standard and Special keep whatever cash and upgrade rates they
            // already hold.
            if(capturePointScript.capturePointType == CapturePointScript.CapturePointType.Standard) {
                capturePointScript.cashPerSecond = strdCapturePointCashPerSecond;
                capturePointScript.upgrPerSecond = upgrBonusPerSecondStrd;
            }
            if(capturePointScript.capturePointType == CapturePointScript.CapturePointType.Special) {
                capturePointScript.cashPerSecond = specCapturePointCashPerSecond;
                capturePointScript.upgrPerSecond = upgrBonusPerSecondSpec;
            }
            if(capturePointScript.ownedByFaction == GameController.Faction.Guardian) {
                // A new trap is loaded from Resources, placed on the point and parented to it,
                // then flagged as guarding so its spawner knows it belongs to a capture point.
                capturePointScript.guardianTrap = Instantiate(Resources.Load("RandomEvents/GuardianTrap")) as GameObject;
                capturePointScript.guardianTrap.transform.position = capturePointScript.transform.position;
                capturePointScript.guardianTrap.transform.SetParent(capturePointScript.transform);
                capturePointScript.guardianTrap.GetComponent<UnitSpawn>().isGuardingCapturePoint = true;
                capturePointScript.guardianTrap.GetComponent<UnitSpawn>().spawnTierLevel = capturePointScript.savedGuardianSpawnTierLevel;

            }

            capturePointScript.SetAssetColor();
            capturePointScript.SetBuildTurretTintColor();

            
         }
    }
    /// <summary>
    /// Tutorials pick Special or Standard with equal odds, both neutral and without traps.
    /// Otherwise Random.Range(0,10) yields 0 to 9. A roll of 8 or 9 (20%) makes a Special Guardian
    /// point, 4 to 7 (40%) a Standard Guardian point, and 0 to 3 (40%) a neutral Standard point.
    /// </summary>
    void SetCapturePointType(CapturePointScript capturePointScript) {
        if(LevelData.instance != null && LevelData.instance.gameCategory == LevelData.GameCategory.Tutorial) {
            // The integer overload excludes its upper bound, so this is 0 or 1.
            int tutorialCapPointTypesChance = Random.Range(0, 2);
            if(tutorialCapPointTypesChance == 1) {
                capturePointScript.capturePointType = CapturePointScript.CapturePointType.Special;
                capturePointScript.ownedByFaction = GameController.Faction.Neutral;
                
            }
            else if(tutorialCapPointTypesChance == 0) {
                capturePointScript.capturePointType = CapturePointScript.CapturePointType.Standard;
                capturePointScript.ownedByFaction = GameController.Faction.Neutral;
            }
            // Returning here skips the guardian trap code, so tutorial points never get a trap.
            return;
        }

        int capPointTypesChance = Random.Range(0,10);
        if(capPointTypesChance >= 8) {
            capturePointScript.capturePointType = CapturePointScript.CapturePointType.Special;
            capturePointScript.ownedByFaction = GameController.Faction.Guardian;
            capturePointScript.assetColor = guardianColor;
        }
        else if(capPointTypesChance >= 4) {
            capturePointScript.capturePointType = CapturePointScript.CapturePointType.Standard;
            capturePointScript.ownedByFaction = GameController.Faction.Guardian;        
            capturePointScript.assetColor = guardianColor;    
        }
        else if(capPointTypesChance >= 0) {
            capturePointScript.capturePointType = CapturePointScript.CapturePointType.Standard;
            capturePointScript.ownedByFaction = GameController.Faction.Neutral;        
        }
        if(capturePointScript.ownedByFaction == GameController.Faction.Guardian) {
            capturePointScript.guardianTrap = Instantiate(Resources.Load("RandomEvents/GuardianTrap")) as GameObject;
            capturePointScript.guardianTrap.transform.position = capturePointScript.transform.position;
            capturePointScript.guardianTrap.transform.SetParent(capturePointScript.transform);
            capturePointScript.guardianTrap.GetComponent<UnitSpawn>().isGuardingCapturePoint = true;
            // Special guardian points get tier 3 on Hard or Legend and tier 2 otherwise; without
            // LevelData the trap keeps the tier its prefab already has.
            if(capturePointScript.capturePointType == CapturePointScript.CapturePointType.Special) {
                if(LevelData.instance != null) {
                    if(LevelData.instance.mainDifficulty == LevelData.MainDifficulty.Hard || LevelData.instance.mainDifficulty == LevelData.MainDifficulty.Legend) {
                        capturePointScript.guardianTrap.GetComponent<UnitSpawn>().spawnTierLevel = 3;
                    }
                    else {
                        capturePointScript.guardianTrap.GetComponent<UnitSpawn>().spawnTierLevel = 2;
                    }
                }
            }
            else {
                // Standard guardian points get tier 1 or 2 with equal odds.
                int spawnTierChance = Random.Range(0,2);
                if(spawnTierChance == 0) {
                    capturePointScript.guardianTrap.GetComponent<UnitSpawn>().spawnTierLevel = 1;
                }
                else{
                    capturePointScript.guardianTrap.GetComponent<UnitSpawn>().spawnTierLevel = 2;
                }    
            }        
            
        }
        // Stored on the point so ReloadSettingsAfterLoadGame restores the same tier instead of
        // rolling a new one.
        if(capturePointScript.guardianTrap != null) {
            capturePointScript.savedGuardianSpawnTierLevel = capturePointScript.guardianTrap.GetComponent<UnitSpawn>().spawnTierLevel;
        }
    }
}
