/// <summary>
/// SavedObjectList keeps a list of these; none carries data.
/// </summary>
[System.Serializable]
public class SavedDesignedUnit {
}
