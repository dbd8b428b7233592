/// <summary>
/// SavedObjectList lists these, though each is an empty entry.
/// </summary>
[System.Serializable]
public class SavedGlobalTurretSettings {
}
