/*
 * Keeps the level's category, difficulty, collected scrap and map sector info, with a static
 * instance set in Awake. CreateLevelDataSettings replaces savedLevelDataSettings with a new object
 * that holds only the difficulty's name, so any earlier settings object is dropped.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelData : MonoBehaviour {
	public static LevelData instance;
	public enum GameCategory { Skirmish, Tutorial }
	public enum MainDifficulty { Normal, Hard, Legend }
	public GameCategory gameCategory;
	public MainDifficulty mainDifficulty;
	public int scrapCollected;
	public List<SavedMapSectorInfo> savedMapSectorInfoList = new List<SavedMapSectorInfo>();
	public SavedLevelDataSettings savedLevelDataSettings;

	void Awake() {
		instance = this;
	}

	public void CreateLevelDataSettings() {
		savedLevelDataSettings = new SavedLevelDataSettings();
		// Kept by name, as SaveMaster.GetDifficultyFromSavedLevelData reads it back.
		savedLevelDataSettings.mainDifficulty = mainDifficulty.ToString();
	}
}
