/*
 * Queues leaderboard calls to a backend service and runs them one at a time from Update, starting
 * a request again when it ends with code 401 while it still has tries left. Each public call
 * builds a query string, enqueues a Backend request signed with the keys from setApp, and returns
 * a handle. The caller polls the handle's isDone, which parses the response once the request has
 * finished, and then reads its properties.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace LanriTo{

public class Leaderboard : MonoBehaviour {
  public enum Type {
    Daily, Weekly, Monthly, Alltime
  }
  private string pkey;
  private string secret;
  private Backend.Request current;
  private Queue<Backend.Request> queue = new Queue<Backend.Request> ();
  
  private void Start(){
    
  }
  /// <summary>
  /// Only one request is in flight at a time: current is cleared once it is done, and the next one
  /// is dequeued on a later frame.
  /// </summary>
  private void Update(){
    if (current != null) {
      if (current.reqDone) {
        if (current.code == 401 && current.tries > 0) {  //expired token
          StartCoroutine (current.execute ());
        } else {
          current = null;
        }
      }
    }else if(queue.Count>0){
      current = queue.Dequeue();
      StartCoroutine(current.execute());
    }
  }
  /// <summary>
  /// Must be called before any request is queued, because each request is given pkey and secret at
  /// the moment it is enqueued.
  /// </summary>
  public void setApp(string publicKey,string secretKey){
    pkey = publicKey;
    secret = secretKey;
  }
  public void addScore(string player,int score,string table){
    string args = "table="+table+"&p=" + Utils.strToHex(player) + "&s=" + score;
    Backend.BackendRequest be = new Backend.BackendRequest();
    queue.Enqueue(be.begin ("service/sql/insert",args,pkey,secret));
  }

  public Scoring get(string player,Type type,string i,string table){
    // The enum prints by name, so Type.Weekly adds "&t=Weekly" to the arguments.
    string args = "table="+table+"&p=" + Utils.strToHex(player) + "&t="+type+"&i="+i;
    Scoring ch = new Scoring();
    ch.req = new Backend.BackendRequest();
    queue.Enqueue(ch.req.begin ("service/sql/get",args,pkey,secret));    
    return ch;
  }
  public Range range(Type type,string i,int start,int limit,string table){
    // start and limit travel as the s and e arguments, and the player name is not sent for a
    // range.
    string args = "table="+table+"&s=" + start + "&e=" + limit + "&i="+i+"&t="+type;
    Range ch = new Range();
    ch.req = new Backend.BackendRequest();
    queue.Enqueue(ch.req.begin ("service/sql/range",args,pkey,secret));
    return ch;
  }
  public NameCheck playerExists(string player,string table){
    string args = "table="+table+"&p=" + Utils.strToHex(player);
    NameCheck nc = new NameCheck(player);
    nc.req = new Backend.BackendRequest();
    queue.Enqueue(nc.req.begin ("service/sql/id",args,pkey,secret));
    return nc;
  }

  public class NameCheck{
    public readonly string player;
    internal Backend.BackendRequest req;
    private bool parsed;
    private bool exists;
    public NameCheck(string player){
      this.player = player;
    }
    public bool isDone{
      get {
        // The first isDone read after completion parses the response, and parsed keeps later reads
        // from parsing it again; bool.Parse accepts "True" or "true" and throws on any other text.
        if(req.isDone && !parsed){
          parse(req.getResponse);
        }
        return req.isDone;
      }
    }
    public bool Exists{
      get {
        return exists;
      }
    }
    private void parse(string str){
      parsed = true;
      this.exists = bool.Parse(str);
    }
  }
  public class Range{
    private List<Scoring> scores;
    internal Backend.BackendRequest req;
    private bool parsed;
    public Range(){
      scores = new List<Scoring>();
    }
    public bool isDone{
      get{
        if(req.isDone && !parsed){
          parse(req.getResponse);
        }
        return req.isDone;
      }
    }
    public List<Scoring> Scores{
      get{
        return scores;
      }
    }
    private void parse(string str){
      parsed = true;
      // The response is a comma-separated list with one entry per score, and each entry is handed
      // to Scoring.parse.
      string[] scores = str.Split(new char[]{','});
      foreach(string s in scores){
        Scoring ch = new Scoring();
        // Entries built here have no request of their own, so their values are read through Rank,
        // Score and Name rather than through isDone.
        this.scores.Add(ch);
        ch.parse(s);
      }
    }
  }
  public class Scoring {
    private bool parsed;
    private int rank,score;
    private string nick;
    internal Backend.BackendRequest req;
    public Scoring(){
      
    }
    public int Rank{
      get{
        return rank;
      }
    }
    public int Score{
      get{
        return score;
      }
    }
    public string Name{
      get{
        return nick;
      }
    }
    public bool isDone{
      get {
        if(req.isDone && !parsed){
          parse(req.getResponse);
        }
        return req.isDone;
      }
    }
    internal void parse(string str){
      parsed = true;
      // An entry is "rank nick score" separated by single spaces, with the nick hex-encoded; "3
      // <hex> 120" gives Rank 3, Score 120 and the decoded nick.
      string[] parts = str.Split(new char[]{' '});
      rank = int.Parse(parts[0]);
      nick = Utils.strFromHex(parts[1]);
      score = int.Parse(parts[2]);
    }
  }
}//class

}//namespace
