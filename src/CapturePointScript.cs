/*
 * Holds one capture point's colours, ranges, type, income, owner and guardian trap, and tints
 * sprites to match the owner. SetAssetColor copies the owner's colour into assetColor and applies
 * it to a SpriteRenderer on the same object when there is one. SetBuildTurretTintColor only copies
 * assetColor onto a child named BuildTurret, so that child shows the owner's colour only after
 * SetAssetColor has run.
 */
using UnityEngine;

/// <summary>
/// One capture point; CapturePointsController hands it its colours, ranges, type and owner.
/// </summary>
public class CapturePointScript : MonoBehaviour {
	public Color assetColor;
	public Color neutralColor;
	public Color playerColor;
	public Color enemyColor;
	public Color schillaeColor;
	public Color trolgarColor;
	public Color celestialColor;
	public Color wandererColor;
	public Color unknownColor;
	public Color guardianColor;

	public float nearbyCapturePointVicinityRange;
	public float nearbyVicinityRange;
	public float captureRange;
	public float captureTime;
	public float scanTime;

	public enum CapturePointType { Standard, Special }
	public CapturePointType capturePointType;
	public float cashPerSecond;
	public float upgrPerSecond;
	public GameController.Faction ownedByFaction;

	public GameObject guardianTrap;
	/// <summary>
	/// The example prints this only for points that have a guardianTrap.
	/// </summary>
	public int savedGuardianSpawnTierLevel;

	/// <summary>
	/// Takes the owner's colour and tints the point's sprite with it. Allied has no colour here,
	/// so it keeps the current one.
	/// </summary>
	public void SetAssetColor() {
		switch (ownedByFaction) {
			case GameController.Faction.Neutral: assetColor = neutralColor; break;
			case GameController.Faction.Player: assetColor = playerColor; break;
			case GameController.Faction.Enemy: assetColor = enemyColor; break;
			case GameController.Faction.Schillae: assetColor = schillaeColor; break;
			case GameController.Faction.Trolgar: assetColor = trolgarColor; break;
			case GameController.Faction.Celestial: assetColor = celestialColor; break;
			case GameController.Faction.Wanderer: assetColor = wandererColor; break;
			case GameController.Faction.Unknown: assetColor = unknownColor; break;
			case GameController.Faction.Guardian: assetColor = guardianColor; break;
		}
		if (GetComponent<SpriteRenderer>() != null) {
			GetComponent<SpriteRenderer>().color = assetColor;
		}
	}

	public void SetBuildTurretTintColor() {
		Transform buildTurret = transform.Find("BuildTurret");
		// Either lookup may come up empty: without a BuildTurret child, or without a
		// SpriteRenderer on it, nothing is tinted.
		if (buildTurret != null && buildTurret.GetComponent<SpriteRenderer>() != null) {
			buildTurret.GetComponent<SpriteRenderer>().color = assetColor;
		}
	}
}
