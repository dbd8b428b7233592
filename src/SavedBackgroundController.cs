/// <summary>
/// Keeps the background's currentBGIndex in a save.
/// </summary>
[System.Serializable]
public class SavedBackgroundController {
	public int currentBGIndex;
}
