using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The station's builder: its queue of units and the progress on the one at its head.
/// </summary>
public class BuildTurretScript : MonoBehaviour {
	public enum BuildPhase { Idle, Building, Completed }
	public BuildPhase buildPhase;
	public List<GameObject> unitsToBuildList = new List<GameObject>();
	public int timesSwitched;
	public float buildTimeSpent;
	public Vector3 positionToBuildAt1;
}
