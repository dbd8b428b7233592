/*
 * Adds ordered, acknowledged delivery of objects of type T on top of a MatchConnection broadcast.
 * send numbers each packet and keeps it until enough players have acked it. update, which the
 * owner has to call regularly, reads incoming packets, acks every data packet, records gaps per
 * sender and resends anything unacked for more than a second. get then returns received data in
 * number order once no gap comes before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanriTo{
public sealed class ReliableCommunication<T> {
  [Serializable]
  internal class Packet {
    public byte type;
    public int nr;
    public T data;
    public string from, to;//the sender's key; an ACK's to is the key of the packet's sender
    [NonSerialized]
    public long timeStamp;
    /// <summary>
    /// Deserialized packets come back with acks and timeStamp at their defaults, since the
    /// formatter skips non-serialized fields; only packets held in sent use them.
    /// </summary>
    [NonSerialized]
    public HashSet<string> acks = new HashSet<string> ();
    public Packet (byte type, int nr){
      this.type = type;
      this.nr = nr;
    }
  }  

  private const byte ACK = 1, SEND = 2;
  private List<Packet> sent = new List<Packet> ();
  private List<Packet> received = new List<Packet> ();
  private readonly Dictionary<string,List<int>> nonSeq;//per sender, as each numbers its own packets
  private readonly MatchConnection con;
  private int sendNr = 0;
  private readonly Dictionary<string,int> readNr;
  /// <summary>
  /// A random 32-hex-digit id marks this instance's packets and picks out the ACKs meant for it.
  /// </summary>
  private readonly string key = Guid.NewGuid ().ToString ("N");


  public ReliableCommunication(MatchConnection con){
    this.con = con;
    sendNr = 0;
    readNr = new Dictionary<string,int> ();
    nonSeq = new Dictionary<string,List<int>> ();
  }

  public void send(T obj){
    Packet p = new Packet (SEND,sendNr++);
    p.data = obj;
    p.from = key;
    p.timeStamp = Utils.CurrentTimeMillis();
    sent.Add (p);
    con.send(p);
  }

  private void remove(int nr,string from){
    for (int i = 0; i < sent.Count; i++) {
      Packet p = sent [i];
      if(p.nr == nr){
        p.acks.Add (from);
        // With three players a packet needs acks from two distinct keys; the HashSet keeps
        // repeated acks from one peer from counting twice.
        if (p.acks.Count >= con.getPlayers ().Count - 1) {//acked by every other player
          sent.RemoveAt (i);
        }
        break;
      }
    }

  }
  private void ack(int nr,string to) {
    Packet p = new Packet (ACK, nr);
    p.from = key;
    p.to = to;
    con.send(p);
  }



  public void update() {
    //Check for in order packets
    foreach (string from in nonSeq.Keys) {
      // Moves readNr over numbers that arrived early: with readNr 0 and packets 1 and 2 held,
      // readNr becomes 2.
      while(nonSeq[from].Count>0){
        int next = readNr[from]+1;
        bool found = nonSeq[from].Contains(next);
        if(found){
          //remove it and increment readNr
          nonSeq[from].Remove (next);
          readNr[from] = next;
        }else{
          break;
        }
      }
    }
    while (con.Available) {
      Packet p = con.getObject<Packet>(con.Get);
      if(p.type == ACK){
        if (p.to == key) {
          remove(p.nr, p.from);
        }
      }else{
        if (!readNr.ContainsKey (p.from)) {
          readNr [p.from] = -1;
          nonSeq [p.from] = new List<int> ();
        }
        //Add packet to received
        bool addPacket = false;
        // Numbers at or below readNr, or already held, are duplicates and are not stored again,
        // but the ACK below is still sent, so a sender whose earlier ACK was lost stops resending.
        if(p.nr > readNr[p.from]){
          //Check if in order
          if(p.nr == readNr[p.from]+1 && !nonSeq[p.from].Contains(p.nr)){
            addPacket = true;
            readNr[p.from] = p.nr;
          }else{
            if(!nonSeq[p.from].Contains(p.nr)){
              nonSeq[p.from].Add (p.nr);
              addPacket = true;
            }
          }
        }
        if(addPacket){
          received.Add (p);
          received.Sort ((x, y) => x.nr - y.nr);
        }
        ack(p.nr, p.from);
      }
    }
    //check for timeout packets and resend
    long ct = Utils.CurrentTimeMillis ();
    foreach (Packet p in sent) {
      // Unacked packets go out again each second with the same number until remove drops them.
      if((ct-p.timeStamp)>1000){
        p.timeStamp = ct;
        con.send(p);
      }
    }


  }

    public List<MatchConnection.Player> getPlayers(){
      return con.getPlayers ();
    }

    public T get(){
      foreach (Packet p in received) {
        if (p.nr <= readNr [p.from]) {//held until the gap before it in its sender's packets fills
          received.Remove (p);
          return p.data;
        }
      }
      return default(T);
    }



  public void close(){
    con.close ();
  }
}
}
