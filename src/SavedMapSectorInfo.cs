/// <summary>
/// LevelData keeps a list of these; none holds a field.
/// </summary>
[System.Serializable]
public class SavedMapSectorInfo {
}
