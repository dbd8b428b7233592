/*
 * Holds one player's UDP session in a match room. The constructor sends a join message, asks for
 * the player list and starts a receive loop whose callbacks run off the main thread. Each datagram
 * is decoded into ClientData and is either handled as a server command or queued for the game.
 * Server commands keep the player list current and raise join, leave and timeout events, which the
 * main thread drains through getEvent, while game data is read through Available and Get. Locks on
 * queue, events and players guard the state shared with the receive thread, and running stops both
 * sending and receiving after close.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine;

namespace LanriTo{
public sealed class MatchConnection {
  public enum EventType {JOIN, LEAVE, TIMEOUT};
  public sealed class Player {
    public readonly string id;
    public readonly string nick;
    public Player(string id,string nick) {
      this.id = id;
      this.nick = nick;
    }
    /// <summary>
    /// Players compare by id only, so List.Remove and Contains match an entry even when the nick
    /// differs, as happens on the timeout path.
    /// </summary>
    public override bool Equals(object obj) {
      Player other = obj as Player;
      return other != null && other.id == id;
    }
    public override int GetHashCode() {
      return id == null ? 0 : id.GetHashCode ();
    }

  }
  public class PlayerEvent {
    public readonly EventType type;
    public readonly Player player;
    public PlayerEvent (EventType t, Player p) {
      type = t;
      player = p;
    }
  }

  private readonly UdpClient udp;
  private readonly string room;
  private readonly string playerNick;
  private readonly List<Player> players;
  private volatile bool running = true;
  private readonly Queue<ClientData> queue = new Queue<ClientData> ();
  private readonly Queue<PlayerEvent> events = new Queue<PlayerEvent> ();
  /// <summary>
  /// Objects sent with send(object) and read back with getObject go through this formatter, with
  /// type resolution handed to OwnTypesBinder.
  /// </summary>
  private readonly BinaryFormatter bin = new BinaryFormatter { Binder = new OwnTypesBinder () };

  public MatchConnection (UdpClient udp, string playerNick, string room) {
    this.players = new List<Player> ();
    this.udp = udp;
    this.room = room;
    this.playerNick = playerNick;
    byte[] joinPacket = MatchCommand.join (room,playerNick);
    sendBytes (joinPacket);
    getPlayersFromServer ();
    // The receive loop starts last, after the join and player-list requests have been sent.
    doRead ();
  }
  public bool Available {
    get {
      lock (queue) {
        return queue.Count > 0;
      }
    }
  }
  public ClientData Get {
    get {
      lock (queue) {
        if (queue.Count > 0) {
          return queue.Dequeue ();
        }
        return null;
      }
    }
  }
  public string getNick(string senderId){
    lock (players) {
      foreach (Player p in players) {
        if(p.id == senderId){
          return p.nick;
        }
      }

    }
    // An unknown sender id gives an empty string.
    return string.Empty;
  }

  public void send(object obj){
      //serialize and send
      MemoryStream stream = new MemoryStream ();
      bin.Serialize (stream, obj);
      send(stream.ToArray ());
      stream.Close ();
  }
  public T getObject<T>(ClientData cd){
    return getObject<T> (cd.data);
  }
  /// <summary>
  /// The cast throws InvalidCastException when the data held a type other than T.
  /// </summary>
  public T getObject<T>(byte[] data){
      MemoryStream stream = new MemoryStream (data);
      return (T)bin.Deserialize (stream);
  }
  public void send(byte[] bytes) {
    byte[] packet = MatchCommand.broadCast (room, bytes);
    sendBytes (packet);
  }
  public void send(string str){
    byte[] bytes = Encoding.UTF8.GetBytes (str);
    byte[] packet = MatchCommand.broadCast (room, bytes);
    sendBytes (packet);
  }
  private void sendBytes(byte[] packet) {
    if (!running) {
      return;
    }
    // Each call sends one datagram to the endpoint the UdpClient was created with.
    udp.Send (packet, packet.Length);
  }


  /*allowed for a WebApp and also allows for server cleanup*/
  public void close(){
    if (!running) {
      return;
    }
    //Send leave packet
    byte[] packet = MatchCommand.leave (room,playerNick);
    // The leave packet has to go out before running is cleared, because sendBytes drops every
    // packet once running is false.
    sendBytes (packet);
    running = false;
    Thread.Sleep (100);//wait a little before closing,give time to send packet

    // After Close, the pending receive callback's EndReceive throws and is caught in read, and
    // doRead then stops because running is false.
    udp.Close ();
  }

  public List<Player> getPlayers() {
    // The copy is made under the lock so callers can iterate it while the receive thread changes
    // the list.
    List<Player> copy = new List<Player> ();
    lock (players) {
      foreach (Player p in players) {
        copy.Add (p);
      }
    }
    return copy;
  }

  /*player may not always be up to date,used to force update upon start.
    They are always updated on user events.
  */
  public void getPlayersFromServer(){
    byte[] packet = MatchCommand.getPlayers(room);
    sendBytes (packet);
  }

  private void processServerCommand(ClientData d){
    string str = Encoding.UTF8.GetString (d.data);
    // A ping is answered without returning and then falls through the remaining prefix checks.
    if (str.StartsWith ("ping")) {
      //return ping
      byte[] packet = MatchCommand.ping(room);
      sendBytes (packet);
    }
    //Parse JOIN and LEAVE commands
    if (str.StartsWith ("join:")) {
      processJoinLeave (str, true);
      return;
    }
    if (str.StartsWith ("leave:")) {
      processJoinLeave (str, false);
      return;
    }
    if (str.StartsWith ("[")) {
      processClientsList (str);
      return;
    }
    if (str.StartsWith ("timeout:")) {
      processTimeout(str);
      return;
    }
  }
  public PlayerEvent getEvent(){
    lock (events) {
      if(events.Count > 0){
        return events.Dequeue ();
      }
      return null;
    }
  }
  private void putEvent(PlayerEvent e){
    lock (events) {
      events.Enqueue (e);
    }
  }

  private void processTimeout(string str){
    //timeout:id
    string id = str.Split(new char[]{':'})[1];
    string nick = getNick (id);
    Player p = new Player (id, nick);
    lock (players) {
      players.Remove (p);
    }
    PlayerEvent evt = new PlayerEvent (EventType.TIMEOUT, p);
    putEvent (evt);
  }

  private void processJoinLeave(string str,bool join){
    // "join:n1,id:7" splits into "join:n1" and "id:7", giving nick "n1" and id "7"; a join for an
    // id already known adds nothing but still raises an event.
    string[] parts = str.Split(new char[]{','});
    string nick = parts[0].Split(new char[]{':'})[1];
    string id = parts[1].Split(new char[]{':'})[1];
    Player p = new Player (id, nick);    
    lock (players) {
      if (join) {
        if (!players.Contains (p)){
          players.Add (p);
        }
      } else {
        players.Remove (p);
      }
    }
    EventType evtType = (join) ? EventType.JOIN : EventType.LEAVE;
    PlayerEvent evt = new PlayerEvent (evtType, p);
    putEvent (evt);
  }

  /*sets the players from the server side list
  */
  private void processClientsList(string s){
    lock (players) {
      List<Player> serverPlayers = new List<Player> ();
      string[] parts = s.Split (new char[]{ ','});
      foreach(string str in parts) {
        // Each comma-separated token loses its first and last character before being split on ';',
        // so "[7;n1],[8;n2]" yields ids "7" and "8" with nicks "n1" and "n2".
        string body = str.Substring (1, str.Length - 2);
        string [] fields = body.Split (new char[]{ ';'});
        Player p = new Player (fields [0], fields [1]);
        serverPlayers.Add (p);
        //check join events
        bool join = true;
        foreach (Player known in players) {
          if (known.id == p.id) {
            join = false;
            break;
          }
        }
        if (join) {
          putEvent (new PlayerEvent (EventType.JOIN, p));
        }
      }
      //check leave events
      foreach(Player known in players){
        bool leave = true;
        foreach (Player listed in serverPlayers) {
          if(known.id == listed.id){
            leave = false;
            break;
          }
        }
        if(leave){
          putEvent (new PlayerEvent (EventType.LEAVE, known));
        }
      }
      //sync up
      players.Clear();
      foreach(Player p in serverPlayers){
        players.Add (p);
      }
    }
  }
  private void process(ClientData d) {
    // Datagrams whose sender id is "server" are protocol messages; everything else is game data
    // for Get.
    if (d.senderId == "server") {
      //Server command
      processServerCommand (d);
    } else {
      lock (queue) {
        queue.Enqueue (d);
      }
    }
  }

  private void read(IAsyncResult r) {
    IPEndPoint ep = new IPEndPoint (IPAddress.Any, 0);
    try {
      byte[] packet = udp.EndReceive (r, ref ep);
      ClientData cd = ClientData.fromBytes (packet);
      if (cd != null) {
        process (cd);
      }
    } catch (Exception) {}//closed, the server gone or a malformed packet: a throw here would end the program
    // Re-arming here, outside the try, keeps the loop going after a bad packet; it ends only when
    // doRead sees running cleared.
    doRead ();
  }

  private void doRead() {
    if (!running) {
      return;
    }
    AsyncCallback cb = new AsyncCallback (read);
    udp.BeginReceive (cb, null);
  }

  public sealed class ClientData{
    public readonly string senderId;
    public readonly byte[] data;
    public ClientData(string senderId,byte[] data){
      this.senderId = senderId;
      this.data = data;
    }
    /// <summary>
    /// The layout is two big-endian lengths, sender first and then data, followed by the UTF-8
    /// sender id and the data; sender "server" with 4 data bytes gives 8 + 6 + 4 = 18 bytes.
    /// </summary>
    public byte[] toBytes(){
      byte[] senderIdBytes = Encoding.UTF8.GetBytes (senderId);
      int slen = senderIdBytes.Length;
      int dlen = data.Length;
      int len = 8 + slen + dlen; //4 int
      MemoryStream stream = new MemoryStream (len);
      using (BinaryWriter bw = new BinaryWriter(stream)) {
        bw.Write (Utils.toBigEndian(slen));
        bw.Write (Utils.toBigEndian(dlen));
        bw.Write (senderIdBytes);
        bw.Write (data);
      }
      byte[] b = stream.ToArray ();
      stream.Close ();
      return b;      
    }
    public static ClientData fromBytes(byte[] bytes){
      byte[] senderBytes = null;
      byte[] dataBytes = null;

      MemoryStream stream = new MemoryStream (bytes);
      using (BinaryReader br = new BinaryReader(stream)) {
        int slen = Utils.fromBigEndian(br.ReadInt32 ());
        int dlen = Utils.fromBigEndian(br.ReadInt32 ());
        // ReadBytes returns fewer bytes than asked when the packet is short, while a packet under
        // 8 bytes throws in ReadInt32.
        senderBytes = br.ReadBytes (slen);
        dataBytes = br.ReadBytes (dlen);
      }
      stream.Close();
      string sender = Encoding.UTF8.GetString (senderBytes);
      return new ClientData (sender, dataBytes);
    }
  }
}

}//namespace
