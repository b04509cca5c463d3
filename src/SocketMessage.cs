using ProtoBuf;
using System.IO;
using System.Runtime.InteropServices;
using System;
using System.IO.Compression;

/// <summary>
/// Wire frame: a varint length, then one flag byte (bit7 compressed, bits 6-5 group, bits 4-0
/// command), then the payload. The length counts the flag byte plus the payload.
/// </summary>
public class SocketMessage{

	public const int COMPRESS_MASK_FLAG = 0x80; // & 1000 0000 : 1 0000000 : 1mskComm
	public const int GROUP_MASK_FLAG    = 0x60; // & 0110 0000 : 1 00mskGrp 00000
	public const int COMMAND_MASK_FLAG  = 0x1f; // & 0001 1111 : 1 000mskCmd
	public const int COMPRESS_THRESHOLE = 6144; // If message length (byte[]) is longer than this threshole, compress before sending

	private int _groupId;
	private int _command;
	private byte[] _buffer;

	// Getter, Setter
	public int groupId {
		get {
			return _groupId;
		} set {
			_groupId = value;
		}
	}
	public int command {
		get {
			return _command;
		} set {
			_command = value;
		}
	}
	public byte[] buffer {
		get {
			return _buffer;
		} set {
			_buffer = value;
		}
	}

	/// <summary>
	/// Write Rawbyte of flags in the previous step
	/// </summary>
	/// <param name="groupId">Flags [ bit3 | bit2 | bit1 | bit0] group id value must less than 4</param>
	/// <param name="command">Flags [ bit4 | bit3 | bit2 | bit1 | bit0] command id value must less than 32</param>
	/// <returns>Raw byte for Data length and flags as described in protocol design specification</returns>
	public static byte[] ToArray(int groupId, int command) {
		int headerflags = command;
		// The group is shifted into bits 6-5 and masked, so only groups 0 to 3 survive. The
		// command is added unmasked, so it must stay below 32 or it spills into the group bits.
		// Example: group 1, command 3 gives 0x20 + 3 = 0x23.
		headerflags += (groupId << 5) & GROUP_MASK_FLAG;
		// From flags to header message
		using(MemoryStream stream = new MemoryStream()) {
			// Group 0 with command 0 makes flags 0, and only the single length byte 0x00 is
			// written, with no flag byte. Any other flags give the two bytes [0x01][flags].
			if(headerflags == 0) {
				// n = 0 : The message bundle length
				SocketMessage.writeRawVarint32(stream, 0);
			} else {
				// n = 1 : The message bundle length byte[] = [   ][Header]
				SocketMessage.writeRawVarint32(stream, 1);
				// Write the header flags
				// NOTE: MemoryStream.wrtieRawVarint32() and Stream.WriteByte() should be used in carefully.
				// Everytime these functions are getting called, the length of the Stream (MemoryStream) will be changed, Be noticed
				stream.WriteByte((byte)headerflags); // In Range(0x00, 0x7f), byte order and base64 is the same.
			}
			return stream.ToArray();
		}
	}

	/// <summary>
	/// Write Rawbyte of flags in the previous step
	/// The length of the message bundle
	/// Data Length and Flags as similiar in base64 encryption [00000000][11111111] -> [000000][001111][11111100]
	/// </summary>
	/// <param name="groupId">Flags [ bit3 | bit2 | bit1 | bit0] group id value must less than 4</param>
	/// <param name="command">Flags [ bit4 | bit3 | bit2 | bit1 | bit0] command id value must less than 32</param>
	/// <returns>Raw byte for Data length and flags as described in protocol design specification</returns>
	public static byte[] ToArray<T>(int groupId, int command, T data) {
        // From group and command to mask flag
        int headerflags = command;
		headerflags += (groupId << 5) & GROUP_MASK_FLAG;
        // Serialize proto bytes in a substream
        using(MemoryStream substream = new MemoryStream()) {
			using(MemoryStream mainstream = new MemoryStream()) {
				MultiplayerManager.Instance.serializer.Serialize(substream, data);
				// Manually write data length and flags
				// From flags to header message
				SocketMessage.writeRawVarint32(mainstream, (int)substream.Length + sizeof(byte));
				mainstream.WriteByte((byte)headerflags); // In Range(0x00, 0x7f), byte order and base64 is the same.
                // From substream to mainstream
                substream.WriteTo(mainstream);
                return mainstream.ToArray();
			}
		}
	}

	/// <summary>
	/// Copy from ProtoBuf.ProtoWriter() for internal writes
	/// </summary>
	/// <param name="stream">Stream where to write</param>
	/// <param name="value">The value to write</param>
	private static void writeRawVarint32(MemoryStream stream, int value) {
		// Writes seven bits per byte, lowest first, with the high bit set on every byte but the
		// last. Example: 300 is written as 0xAC 0x02.
		while (true) {
            if ((value & ~0x7F) == 0)
            {
                stream.WriteByte((byte)value);
                return;
            } else {
                // Here 0x80 is the varint continuation bit. It only shares its value with the
                // compression flag.
                stream.WriteByte((byte)((value & 0x7F) | COMPRESS_MASK_FLAG));
				value >>= 7;
			}
		}
	}

	/// <summary>
	/// Defragmentating the message
	/// </summary>
	/// <param name="substream"></param>
	/// <returns></returns>
	public static SocketMessage decode(int flag){
		// Destructure the one binary header in to binary headers for a group and a command
		// header contains three which are masked flags and a actual command
		SocketMessage smsg = new SocketMessage(); // Socket Network Response Message Handler
		// Example: flag 0xA3 decodes to group 1, command 3, and bit7 set means compressed.
		int groupId = (flag & GROUP_MASK_FLAG) >> 5; // [bit6 | bit5] = [bit1 | bit0]
		int command = flag & COMMAND_MASK_FLAG;	// [bit4 | bit3 | bit2 | bit1 | bit0]
		smsg.groupId = groupId;
		smsg.command = command;
		return smsg;
	}

	/// <summary>
	/// Defragmentating the message
	/// </summary>
	/// <param name="buffer"></param>
	/// <returns></returns>
	public static SocketMessage decode(int flag, byte[] buffer){
		// Fragmentation of the message
		SocketMessage smsg = decode (flag); // Socket Network Response Message Handler
		// Only bit7 decides decompression. Otherwise the same array is stored as is.
		bool isMsgCompressed = (flag & COMPRESS_MASK_FLAG) != 0; // [bit7] = [bit0]
		if (isMsgCompressed) { // The message is gzip-compressed?
			smsg.buffer = Decompress(buffer);
		} else {
			smsg.buffer = buffer;
		}
		return smsg;
	}

	/// <summary>
	/// Unzip binary array
	/// </summary>
	private static byte[] Decompress(byte[] data) {
		using (MemoryStream memoryStream = new MemoryStream(data)) {
			using (GZipStream gzip = new GZipStream(memoryStream, CompressionMode.Decompress)) {
				using (MemoryStream output = new MemoryStream()) {
					byte[] chunk = new byte[4096];
					int read;
					// The unpacked size is not known in advance, so the loop reads 4096-byte
					// chunks until Read returns 0.
					while ((read = gzip.Read(chunk, 0, chunk.Length)) > 0) {
						output.Write(chunk, 0, read);
					}
					return output.ToArray();
				}
			}
		}
	}
}
