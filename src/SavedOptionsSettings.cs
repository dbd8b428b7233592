/// <summary>
/// Serializable with no fields; no option is stored here.
/// </summary>
[System.Serializable]
public class SavedOptionsSettings {
}
