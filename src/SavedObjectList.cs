/*
 * Groups every saved kind of object for one scene into its own list, along with the scene's ID and
 * the background state. The lists start empty and are filled by save handlers;
 * ShipUnit.SaveFunction, for one, adds a SavedObject per ship. savedBackgroundController starts
 * null until something assigns it.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Everything saved for one scene; SaveMaster keeps one list per scene build index.
/// </summary>
[Serializable]
public class SavedObjectList {
	public int sceneID;
	public List<SavedObject> savedObjects = new List<SavedObject>();
	public List<SavedBattlestationIcon> savedBattlestationIcons = new List<SavedBattlestationIcon>();
	public List<SavedFighter> savedFighters = new List<SavedFighter>();
	public List<SavedBattlestation> savedBattlestation = new List<SavedBattlestation>();
	public List<SavedCapturePoint> savedCapturePoints = new List<SavedCapturePoint>();
	public List<SavedEnemyAIController> savedEnemyAIControllers = new List<SavedEnemyAIController>();
	public List<SavedDesignedUnit> savedDesignedUnits = new List<SavedDesignedUnit>();
	public List<SavedGlobalTurretSettings> savedGlobalTurretSettings = new List<SavedGlobalTurretSettings>();
	public List<SavedEnvironmentalEvent> savedEnvironmentalEvents = new List<SavedEnvironmentalEvent>();
	public List<SavedResourceEvent> savedResourceEvents = new List<SavedResourceEvent>();
	public List<SavedResearchObject> savedResearchObjects = new List<SavedResearchObject>();
	public SavedBackgroundController savedBackgroundController;

	/// <summary>
	/// There is no parameterless constructor, so each list is made with its scene ID.
	/// </summary>
	public SavedObjectList(int newSceneID) {
		sceneID = newSceneID;
	}
}
