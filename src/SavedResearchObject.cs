/// <summary>
/// Serializable with no fields; each entry is empty.
/// </summary>
[System.Serializable]
public class SavedResearchObject {
}
