using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace LanriTo{
/// <summary>
/// Frames outgoing commands on one TcpClient and collects incoming frames into a queue. The read
/// callbacks run on a thread-pool thread, so the queue is shared with get() callers on another
/// thread.
/// </summary>
public sealed class CommandQueue{
  private readonly Queue<Command> queue;
  private readonly TcpClient tcp;
  private readonly byte[] readBuffer;
  private readonly List<byte> pending = new List<byte> ();
  private bool reading;
  public CommandQueue (TcpClient tcp){
    readBuffer = new byte[1024];
    this.tcp = tcp;
    queue = new Queue<Command> ();
  }

  public void send(byte[] bytes,bool read){
    byte[] data = Command.wrap(bytes);
    tcp.GetStream().Write(data,0,data.Length);
    tcp.GetStream().Flush();
    if(read) readData();
  }

  public void send(string str,bool read) {
    byte[] data = Command.toBytes (str);
    tcp.GetStream ().Write (data, 0, data.Length);
    tcp.GetStream ().Flush ();
    if(read) readData();
  }
  public void readData(){
    if (reading) return;//one read at a time: once started, doRead keeps reading
    reading = true;
    AsyncCallback cb = new AsyncCallback (doRead);
    tcp.GetStream ().BeginRead (readBuffer, 0, readBuffer.Length, cb, null);  
  }
  public Command get() {
    // Locked because doRead enqueues from the read callback's thread.
    lock (queue) {
      if (queue.Count > 0) {
        return queue.Dequeue ();
      }
      return null;
    }
  }
  public void flush(){
    tcp.GetStream ().Flush ();
  }

  private void doRead (IAsyncResult r) {
    int n;
    try {
      n = tcp.GetStream ().EndRead (r);
    } catch (Exception) {//lobby gone: an exception here would end the program
      return;
    }
    if (n == 0) return;//closed by the lobby
    //a read may hold several frames or part of one: each whole frame is queued, the rest waits for more bytes
    pending.AddRange (new ArraySegment<byte> (readBuffer, 0, n));
    while (pending.Count >= 4) {
      // Copies the whole pending buffer on every pass, so a read that holds many frames costs one
      // copy per frame.
      byte[] bytes = pending.ToArray ();
      // The first four bytes hold the body length and do not count themselves: a prefix of 10
      // means a 14-byte frame.
      int len = 4 + Utils.fromBigEndian (BitConverter.ToInt32 (bytes, 0));
      // A partial frame stays in pending until later reads complete it.
      if (bytes.Length < len) break;
      pending.RemoveRange (0, len);
      Command cmd = Command.fromBytes (bytes, len);
      if (cmd != null) {
        lock (queue) {
          queue.Enqueue (cmd);
        }
      }
    }
    try {
      tcp.GetStream ().BeginRead (readBuffer, 0, readBuffer.Length, new AsyncCallback (doRead), null);
    } catch (Exception) {}//closed meanwhile
  }

}//class CommandQueue

}//namespace LanriTo
