/// <summary>
/// SavedObjectList keeps a list of these; each carries no data.
/// </summary>
[System.Serializable]
public class SavedFighter {
}
