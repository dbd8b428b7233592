/*
 * Tests LanriTo framing through Command and MatchCommand: string and raw byte frames survive
 * toBytes or wrap followed by fromBytes, too short a buffer gives no command, and a broadcast
 * packet's fields read back as big-endian integers. The assembly attribute turns off parallel
 * runs, because the other test classes all share UnityHost's static state.
 */
using LanriTo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The LanriTo frame rules that every online service rests on.
public class FrameTests
{
	[Fact]
	public void StringAndByteCommandsRoundTrip()
	{
		byte[] frame = Command.toBytes("héllo");
		// Eleven bytes in all: 4 + 1 + the six UTF-8 bytes of "héllo", since é takes two.
		Assert.Equal(4 + 1 + 6, frame.Length);
		Command c = Command.fromBytes(frame, frame.Length);
		Assert.True(c.isStringCommand());
		Assert.Equal("héllo", c.getString());

		Command b = Command.fromBytes(Command.wrap(new byte[] { 13, 7 }), 7);
		Assert.True(b.isByteCommand());
		Assert.Equal(new byte[] { 13, 7 }, b.getBytes());
	}

	[Fact]
	public void UnderFourBytesIsNoCommand()
	{
		Assert.Null(Command.fromBytes(new byte[] { 0, 0, 0 }, 3));
	}

	[Fact]
	public void MatchCommandHeaderReadsBackBigEndian()
	{
		byte[] packet = Command.fromBytes(MatchCommand.broadCast("room7", new byte[] { 9, 9 }), 64).getBytes();
		using var reader = new System.IO.BinaryReader(new System.IO.MemoryStream(packet));
		Assert.Equal(2 + 5 + 1, Utils.fromBigEndian(reader.ReadInt32()));
		Assert.Equal(0x2E, reader.ReadByte());
		Assert.Equal(5, Utils.fromBigEndian(reader.ReadInt32()));
		Assert.Equal("room7", System.Text.Encoding.UTF8.GetString(reader.ReadBytes(5)));
		Assert.Equal(new byte[] { 9, 9 }, reader.ReadBytes(2));
	}
}
