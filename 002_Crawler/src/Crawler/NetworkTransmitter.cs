using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Crawler
{
	/// <summary>
	/// Writes and reads one object at a time over a stream. Each object is sent as a four byte
	/// length followed by its BinaryFormatter image, so a closed connection shows as an
	/// EndOfStreamException (an IOException) at the start of the next read.
	/// </summary>
	public class NetworkTransmitter
	{
		private BinaryFormatter formatter = new BinaryFormatter();

		public void Serialize(Stream stream, object obj)
		{
			MemoryStream buffer = new MemoryStream();
			formatter.Serialize(buffer, obj);
			byte[] frame = new byte[4 + buffer.Length];
			BitConverter.GetBytes((int)buffer.Length).CopyTo(frame, 0);
			buffer.ToArray().CopyTo(frame, 4);
			stream.Write(frame, 0, frame.Length);
			stream.Flush();
		}

		public object Deserialize(Stream stream)
		{
			int length = BitConverter.ToInt32(Read(stream, 4), 0);
			return formatter.Deserialize(new MemoryStream(Read(stream, length)));
		}

		private static byte[] Read(Stream stream, int count)
		{
			byte[] data = new byte[count];
			for (int offset = 0; offset < count; )
			{
				int read = stream.Read(data, offset, count - offset);
				if (read <= 0)
					throw new EndOfStreamException("The connection was closed by the remote party.");
				offset += read;
			}
			return data;
		}
	}

	/// <summary>
	/// Control messages exchanged between network components, as opposed to payload items.
	/// </summary>
	[Serializable]
	public class TransmissionMessage
	{
	}

	/// <summary>
	/// The first object on a connection: identifies the connection and announces where replies go.
	/// </summary>
	[Serializable]
	public class WelcomeMessage : TransmissionMessage
	{
		private Guid connectionIdentifier;
		private Uri replyAddress;

		public Guid ConnectionIdentifier
		{
			get { return connectionIdentifier; }
			set { connectionIdentifier = value; }
		}

		public Uri ReplyAddress
		{
			get { return replyAddress; }
			set { replyAddress = value; }
		}
	}
}
