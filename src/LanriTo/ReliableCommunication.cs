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
    [NonSerialized]
    public long timeStamp;
    public Packet (byte type, int nr){
      this.type = type;
      this.nr = nr;
    }
  }  

  private const byte ACK = 1, SEND = 2;
  private List<Packet> sent = new List<Packet> ();
  private List<Packet> received = new List<Packet> ();
  private readonly List<int> nonSeq;
  private readonly MatchConnection con;
  private int sendNr = 0,readNr;


  public ReliableCommunication(MatchConnection con){
    this.con = con;
    sendNr = 0;
    readNr = -1;
    nonSeq = new List<int> ();
  }

  public void send(T obj){
    Packet p = new Packet (SEND,sendNr++);
    p.data = obj;
    p.timeStamp = Utils.CurrentTimeMillis();
    sent.Add (p);
    con.send(p);
  }

  private void remove(int nr){
    for (int i = 0; i < sent.Count; i++) {
      Packet p = sent [i];
      if(p.nr == nr){
        sent.RemoveAt (i);
        break;
      }
    }

  }
  private void ack(int nr) {
    Packet p = new Packet (ACK, nr);
    con.send(p);
  }



  public void update() {
    //Check for in order packets
    while(nonSeq.Count>0){
      int next = readNr+1;
      bool found = nonSeq.Contains(next);
      if(found){
        //remove it and increment readNr
        nonSeq.Remove (next);
        readNr = next;
      }else{
        break;
      }
    }
    while (con.Available) {
      Packet p = con.getObject<Packet>(con.Get);
      if(p.type == ACK){
        remove(p.nr);
      }else{
        //Add packet to received
        bool addPacket = false;
        if(p.nr > readNr){
          //Check if in order
          if(p.nr == readNr+1 && !nonSeq.Contains(p.nr)){
            addPacket = true;
            readNr = p.nr;
          }else{
            if(!nonSeq.Contains(p.nr)){
              nonSeq.Add (p.nr);
              addPacket = true;
            }
          }
        }
        if(addPacket){
          received.Add (p);
          received.Sort ((x, y) => x.nr - y.nr);
        }
        ack(p.nr);
      }
    }
    //check for timeout packets and resend
    long ct = Utils.CurrentTimeMillis ();
    foreach (Packet p in sent) {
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
      if (received.Count > 0 && received [0].nr <= readNr) {//held until the gap before it fills
        T r = received [0].data;
        received.RemoveAt (0);
        return r;
      }
      return default(T);
    }



  public void close(){
    con.close ();
  }
}
}
