/*
 * Holds a hangar's faction and build timing; the fighter cap is squads times fighters per squad,
 * so 2 squads of 3 give 6.
 */
using UnityEngine;

public class Hangar : MonoBehaviour {
	public GameController.Faction faction;
	public bool isBuiltByPlayer;
	public float oneBuildTime;
	public float originalOneBuildTime;
	public int amountPerSquad = 1;
	public int amountSquads = 1;
	public int maxAmountFighters;

	public void CalculateMaxAmountFighters() {
		maxAmountFighters = amountPerSquad * amountSquads;
	}
}
