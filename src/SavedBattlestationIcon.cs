/// <summary>
/// Serializable with no fields, so each entry saves as empty.
/// </summary>
[System.Serializable]
public class SavedBattlestationIcon {
}
