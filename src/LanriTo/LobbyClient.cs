/*
 * Finds a lobby server through the backend, opens a TCP session to it, asks for a room and, once
 * the lobby replies with match details, hands a UDP MatchConnection to the caller's Callback.
 * Update drives the steps in order: the lobby list, then the "client:" open message and its "ok",
 * then the "room:" request and its replies, handling one queued command per frame. Once the match
 * connection exists, Update only forwards one join, leave or timeout event per frame to the
 * callback.
 */
using System;
using UnityEngine;
using System.Net.Sockets;

namespace LanriTo{
  public sealed class LobbyClient : MonoBehaviour {
    private const byte CLOSE = 13;
    public string publicKey = string.Empty;
    public string secretKey = string.Empty;
    private string nick = "noname";
    
    private Backend.GetAppInstancesRequest lobbies;
    private Backend.AppInstance lobbyServer;
    private TcpClient tcp;
    private CommandQueue commands;
    private bool openSent;
    private bool roomRequested;
    private bool canRequestRoom;
    private int roomSize,myRank,rankDelta;
    private Callback callback;
    private bool sandbox;
    private Backend.Region region;
    
    private bool connectionEstablished;
    private MatchConnection con;
    
  
  private void Start(){
    // region is read only here, so setRegion has to run before Unity calls Start; later calls do
    // not change the lookup.
    lobbies = new Backend.GetAppInstancesRequest(publicKey,secretKey,region,gameObject);
    tcp = null;
  }
  public void setRegion(Backend.Region region){
    this.region = region;
  }
  private void Update() {
    if (connectionEstablished) {//Pass messages to callback when connection is established
      MatchConnection.PlayerEvent e = con.getEvent();
      if(e == null){
        return;
      }
      switch(e.type){
        case MatchConnection.EventType.JOIN:callback.onJoin(e.player);break;
        case MatchConnection.EventType.LEAVE:callback.onLeave(e.player);break;
        case MatchConnection.EventType.TIMEOUT:callback.onTimeout(e.player);break;
      }
      return;
    }
    // Only the first listed instance is tried; with an empty list the callback gets onFailed and
    // the component removes itself.
    if (tcp == null && lobbies.isDone) {
      var lst = lobbies.get;
      if (lst.Count > 0) {
        Backend.AppInstance ai = lst[0];
        lobbyServer = ai;
        tcp = new TcpClient (lobbyServer.ip, lobbyServer.port);
        commands = new CommandQueue (tcp);
        open (publicKey, sandbox);
      } else { //No lobbies left
        callback.onFailed();
        Destroy(this);
      }
    }
    if (commands == null) {
      return;
    }
    Command cmd = commands.get ();
    if (cmd != null) {
      // roomRequested is checked first, so once the room has been asked for, every reply is
      // handled here rather than by the open handshake.
      if(roomRequested){
        string response = cmd.getString();
        if(response =="ok") {
          commands.readData();
        }else if(response == "quit") {
          callback.onFailed();
          Destroy(this);
        }else if(response == "ping"){
          commands.send("ping:",true);
        }else if(response == "ready"){
          commands.send("ready:true",true);
        }else{//matchmaking credentials received
          // Any other reply is read as host, port and room ticket split on ':', so a middle part
          // "7000" becomes port 7000.
          MatchMaking mm = new MatchMaking(cmd.getString());
          con = mm.connect(nick);
          this.callback.onConnection(con);
          connectionEstablished = true;
        }
      }else if(openSent){
        string response = cmd.getString();
        if(response == "ok") {
            canRequestRoom = true;
            requestRoom ();    
        }else {
          callback.onFailed();
        Destroy(this);
        }
      }
    }
  }

  public void setNick(string nick){
    this.nick = nick;
  }
  /// <summary>
  /// Sends the room request at most once, and only once a callback exists; if the lobby's "ok"
  /// arrives before the public requestRoom, this returns early and the public overload sends the
  /// request when it sees canRequestRoom.
  /// </summary>
  private void requestRoom(){
    if(callback == null){
      Debug.Log("LobbyClient:no callback set");
      return;
    }
    if(roomRequested) return;
    roomRequested = true;
    commands.send("room:" + roomSize+":"+myRank+":"+rankDelta,true);    
  }

  public void requestRoom(int roomSize,int myRank,int rankDelta,bool sandbox,Callback callback){
      this.callback = callback;
      this.roomSize = roomSize;
      this.myRank = myRank;
      this.rankDelta = rankDelta;
      // sandbox reaches the open message only if it is stored before the lobby list arrives, since
      // open reads the field when the TCP connection is made.
      this.sandbox = sandbox;
      if (canRequestRoom) {
        requestRoom ();
      }
  }

  public void open(string app,bool sandbox){
    // A bool converts to "True" or "False", so the message reads like "client:<app>:True".
    string str = "client:" + app+":"+sandbox;
    commands.send(str,true);
    openSent = true;
  }
  private void close(){
    commands.send (new byte[]{CLOSE}, false);
    commands.flush ();
    Destroy(this);
  }
  /// <summary>
  /// Closing the TcpClient here covers every path that destroys the component, including the
  /// failure branches.
  /// </summary>
  private void OnDestroy(){
    if (tcp != null) {
      tcp.Close ();
    }
  }


  public class MatchMaking{
    public readonly string ip;
    public readonly string roomTicket;
    public readonly int port;
    public MatchMaking(string ip,int port,string roomTicket){
      this.ip = ip;
      this.port = port;
      this.roomTicket = roomTicket;
    }
    public MatchMaking(string fromString){
      string[] parts = fromString.Split(new char[]{':'});
      ip = parts[0];
      port = int.Parse(parts[1]);
      roomTicket = parts[2];
    }
    public MatchConnection connect(string playerName){
      UdpClient udp = new UdpClient(ip,port);
      return new MatchConnection(udp,playerName,roomTicket);
    }
  }
  public interface Callback {
    void onConnection(MatchConnection con);
    void onJoin(MatchConnection.Player player);
    void onLeave(MatchConnection.Player player);
    void onTimeout(MatchConnection.Player player);
    void onFailed();
  }
}

}//namespace LanriTo
