/*
 * Encodes and decodes protocol-buffer fields. CodedInputStream reads varints, fixed-width numbers
 * and length-prefixed bytes while tracking its byte position against a limit. ReadMessage narrows
 * that limit to a nested message's length and restores it afterwards. identifier1071 writes the
 * same encodings to a stream, and its static size functions mirror each write byte for byte, so a
 * message can report its size before writing. DataConverters maps between string dictionaries and
 * the wire's lists of key/value messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PlayerIOClient.Internal
{
    /// <summary>
    /// A message in the protocol-buffer wire format. CalculateSize is exactly the number of bytes
    /// Serialize writes for the same sizeCacheId.
    /// </summary>
    interface IMessage
    {
        int CalculateSize(object sizeCacheId);
        void Serialize(CodedOutputStream writer, object sizeCacheId);
        void Deserialize(CodedInputStream reader);
    }

    /// <summary>
    /// The protocol-buffer wire types: the low three bits of every field header.
    /// </summary>
    enum WireType
    {
        Varint = 0,
        Fixed64 = 1,
        LengthDelimited = 2,
        StartGroup = 3,
        EndGroup = 4,
        Fixed32 = 5,
    }

    static class ProtocolErrors
    {
        /// <summary>
        /// A known field arrived with another wire type than the message declares for it.
        /// </summary>
        public class WireTypeException : Exception
        {
            public WireTypeException(int field, string name)
                : base("Unexpected wire type for field " + field + " (" + name + ")")
            {
            }
        }
    }

    /// <summary>
    /// Reads protocol-buffer fields from a stream. A nested message is read within its length, so
    /// ReadHeader stops at the end of the stream or at the end of the enclosing message.
    /// </summary>
    class CodedInputStream
    {
        /// <summary>
        /// position counts the bytes this reader has consumed, and limit is the absolute position
        /// where the current message ends. At the top level limit is long.MaxValue, so only the end
        /// of the stream stops reading there.
        /// </summary>
        private readonly Stream input;
        private long position;
        private long limit = long.MaxValue;

        public CodedInputStream(Stream input)
        {
            this.input = input;
        }

        /// <summary>
        /// Returns false instead of throwing at a clean boundary: at the limit, or when the stream
        /// is empty before a tag starts. This is how Deserialize loops know to stop. The first byte
        /// is read directly so that end of stream can be told apart from a truncated tag;
        /// continuation bytes go through readByte and throw. Example: byte 0x0A gives tag 10, which
        /// is field 1 with wire type 2.
        /// </summary>
        public bool ReadHeader(out int field, out WireType wireType)
        {
            field = 0;
            wireType = WireType.Varint;
            if (position >= limit)
                return false;
            int first = input.ReadByte();
            if (first == -1)
                return false;
            position++;
            uint tag = (uint)readVarint(first);
            field = (int)(tag >> 3);
            wireType = (WireType)(tag & 7);
            // Field number 0 is not valid in the wire format, so a zero tag means corrupt data.
            if (field == 0)
                throw new InvalidDataException("Invalid field number 0");
            return true;
        }

        /// <summary>
        /// Throws instead of returning -1 because it is only used in the middle of a field, where
        /// reaching either the message limit or the end of the stream means truncated input.
        /// </summary>
        private byte readByte()
        {
            if (position >= limit)
                throw new EndOfStreamException("The message ended inside a field");
            int b = input.ReadByte();
            if (b == -1)
                throw new EndOfStreamException("The stream ended inside a field");
            position++;
            return (byte)b;
        }

        /// <summary>
        /// Each byte gives seven bits, least significant first, and a set high bit means more bytes
        /// follow. Example: 0xAC 0x02 gives 0x2C | 2 &lt;&lt; 7 = 300. The loop allows ten bytes
        /// (shifts 0 through 63), and an eleventh continuation throws. When first is given, it
        /// stands for the byte ReadHeader already consumed.
        /// </summary>
        private ulong readVarint(int first = -1)
        {
            ulong result = 0;
            for (int shift = 0; shift < 64; shift += 7)
            {
                int b = (shift == 0 && first != -1) ? first : readByte();
                result |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return result;
            }
            throw new InvalidDataException("Malformed varint");
        }

        /// <summary>
        /// Checks the limit before reading anything. It then loops because Stream.Read may return
        /// fewer bytes than asked, and position advances only once all count bytes have arrived.
        /// </summary>
        private byte[] readRaw(int count)
        {
            if (count < 0 || position + count > limit)
                throw new EndOfStreamException("The message ended inside a field");
            byte[] data = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = input.Read(data, read, count - read);
                if (n <= 0)
                    throw new EndOfStreamException("The stream ended inside a field");
                read += n;
            }
            position += count;
            return data;
        }

        /// <summary>
        /// The narrowing casts keep the low bits, so a ten-byte sign-extended -1 read by ReadInt32
        /// comes back as -1.
        /// </summary>
        public int ReadInt32() { return (int)readVarint(); }
        public long ReadInt64() { return (long)readVarint(); }
        public uint ReadUInt32() { return (uint)readVarint(); }
        public bool ReadBool() { return readVarint() != 0; }
        public float ReadFloat() { return BitConverter.ToSingle(readRaw(4), 0); }
        public double ReadDouble() { return BitConverter.ToDouble(readRaw(8), 0); }
        /// <summary>
        /// Reads the length prefix first, then that many raw bytes; ReadString decodes those bytes
        /// as UTF-8.
        /// </summary>
        public byte[] ReadBytes() { return readRaw((int)readVarint()); }
        public string ReadString() { return Encoding.UTF8.GetString(ReadBytes()); }

        /// <summary>
        /// Narrows limit to the nested message, so its Deserialize loop ends when ReadHeader
        /// reaches that limit. Example: at position 10 with length 5, limit becomes 15 inside. The
        /// readRaw call consumes whatever the message left unread, and then the outer limit
        /// returns, so the caller resumes exactly after the nested bytes.
        /// </summary>
        public T ReadMessage<T>(T message) where T : IMessage
        {
            int length = (int)readVarint();
            long outer = limit;
            if (position + length > outer)
                throw new EndOfStreamException("A nested message is longer than its container");
            limit = position + length;
            message.Deserialize(this);
            readRaw((int)(limit - position));
            limit = outer;
            return message;
        }

        /// <summary>
        /// Consumes a field the message does not know, according to its wire type. Group wire types
        /// throw, since they carry no length prefix to skip by.
        /// </summary>
        public void Skip(int field, WireType wireType)
        {
            switch (wireType)
            {
                case WireType.Varint: readVarint(); break;
                case WireType.Fixed64: readRaw(8); break;
                case WireType.Fixed32: readRaw(4); break;
                case WireType.LengthDelimited: readRaw((int)readVarint()); break;
                default: throw new InvalidDataException("Cannot skip field " + field + " of wire type " + wireType);
            }
        }
    }

    /// <summary>
    /// The low-level protocol-buffer writer under CodedOutputStream, with the sizes that
    /// SizeCalculator adds up.
    /// </summary>
    class identifier1071
    {
        private readonly Stream output;

        private identifier1071(Stream output)
        {
            this.output = output;
        }

        /// <summary>
        /// Writes into the given array; writing past its end throws.
        /// </summary>
        public static identifier1071 CreateInstance(byte[] flatArray)
        {
            // The array length fixes the capacity, and the Compute methods give the size to
            // allocate.
            return new identifier1071(new MemoryStream(flatArray, true));
        }

        public void Flush() { output.Flush(); }

        /// <summary>
        /// Example: field 1 with LengthDelimited gives 1 &lt;&lt; 3 | 2 = 0x0A.
        /// </summary>
        public void WriteTag(int fieldNumber, WireType type) { WriteRawVarint32((uint)(fieldNumber << 3 | (int)type)); }

        public void WriteRawVarint32(uint value) { writeVarint(value); }

        /// <summary>
        /// Writes seven bits per byte, low bits first, and sets the high bit on every byte but the
        /// last; 300 becomes 0xAC 0x02.
        /// </summary>
        private void writeVarint(ulong value)
        {
            while (value > 0x7F)
            {
                output.WriteByte((byte)(value & 0x7F | 0x80));
                value >>= 7;
            }
            output.WriteByte((byte)value);
        }

        private void writeRaw(byte[] data) { output.Write(data, 0, data.Length); }

        // Negative int32 values are sign-extended to ten bytes, as the wire format requires.
        public void WriteInt32NoTag(int value) { writeVarint((ulong)(long)value); }
        public void WriteInt64NoTag(long value) { writeVarint((ulong)value); }
        public void WriteUInt32NoTag(uint value) { writeVarint(value); }
        /// <summary>
        /// Writes one byte, which matches what ComputeBoolSizeNoTag reports.
        /// </summary>
        public void WriteBoolNoTag(bool value) { output.WriteByte(value ? (byte)1 : (byte)0); }
        public void WriteFloatNoTag(float value) { writeRaw(BitConverter.GetBytes(value)); }
        public void WriteDoubleNoTag(double value) { writeRaw(BitConverter.GetBytes(value)); }
        public void WriteStringNoTag(string value) { WriteBytesNoTag(Encoding.UTF8.GetBytes(value)); }

        public void WriteBytesNoTag(byte[] value)
        {
            writeVarint((ulong)value.Length);
            writeRaw(value);
        }

        /// <summary>
        /// Counts seven-bit groups with the same loop shape as writeVarint, so the sizes agree with
        /// the writes. Values 0 through 127 take one byte, and 128 takes two.
        /// </summary>
        private static int computeVarintSize(ulong value)
        {
            int size = 1;
            while (value > 0x7F)
            {
                value >>= 7;
                size++;
            }
            return size;
        }

        /// <summary>
        /// Omits the wire type, because its three bits sit below fieldNumber &lt;&lt; 3 and never
        /// change how many seven-bit groups the tag needs.
        /// </summary>
        public static int ComputeTagSize(int fieldNumber) { return computeVarintSize((uint)(fieldNumber << 3)); }
        /// <summary>
        /// Sign-extends the same way WriteInt32NoTag does, so any negative value counts ten bytes.
        /// </summary>
        public static int ComputeInt32SizeNoTag(int value) { return computeVarintSize((ulong)(long)value); }
        public static int ComputeInt64SizeNoTag(long value) { return computeVarintSize((ulong)value); }
        public static int ComputeUInt32SizeNoTag(uint value) { return computeVarintSize(value); }
        public static int ComputeBoolSizeNoTag(bool value) { return 1; }
        public static int ComputeFloatSizeNoTag(float value) { return 4; }
        public static int ComputeDoubleSizeNoTag(double value) { return 8; }

        /// <summary>
        /// Counts UTF-8 bytes, not characters: "é" is two bytes, giving a one-byte prefix plus two,
        /// 3 in all.
        /// </summary>
        public static int ComputeStringSizeNoTag(string value)
        {
            int length = Encoding.UTF8.GetByteCount(value);
            return computeVarintSize((ulong)length) + length;
        }

        public static int ComputeBytesSizeNoTag(byte[] value)
        {
            return computeVarintSize((ulong)value.Length) + value.Length;
        }
    }

    static class DataConverters
    {
        /// <summary>
        /// A string dictionary as the wire's list of key/value messages; null stays null.
        /// </summary>
        public static List<ApiChannel.Dnet_StringStringMap> Convert(Dictionary<string, string> dictionary)
        {
            if (dictionary == null)
                return null;
            var list = new List<ApiChannel.Dnet_StringStringMap>(dictionary.Count);
            foreach (var pair in dictionary)
                list.Add(new ApiChannel.Dnet_StringStringMap { Key = pair.Key, Value = pair.Value });
            return list;
        }

        /// <summary>
        /// The wire's key/value list as a dictionary; a missing list gives an empty one.
        /// </summary>
        public static Dictionary<string, string> Convert(List<ApiChannel.Dnet_StringStringMap> list)
        {
            var dictionary = new Dictionary<string, string>();
            if (list != null)
                foreach (var pair in list)
                    dictionary[pair.Key ?? ""] = pair.Value;
            return dictionary;
        }
    }
}
