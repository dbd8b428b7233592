/*
 * Demo component that joins a two-player sandbox room through LobbyClient and bounces one
 * serialized object between the players. The player whose nick is "desktop" sends the first
 * object. On each receipt a side logs the latency against the other side's timestamp, increments a
 * and sends a new object back, so a grows by one per hop.
 */
using System;
using UnityEngine;
using LanriTo;
public class test : MonoBehaviour,LobbyClient.Callback {
  [Serializable]
  public class SerializeTest {
    public int a;
    public string b;

    public long android,desktop;
  }

  public string nick;
  private ReliableCommunication<SerializeTest> com; 
  public void onConnection(MatchConnection con){
    com = new ReliableCommunication<SerializeTest> (con);
    Debug.Log ("connection received");
    if (nick == "desktop") {
      SerializeTest ts = new SerializeTest ();
      ts.a = 1;
      ts.b = string.Empty;
      sendTest (ts);
    }
  }

  public void onJoin(MatchConnection.Player player){
    Debug.Log ("player "+player.nick+" joined");
  }
  public void onLeave(MatchConnection.Player player){
    Debug.Log ("player "+player.nick+" left");
    com.close ();
  }
  public void onTimeout(MatchConnection.Player player) {
    Debug.Log ("player "+player.nick+" timedout");
    com.close ();
  }
  public void onFailed() {
    Debug.Log ("lobby service failed");
  }

  private void Start() {
    string app = "YOUR_APP_ID";
    string secret = "YOUR_SECRET_KEY";
    LobbyClient lc = gameObject.AddComponent<LobbyClient> ();
    // The region is set right after AddComponent, before LobbyClient's Start reads it.
    lc.setRegion (LanriTo.Backend.Region.Europe);
    lc.publicKey = app;
    lc.secretKey = secret;
    lc.setNick (nick);
    bool sandbox = true;
    lc.requestRoom (2, 50, 5, sandbox, this);
  }

  private void sendTest(SerializeTest t) {
    if (nick == "desktop") {
      t.desktop = Utils.CurrentTimeMillis ();
    } else {
      t.android = Utils.CurrentTimeMillis ();
    }
    com.send (t);
  }
  private void OnApplicationQuit() {
    if (com != null) {
      com.close();
    }
  }
  private void Update() {
    if (Input.GetKey (KeyCode.Escape)) {
      Debug.Log ("exit");
      Application.Quit ();
    }
    if (com == null) {
      return;
    }
    com.update ();
    SerializeTest t = com.get ();
    if (t != null) {
      long ct = Utils.CurrentTimeMillis ();
      // Desktop reads the android stamp and the other side reads the desktop stamp, so the latency
      // compares two devices' clocks.
      long theirTime = (nick == "desktop") ? t.android : t.desktop;
      long latency = ct - theirTime;
      Debug.Log (t.a + " " + t.b + " latency:" + latency + " ms");

      // A received a of 1 goes back as 2, with the sender's nick in b.
      int v = ++t.a;
      string msg = "incremented by " + nick;
      SerializeTest t2 = new SerializeTest ();
      t2.a = v;
      t2.b = msg;
      t2.desktop = t.desktop;
      t2.android = t.android;
      sendTest (t2);
    }
  }
}
