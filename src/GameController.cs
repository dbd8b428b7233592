/*
 * Holds the faction list and the local player's statistics, reached through the static instance
 * set in Awake.
 */
using UnityEngine;

public class GameController : MonoBehaviour {
	public static GameController instance;
	public enum Faction { Neutral, Player, Enemy, Allied, Schillae, Trolgar, Celestial, Wanderer, Unknown, Guardian }
	public PlayerStatistics localPlayerData = new PlayerStatistics();

	void Awake() {
		instance = this;
	}
}
