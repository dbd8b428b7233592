/// <summary>
/// Serializable with no fields, so nothing of an item is stored.
/// </summary>
[System.Serializable]
public class SavedItem {
}
