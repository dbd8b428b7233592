/// <summary>
/// GameStats holds one of these; it has no fields.
/// </summary>
[System.Serializable]
public class SavedGameStats {
}
