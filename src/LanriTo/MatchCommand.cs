/*
 * Builds the binary room messages sent over UDP to the match server. Each helper picks an opcode
 * and a payload, and send writes a big-endian length, the opcode, the room name's big-endian
 * length and UTF-8 bytes, and then the payload, before passing the result through Command.wrap.
 */
using System.IO;
using System.Text;

namespace LanriTo{
public class MatchCommand {
  private const byte Join = 0x2C;
  private const byte Leave = 0x2D;
  private const byte Broadcast = 0x2E;
  private const byte Unicast = 0x2F;
  private const byte GetPlayers = 0x31;
  private const byte Ping = 0x32;
  private const byte headerSize = 1;
  public static byte[] join(string roomTicket,string playerName){
    byte[] payload = Encoding.UTF8.GetBytes (playerName);
    return send (Join, roomTicket, payload);
  }
  public static byte[] leave(string roomTicket,string playerName){
    byte[] payload = Encoding.UTF8.GetBytes (playerName);
    return send (Leave, roomTicket, payload);
  }
  public static byte[] ping(string roomTicket){
    // Ping and player-list requests carry a single zero byte as their payload.
    return send (Ping, roomTicket, new byte[headerSize]);
  }
  public static byte[] broadCast(string room,byte[] bytes) {
    return send(Broadcast,room,bytes);
  }
  public static byte[] getPlayers(string room) {  
    return send(GetPlayers,room,new byte[headerSize]);
  }


  public static byte[] send(byte code,string room,byte[] payload){
    MemoryStream stream = new MemoryStream (payload.Length + 1);
    using (BinaryWriter writer = new BinaryWriter(stream)) {
      byte[] roomBytes = Encoding.UTF8.GetBytes (room);
      // packetLen counts the opcode byte, the room bytes and the payload; for room "r1" and a
      // 3-byte payload it is 1 + 2 + 3 = 6.
      int packetLen = payload.Length + roomBytes.Length + headerSize;
      writer.Write (Utils.toBigEndian(packetLen));
      writer.Write (code);
      writer.Write (Utils.toBigEndian(roomBytes.Length));
      writer.Write(roomBytes);
      writer.Write (payload);
    }
    byte[] packet = stream.ToArray ();
    stream.Close ();
    return Command.wrap (packet);
  }

}
}
