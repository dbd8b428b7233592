/// <summary>
/// Serializable with no fields; a saved entry holds nothing.
/// </summary>
[System.Serializable]
public class SavedEnemyAIController {
}
