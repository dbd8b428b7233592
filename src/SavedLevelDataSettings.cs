/// <summary>
/// Holds the difficulty by enum name, as LevelData writes it.
/// </summary>
[System.Serializable]
public class SavedLevelDataSettings {
	public string mainDifficulty;
}
