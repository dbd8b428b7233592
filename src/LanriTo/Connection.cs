/*
 * Frames messages for a TCP stream. Each frame is a 4-byte length passed through
 * Utils.toBigEndian, then a one-byte type code (string or raw bytes), then the body, and the
 * length counts the code byte. CommandQeueu writes framed messages to the socket and can start an
 * asynchronous read. The read's callback decodes the received chunk into one Command and queues it
 * under a lock, and get dequeues it on the caller's thread. Each read takes at most 1024 bytes.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace LanriTo
{

	public sealed class Command
	{
		const byte StringCode = 1;
		const byte ByteCode = 2;

		public const int headerSize = 1;
		byte[] b;
		string s;
		byte code;

		public Command(string s)
		{
			code = StringCode;
			this.s = s;
			this.b = null;
		}

		public Command(byte[] b)
		{
			this.code = ByteCode;
			this.s = null;
			this.b = b;
		}

		public bool isStringCommand()
		{
			return code == StringCode;
		}

		public bool isByteCommand()
		{
			return code == ByteCode;
		}

		public string getString()
		{
			return s;
		}

		public byte[] getBytes()
		{
			return b;
		}

		public static byte[] toBytes(string payload)
		{
			byte[] b = System.Text.Encoding.UTF8.GetBytes(payload);
			return toBytes(b, StringCode);
		}

		static byte[] toBytes(byte[] bytes, byte code)
		{
			
			var stream = new MemoryStream();
			using (var writer = new BinaryWriter(stream))
			{

				// For a 5-byte body, the length is 6 and the whole frame is 4 + 1 + 5 = 10 bytes.
				int length = bytes.Length + headerSize;
				writer.Write(Utils.toBigEndian(length));
				writer.Write(code);
				writer.Write(bytes);
				
			}
			byte[] result = stream.ToArray();
			stream.Close();
			
			return result;
		}

		public static byte[] wrap(byte[] bytes)
		{
			return toBytes(bytes, ByteCode);
		}

		public static Command fromBytes(byte[] readBuffer, int bytesRead)
		{
			Command c = null;
			if (bytesRead < 4)
				return c;
			
			var stream = new MemoryStream(readBuffer);
			using (var reader = new BinaryReader(stream))
			{
				int length = Utils.fromBigEndian(reader.ReadInt32());
				// Removes the code byte from the count. For a 10-byte read with a stored length of
				// 6, length becomes 5, which equals 10 - 5, so the frame is accepted.
				length--;
				
				// Rejects lengths past the bytes read. Unknown codes yield null.
				if (length < 0 || length > bytesRead - 5)
					return c;
				byte code = reader.ReadByte();
				byte[] commandBytes = reader.ReadBytes(length);
		  
				if (code == StringCode)
					c = new Command(System.Text.Encoding.UTF8.GetString(commandBytes));
				else if (code == ByteCode)
					c = new Command(commandBytes);

			}
			stream.Close();
			return c;
		}
	}

	public sealed class CommandQeueu
	{
		readonly Queue<Command> queue;
		readonly System.Net.Sockets.TcpClient tcp;
		readonly byte[] readBuffer;

		public CommandQeueu(System.Net.Sockets.TcpClient tcp)
		{
			this.readBuffer = new byte[1024];
			this.tcp = tcp;
			this.queue = new Queue<Command>();
		}

		public void send(byte[] bytes, bool read)
		{
			byte[] wrapped = Command.wrap(bytes);

			tcp.GetStream().Write(wrapped, 0, wrapped.Length);
			tcp.GetStream().Flush();
			// Each send with read true starts exactly one read. Replies to sends with read false
			// are only collected if readData is called.
			if (read)
				readData();

		}

		public void send(string str, bool read)
		{

			byte[] bytes = Command.toBytes(str);
			tcp.GetStream().Write(bytes, 0, bytes.Length);
			tcp.GetStream().Flush();
			if (read)
				readData();
		}

		public void readData()
		{
		      var callback = new AsyncCallback(doRead);
			// The callback runs on another thread, which is why queue access is locked on both
			// sides.
			tcp.GetStream().BeginRead(readBuffer, 0, readBuffer.Length, callback, null);
		}

		public Command get()
		{
			lock (queue)
			{
				if (queue.Count > 0)
					return queue.Dequeue();
				return null;
			}
		}

	      public void flush()
      	      {
		 tcp.GetStream().Flush();
	      }

		void doRead(IAsyncResult r)
		{
			var l = tcp.GetStream().EndRead(r);
			// Only the first frame in the bytes of this read is decoded into a command.
			var c = Command.fromBytes(readBuffer, l);
			if (c != null)
				lock (queue)
				{
					queue.Enqueue(c);
				}

		}
	}
}
