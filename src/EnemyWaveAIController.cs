using UnityEngine;

public class EnemyWaveAIController : MonoBehaviour {
	public static EnemyWaveAIController instance;
	public enum JumpHoleState { Open, Closed }
	// Whether the jump hole at each spawn point is open.
	public JumpHoleState spawn1JumpHoleState;
	public JumpHoleState spawn2JumpHoleState;
	public JumpHoleState spawn3JumpHoleState;
	public JumpHoleState spawn4JumpHoleState;
	public JumpHoleState spawn5JumpHoleState;

	void Awake() {
		instance = this;
	}
}
