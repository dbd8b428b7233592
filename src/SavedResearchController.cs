/// <summary>
/// ResearchController's state in a save; tiers are kept by their enum names.
/// </summary>
[System.Serializable]
public class SavedResearchController {
	/// <summary>
	/// Factors kept under the same names ResearchController uses, such as speedImprovementFactor.
	/// </summary>
	public float speedImprovementFactor;
	public float shieldImprovementFactor;
	public float hullImprovementFactor;
	public int visionImprovementFactor;
	public float hullDmgReductionFactor;
	public float shieldDmgRectionFactor;
	/// <summary>
	/// Tier names as strings, for example FusionDrive or Neutronium, which the example sets on
	/// ResearchController.
	/// </summary>
	public string engineMod;
	public string shieldMod;
	public string hullMod;
	public string improvedVision;
	public string improvedScrap;
	public string enhancedBuild;
	public string homingMod;
	public string rapidFireMod;
	public string areaOfEffectMod;
	public string marineTraining;
	public string advancedTurrets;
	public string advancedTurrets2;
	public string improvedHangars;
	public bool showRepairDrones;
	/// <summary>
	/// The bonus the example prints after SetCashAndUpgradeBonus.
	/// </summary>
	public float researchCashUpgrdBonus;
	public float marineAttackBonus;
	public float marineDefenseBonus;
}
