using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace LanriTo{
public sealed class CommandQueue{
  private readonly Queue<Command> queue;
  private readonly TcpClient tcp;
  private readonly byte[] readBuffer;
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
    AsyncCallback cb = new AsyncCallback (doRead);
    tcp.GetStream ().BeginRead (readBuffer, 0, readBuffer.Length, cb, null);  
  }
  public Command get() {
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
    Command cmd = Command.fromBytes (readBuffer, n);
    if (cmd != null) {
      lock (queue) {
        queue.Enqueue (cmd);
      }
    }
  }

}//class CommandQueue

}//namespace LanriTo
