/*
 * Demo that adds a Bugmetrics component and sends one report at start, tagged with the device's
 * unique identifier, a game name, a version and a payload.
 */
using UnityEngine;
using LanriTo;
public class testBugmetrics : MonoBehaviour {
  private void Start(){
    Bugmetrics bm = gameObject.AddComponent<Bugmetrics> ();
    string userAccount = "myDeviceId1";
    userAccount = SystemInfo.deviceUniqueIdentifier;//free to user to choose this value
    string gameName = "sectorwar";
    string version = "unity_0.1";
    string payLoad = "<data/>";
    bm.send(userAccount,gameName,version,payLoad);
  }
  private void Update(){
  }
}
