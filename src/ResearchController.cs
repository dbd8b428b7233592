/*
 * Holds the player's research progress as one enum tier per research track, plus per-tier
 * improvement factors. It turns those tiers into stat changes on every ship in GameUnitsScanner's
 * player ship list. Speed, shield, hull and hangar build times are recomputed from each object's
 * stored original value, with the enum's integer value used as the tier multiplier. Vision, by
 * contrast, is added onto the current radius. Other methods only compute bonus fields kept here.
 * OnLoadGame reapplies the effects after a load, and SaveFunction, hooked to SaveMaster.SaveEvent
 * between Start and OnDestroy, writes the state into the local player's save data.
 */
using UnityEngine;
using LorraNex;

public class ResearchController : MonoBehaviour {

    /// <summary>
    /// Assigned in Awake, so other scripts can rely on it from their Start onward; the Set methods
    /// also read the current tiers through it.
    /// </summary>
    public static ResearchController instance;

    /// <summary>
    /// Fraction of the original max speed added per engine tier; for example, 0.1 at tier 2 gives
    /// +20%.
    /// </summary>
    public float speedImprovementFactor;
    public float shieldImprovementFactor;
    public float hullImprovementFactor;
    /// <summary>
    /// Reveal radius added per vision tier.
    /// </summary>
    public int visionImprovementFactor;
    public float hullDmgReductionFactor;
    public float shieldDmgRectionFactor;

    //Starting state for all is None
    public enum EngineMod
    {
        None,
        SublightDrive,
        FusionDrive,
        IonDrive,
        /// <summary>
        /// Sits one past the last real tier. The engine and vision formulas treat it as the top
        /// tier by subtracting one, while shield and hull skip it entirely.
        /// </summary>
        NewUnit
    }
    public enum ShieldMod
    {
        None,
        ClassI,
        ClassII,
        ClassIII,
        NewUnit
    }
    public enum HullMod
    {
        None,
        Titanium,
        Neutronium,
        Zortrium,
        NewUnit
    }
    public enum ImprovedVision
    {
        None,
        PulseScanner,
        OptronicScanner,
        BattleScanner,
        NewUnit
    }
    public enum ImprovedScrap
    {
        None,
        RefineryMechanics1,
        RefineryMechanics2,
        RefineryMechanics3,
        NewUnit
    }
    public enum EnhancedBuild
    { 
        None,
        ImprovedEngineering,
        EngineeringProficiency,
        EngineeringMastery,
        NewUnit
    }
    /// <summary>
    /// Of this and the tracks below, only MarineTraining and ImprovedHangars are turned into values
    /// by this class; the rest are only stored and saved.
    /// </summary>
    public enum HomingMod
    {
        None,
        MissileTurret,
        MissileBombers,
        PhotonTurret,
        PhotonBombers,
    }
    public enum RapidFireMod
    {
        None,
        PGGatling,
        PDEnergyGatling,
        GatlingDrones,
        EnergyGatlingTurret,
    }
    public enum AreaOfEffectMod
    {
        None,
        DisableEngines,
        DisableTurrets,
        PlasmaEclipse,
        NukeTurret,
    }
    public enum MarineTraining
    {
        None,
        MarineTactics1,
        MarineTactics2,
        MarineTactics3,
        MarineTactics4,
    }
    public enum AdvancedTurrets
    {
        None,
        OrbTurret,
        VulcanTurret,
        FlakTurret,
        MegaLaser,
    }
    public enum AdvancedTurrets2
    {
        None,
        PDRocket,
        IonPlasma,
        MegaPlasma,
        DeathRay,
    }
    public enum ImprovedHangars
    {
        None,  
        BuildTimeReduction1,
        BuildTimeReduction2,
        FighterCaptureRay,
        BomberAmountPerSquadBonus,
    }
    /// <summary>
    /// Member order matters, because the Set methods cast the current member to int as its tier:
    /// None is 0 and the first upgrade is 1.
    /// </summary>
    public EngineMod engineMod;
    public ShieldMod shieldMod;
    public HullMod hullMod;
    public ImprovedVision improvedVision;
    public ImprovedScrap improvedScrap;
    public EnhancedBuild enchancedBuild;

    public HomingMod homingMod;
    public RapidFireMod rapidFireMod;
    public AreaOfEffectMod areaOfEffectMod;
    public MarineTraining marineTraining;
    public AdvancedTurrets advancedTurrets;
    public AdvancedTurrets2 advancedTurrets2;
    public ImprovedHangars improvedHangars;

    public bool showRepairDrones;

    public float researchCashUpgrdBonus;
    public float marineAttackBonus;
    public float marineDefenseBonus;
    /// <summary>
    /// Fraction cut from hangar build time. It is not saved; OnLoadGame rebuilds it from
    /// improvedHangars.
    /// </summary>
    public float hangarBuildTimeReduction;
    /// <summary>
    /// When this is 2, hangars that build one unit per squad are raised to two.
    /// </summary>
    public int bomberHangarsAmountPerSquad;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Removed again in OnDestroy, so a destroyed controller is no longer called when a save
        // happens.
        SaveMaster.SaveEvent += SaveFunction;
        SetCashAndUpgradeBonus();
    }

    /// <summary>
    /// Maps the refinery tier to a flat cash bonus of 0.05, 0.10 or 0.15. None and NewUnit match no
    /// branch and leave the previous value in place.
    /// </summary>
    public void SetCashAndUpgradeBonus()
    {
        if(improvedScrap == ImprovedScrap.RefineryMechanics1)
        {
            researchCashUpgrdBonus = 0.05f;
        }
        else if(improvedScrap == ImprovedScrap.RefineryMechanics2)
        {
            researchCashUpgrdBonus = 0.10f;
        }
        if (improvedScrap == ImprovedScrap.RefineryMechanics3)
        {
            researchCashUpgrdBonus = 0.15f;
        }
    }

    /// <summary>
    /// Each marine tier adds 0.10 attack and 0.08 defence, so MarineTactics3 gives 0.30 and 0.24;
    /// None leaves earlier values unchanged.
    /// </summary>
    public void SetMarineBonus()
    {
        if(marineTraining == MarineTraining.MarineTactics1)
        {
            marineAttackBonus = 0.10f;
            marineDefenseBonus = 0.08f;
        }
        else if(marineTraining == MarineTraining.MarineTactics2)
        {
            marineAttackBonus = 0.20f;
            marineDefenseBonus = 0.16f;
        }
        else if (marineTraining == MarineTraining.MarineTactics3)
        {
            marineAttackBonus = 0.30f;
            marineDefenseBonus = 0.24f;
        }
        else if (marineTraining == MarineTraining.MarineTactics4)
        {
            marineAttackBonus = 0.40f;
            marineDefenseBonus = 0.32f;
        }
    }

    /// <summary>
    /// The build time cut stops rising at 0.2 from BuildTimeReduction2 onward, and only the last
    /// tier also sets two bombers per squad. Every matched branch then pushes the values onto
    /// existing hangars, while None changes nothing.
    /// </summary>
    public void SetImprovedHangarsMod()
    {
        if(improvedHangars == ImprovedHangars.BuildTimeReduction1)
        {
            hangarBuildTimeReduction = 0.1f;
            SetHangarSettingsAllOwnUnits();
        }
        else if (improvedHangars == ImprovedHangars.BuildTimeReduction2)
        {
            hangarBuildTimeReduction = 0.2f;
            SetHangarSettingsAllOwnUnits();
        }
        else if(improvedHangars == ImprovedHangars.FighterCaptureRay)
        {
            hangarBuildTimeReduction = 0.2f;
            SetHangarSettingsAllOwnUnits();
        }
        else if (improvedHangars == ImprovedHangars.BomberAmountPerSquadBonus)
        {
            hangarBuildTimeReduction = 0.2f;
            bomberHangarsAmountPerSquad = 2;
            SetHangarSettingsAllOwnUnits();
        }
        
    }

    public void SetEngineSpeedAllOwnUnits()
    {
        for (int i = 0; i < GameUnitsScanner.instance.playerShipsList.Count; i++ )
        {
            Acceleration engine = GameUnitsScanner.instance.playerShipsList[i].GetComponent<Acceleration>();
            if (instance.engineMod != EngineMod.None)
            {
                if(instance.engineMod != EngineMod.NewUnit)
                {
                    // The boost is computed from the original speed each time, so repeated calls
                    // do not compound. For example, an original of 10 with factor 0.1 at
                    // FusionDrive (2) gives 10 + 10 × 0.2 = 12.
                    engine.maxSpeed = engine.originalMaxSpeed + (engine.originalMaxSpeed * (speedImprovementFactor * (int)instance.engineMod)); 
                }
                else
                {
                    // NewUnit is 4, and 4 − 1 = 3, which gives the same boost as IonDrive.
                    engine.maxSpeed = engine.originalMaxSpeed + (engine.originalMaxSpeed * (speedImprovementFactor * ((int)instance.engineMod - 1)));
                }
            }
        }
    }

    public void SetShieldSettingsAllOwnUnits()
    {
        for(int i = 0; i < GameUnitsScanner.instance.playerShipsList.Count; i++)
        {
            // Both lookups depend on child objects named ShipSprite and Shield existing on every
            // player ship.
            ShipUnit shipUnit = GameUnitsScanner.instance.playerShipsList[i].transform.Find("ShipSprite").GetComponent<ShipUnit>();
            ShieldScript shieldScript = GameUnitsScanner.instance.playerShipsList[i].transform.Find("ShipSprite").Find("Shield").GetComponent<ShieldScript>();
            if (instance.shieldMod != ShieldMod.None && instance.shieldMod != ShieldMod.NewUnit)
            {
                // For example, an original of 100 with factor 0.25 at ClassII (2) gives 150. The
                // same maximum is copied to the shield script so both scripts agree before their
                // bars are redrawn.
                shipUnit.maxShieldAmount = shipUnit.maxShieldAmountOriginal + (shipUnit.maxShieldAmountOriginal*shieldImprovementFactor * (int)instance.shieldMod);
                shieldScript.maxShieldAmount = shipUnit.maxShieldAmount;
                shipUnit.SetUpHealthBars();
                shieldScript.UpdateShieldBar();
            }
        }
    }

    public void SetHullSettingsAllOwnUnits()
    {
        for (int i = 0; i < GameUnitsScanner.instance.playerShipsList.Count; i++)
        {
            ShipUnit shipUnit = GameUnitsScanner.instance.playerShipsList[i].transform.Find("ShipSprite").GetComponent<ShipUnit>();
            // None and NewUnit skip the change, leaving the hull maximum as it is.
            if (instance.hullMod != HullMod.None && instance.hullMod != HullMod.NewUnit) 
            {
                shipUnit.maxHullAmount = shipUnit.maxHullAmountOriginal +(shipUnit.maxHullAmountOriginal * hullImprovementFactor * (int)instance.hullMod);
                shipUnit.SetUpHealthBars();
            }
        }
    }

    public void SetVisionSettingsAllOwnUnits()
    {
        for (int i = 0; i < GameUnitsScanner.instance.playerShipsList.Count; i++)
        {
            Revealer revealer = GameUnitsScanner.instance.playerShipsList[i].GetComponent<Revealer>();
            if (instance.improvedVision != ImprovedVision.None)
            {
                if (instance.improvedVision != ImprovedVision.NewUnit)
                {
                    // This adds one factor to the current radius rather than recomputing from an
                    // original value, so each call stacks another step. NewUnit adds nothing but
                    // still copies the radius into setRevealRadius.
                    revealer.radius += visionImprovementFactor;
                } 
                revealer.setRevealRadius = revealer.radius;
            }
        }
    }

    public void SetHangarSettingsAllOwnUnits()
    {
        for (int i = 0; i < GameUnitsScanner.instance.playerShipsList.Count; i++)
        {
            // Only the first child of each hangar slot is checked, and only when that child
            // carries a Hangar.
            for (int j = 0; j < GameUnitsScanner.instance.playerShipsList[i].transform.Find("ShipSprite").GetComponent<ShipUnit>().hangarSlots.Count; j++)
            {
                if (GameUnitsScanner.instance.playerShipsList[i].transform.Find("ShipSprite").GetComponent<ShipUnit>().hangarSlots[j].transform.childCount > 0 &&
                    GameUnitsScanner.instance.playerShipsList[i].transform.Find("ShipSprite").GetComponent<ShipUnit>().hangarSlots[j].transform.GetChild(0).GetComponent<Hangar>() != null)
                {
                    Hangar hangarScript = GameUnitsScanner.instance.playerShipsList[i].transform.Find("ShipSprite").GetComponent<ShipUnit>().hangarSlots[j].transform.GetChild(0).GetComponent<Hangar>();
                    // The time is derived from the original build time, so reapplying does not
                    // compound; for example, 10 s with a 0.2 cut gives 8 s.
                    hangarScript.oneBuildTime = hangarScript.originalOneBuildTime - (hangarScript.originalOneBuildTime * hangarBuildTimeReduction);
                    // Only single-unit squads are raised, so hangars already at two or more are
                    // untouched and repeated calls stay at two; the maximum fighter count is
                    // recalculated after the change.
                    if(hangarScript.amountPerSquad == 1 && bomberHangarsAmountPerSquad == 2)
                    {
                        hangarScript.amountPerSquad = 2;
                        hangarScript.CalculateMaxAmountFighters();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies the current hangar bonuses to a single hangar, using the same rules as the loop
    /// above.
    /// </summary>
    public void SetHangarSettingsForHangar(Hangar hangarScript)
    {

        hangarScript.oneBuildTime = hangarScript.originalOneBuildTime - (hangarScript.originalOneBuildTime * hangarBuildTimeReduction);
        if (hangarScript.amountPerSquad == 1 && bomberHangarsAmountPerSquad == 2)
        {
            hangarScript.amountPerSquad = 2;
            hangarScript.CalculateMaxAmountFighters();
        }
    }

    /// <summary>
    /// Unlike SetVisionSettingsAllOwnUnits, this adds the whole tier at once. With factor 5 at
    /// OptronicScanner (2) the radius grows by 10, and NewUnit (4) counts as 3.
    /// </summary>
    private void LoadVisionSettingsAllOwnUnits()
    {
        for (int i = 0; i < GameUnitsScanner.instance.playerShipsList.Count; i++)
        {
            Revealer revealer = GameUnitsScanner.instance.playerShipsList[i].GetComponent<Revealer>();
            if (instance.improvedVision != ImprovedVision.None)
            {
                if (instance.improvedVision != ImprovedVision.NewUnit)
                {
                    revealer.radius += visionImprovementFactor * (int)instance.improvedVision;
                }
                else
                    revealer.radius += visionImprovementFactor * ((int)instance.improvedVision - 1);

                revealer.setRevealRadius = revealer.radius;
            }
        }
    }

    public void OnLoadGame()
    {
        //realizing research controller mod effects
        SetEngineSpeedAllOwnUnits();
        // Marine and cash bonuses are recomputed only from their saved tiers, and the hangar call
        // rebuilds both unsaved hangar fields before applying them.
        SetMarineBonus();
        SetCashAndUpgradeBonus();
        LoadVisionSettingsAllOwnUnits();
        SetImprovedHangarsMod();
    }

    void OnDestroy()
    {
        SaveMaster.SaveEvent -= SaveFunction;
    }

    /// <summary>
    /// Enum tiers are stored as member names, so saved data follows the names rather than their
    /// numeric order. Hangar reduction and bombers per squad are left out because
    /// SetImprovedHangarsMod derives them from improvedHangars.
    /// </summary>
    void SaveFunction(System.Object sender, System.EventArgs args)
    {
        SavedResearchController savedState = new SavedResearchController();
        savedState.speedImprovementFactor = speedImprovementFactor;
        savedState.shieldImprovementFactor = shieldImprovementFactor;
        savedState.hullImprovementFactor = hullImprovementFactor;
        savedState.visionImprovementFactor = visionImprovementFactor;
        savedState.hullDmgReductionFactor = hullDmgReductionFactor;
        savedState.shieldDmgRectionFactor = shieldDmgRectionFactor;
        savedState.engineMod = engineMod.ToString();
        savedState.shieldMod = shieldMod.ToString();
        savedState.hullMod = hullMod.ToString();
        savedState.improvedVision = improvedVision.ToString();
        savedState.improvedScrap = improvedScrap.ToString();
        savedState.enhancedBuild = enchancedBuild.ToString();
        savedState.homingMod = homingMod.ToString();
        savedState.rapidFireMod = rapidFireMod.ToString();
        savedState.areaOfEffectMod = areaOfEffectMod.ToString();
        savedState.marineTraining = marineTraining.ToString();
        savedState.advancedTurrets = advancedTurrets.ToString();
        savedState.advancedTurrets2 = advancedTurrets2.ToString();
        savedState.improvedHangars = improvedHangars.ToString();
        savedState.showRepairDrones = showRepairDrones;
        savedState.researchCashUpgrdBonus = researchCashUpgrdBonus;
        savedState.marineAttackBonus = marineAttackBonus;
        savedState.marineDefenseBonus = marineDefenseBonus;
        // Replaces any earlier research state in the local player's save data.
        GameController.instance.localPlayerData.savedResearchController = savedState;
    }
}
