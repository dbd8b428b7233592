/// <summary>
/// SavedObjectList lists these, but each holds no data.
/// </summary>
[System.Serializable]
public class SavedResourceEvent {
}
