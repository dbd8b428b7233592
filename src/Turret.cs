/*
 * Data-only component holding a faction and a player-built flag.
 */
using UnityEngine;

public class Turret : MonoBehaviour {
	public GameController.Faction faction;
	public bool isBuiltByPlayer;
}
