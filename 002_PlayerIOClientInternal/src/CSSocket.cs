/*
 * Lays the transport under the client. CSSocket reads a TCP socket on its own background thread
 * and passes the raw bytes to a subclass. Serializer reads those bytes into Messages and writes
 * Messages in a length-prefixed binary format. WebSocketFraming unwraps web-socket frames and
 * feeds their payloads to a Serializer, and Http collects one HTTP request. Both deserializers and
 * Http keep partial bytes between calls, so each connection needs its own instances. A disconnect,
 * whether from a failed send, a read error or a direct call, runs its work once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace PlayerIOClient.Internal
{
    /// <summary>
    /// The first byte a connection sends picks its protocol. Http is the first byte of an HTTP
    /// request line ('G' of GET), which the agent hands on whole to its HTTP handling.
    /// </summary>
    enum ProtocolType : byte
    {
        Binary = 0,
        WebsocketRfc6544Binary = 1,
        WebsocketV76Base64 = 2,
        Http = (byte)'G',
        Auto = 255,
    }

    interface IDeserializer
    {
        /// <summary>
        /// Called with each received chunk, which may hold part of a message or several;
        /// implementations keep the remainder for the next call.
        /// </summary>
        void Deserialize(byte[] buffer, int start, int count, PlayerIOAgent agent);
    }

    /// <summary>
    /// The TCP socket under a PlayerIOAgent: one receive loop per connection, and a disconnect
    /// that is reported once, whichever side closes.
    /// </summary>
    abstract class CSSocket
    {
        private Socket socket;
        /// <summary>
        /// 0 while open and 1 once closed; an int so that Interlocked.Exchange can flip it once
        /// across threads.
        /// </summary>
        private int disconnected;
        /// <summary>
        /// Sends from different threads take this lock, so two messages' bytes never interleave on
        /// the socket.
        /// </summary>
        private readonly object sendLock = new object();

        public string Identifier { get; private set; }

        /// <summary>
        /// Volatile.Read lets the receive loop see a disconnect made on another thread.
        /// </summary>
        public bool Connected { get { return socket != null && Volatile.Read(ref disconnected) == 0; } }

        /// <summary>
        /// Takes a connected socket and starts reading from it.
        /// </summary>
        public void Attach(Socket connected)
        {
            socket = connected;
            // Turns off Nagle's algorithm, so small messages go out at once instead of waiting to
            // be batched.
            socket.NoDelay = true;
            Identifier = connected.RemoteEndPoint.ToString();
            // A background thread does not keep the process alive on exit.
            new Thread(receiveLoop) { IsBackground = true, Name = "CSSocket " + Identifier }.Start();
        }

        private void receiveLoop()
        {
            // One 8192-byte buffer is reused for every read, so ReceivedBytes must copy whatever
            // it keeps before it returns.
            byte[] buffer = new byte[8192];
            while (Connected)
            {
                int count;
                // A read error counts as zero bytes, and zero means the peer closed, so either
                // case ends the loop.
                try { count = socket.Receive(buffer); }
                catch (Exception) { count = 0; }
                if (count <= 0) break;
                // An exception while handling the bytes, such as malformed data, drops the
                // connection instead of ending the thread without a disconnect.
                try { ReceivedBytes(buffer, 0, count); }
                catch (Exception e)
                {
                    LogWarn("Unhandled exception while receiving from " + Identifier + ", disconnecting.", e);
                    break;
                }
            }
            // Reached on every exit from the loop, including after another thread has already
            // disconnected, which Disconnect then ignores.
            Disconnect();
        }

        public void SendBytes(byte[] bytes)
        {
            SendBytes(bytes, 0, bytes.Length);
        }

        public void SendBytes(byte[] bytes, int start, int count)
        {
            try
            {
                // A failed send disconnects rather than throwing to the caller.
                lock (sendLock) socket.Send(bytes, start, count, SocketFlags.None);
            }
            catch (Exception)
            {
                Disconnect();
            }
        }

        public void Disconnect()
        {
            // Only the first caller sees 0 and goes on. Later calls, from any thread, return at
            // once, so OnDisconnected runs once.
            if (Interlocked.Exchange(ref disconnected, 1) != 0) return;
            // Shutdown may throw on a socket the peer already reset, and that is ignored so Close
            // still runs. Close makes a blocked Receive fail, which ends the receive loop.
            try { socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            socket.Close();
            OnDisconnected();
        }

        public void LogWarn(string message, Exception e)
        {
            Debug.LogWarning(message + " " + e.Message);
        }

        /// <summary>
        /// Runs on the receive thread with the shared buffer, and only count bytes from start are
        /// valid.
        /// </summary>
        public abstract void ReceivedBytes(byte[] buffer, int start, int count);

        /// <summary>
        /// A whole message that the deserializer read from the received bytes.
        /// </summary>
        public abstract void ReceivedMessage(Message message);

        /// <summary>
        /// Runs on whichever thread made the first disconnect.
        /// </summary>
        protected virtual void OnDisconnected() { }
    }

    /// <summary>
    /// A memory stream that messages are written into; the serializer moves back in it to write a
    /// message's length in front of the message.
    /// </summary>
    class PositionalStream : MemoryStream
    {
        /// <summary>
        /// ToArray copies everything written, whatever the stream's Position.
        /// </summary>
        public byte[] GetBytes()
        {
            return ToArray();
        }
    }

    static class ClientNetworking
    {
        /// <summary>
        /// Running totals; Interlocked lets sends on any thread add to them.
        /// </summary>
        private static long bytesSent, messagesSent;

        public static void Sent(int bytes, int messages)
        {
            Interlocked.Add(ref bytesSent, bytes);
            Interlocked.Add(ref messagesSent, messages);
        }
    }

    /// <summary>
    /// The binary message format: a 4-byte length, then the type and the values, each value with a
    /// one-byte type mark. Received bytes are kept until a whole message is in.
    /// </summary>
    class Serializer : IDeserializer
    {
        /// <summary>
        /// A type's index here is its one-byte mark on the wire: an int goes after mark 1 and a
        /// byte array after mark 7. read decodes in the same order, so the two must change
        /// together.
        /// </summary>
        private static readonly Type[] valueTypes = { typeof(string), typeof(int), typeof(uint), typeof(long), typeof(float), typeof(double), typeof(bool), typeof(byte[]) };
        private MemoryStream pending = new MemoryStream();

        public static bool CanSerialize(object value)
        {
            // Needs an exact type match, so null, subtypes and other numeric types such as short
            // are refused.
            return value != null && Array.IndexOf(valueTypes, value.GetType()) >= 0;
        }

        /// <summary>
        /// For example, type "x" with the one int 5 takes 4+1 bytes for the type, 4 for the count,
        /// 1 for the mark and 4 for the value, so the length written is 14.
        /// </summary>
        public void Serialize(Message message, PositionalStream output)
        {
            // BinaryWriter writes little-endian, and leaveOpen true keeps output open if the
            // writer is disposed.
            var writer = new BinaryWriter(output, Encoding.UTF8, true);
            long start = output.Position;
            // Four zero bytes hold the place of the length, which counts the bytes after these
            // four.
            writer.Write(0);
            writeString(writer, message.Type);
            writer.Write(message.Count);
            for (int i = 0; i != message.Count; i++)
            {
                object value = message[i];
                writer.Write((byte)Array.IndexOf(valueTypes, value.GetType()));
                if (value is string) writeString(writer, (string)value);
                else if (value is int) writer.Write((int)value);
                else if (value is uint) writer.Write((uint)value);
                else if (value is long) writer.Write((long)value);
                else if (value is float) writer.Write((float)value);
                else if (value is double) writer.Write((double)value);
                else if (value is bool) writer.Write((bool)value);
                else { writer.Write(((byte[])value).Length); writer.Write((byte[])value); }
            }
            // The flush puts every byte into output before its end position is read.
            writer.Flush();
            long end = output.Position;
            output.Position = start;
            writer.Write((int)(end - start - 4));
            writer.Flush();
            // Leaves the stream at the end, so another message can follow this one.
            output.Position = end;
        }

        /// <summary>
        /// Strings go as a 4-byte byte count and then UTF-8 bytes, not with BinaryWriter's own
        /// 7-bit length prefix.
        /// </summary>
        private static void writeString(BinaryWriter writer, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        private static string readString(BinaryReader reader)
        {
            return Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
        }

        /// <summary>
        /// With 10 bytes pending and a first length of 14, nothing is read and all 10 wait. Once 18
        /// are in, one message is read and none remain.
        /// </summary>
        public void Deserialize(byte[] buffer, int start, int count, PlayerIOAgent agent)
        {
            pending.Write(buffer, start, count);
            // GetBuffer returns the backing array without a copy. It can be longer than the data,
            // so the length comes from pending.Length.
            byte[] data = pending.GetBuffer();
            int length = (int)pending.Length, offset = 0;
            var messages = new List<Message>();
            while (length - offset >= 4)
            {
                int size = BitConverter.ToInt32(data, offset);
                if (size < 0) throw new InvalidDataException("Negative message length");
                if (length - offset - 4 < size) break;
                // Each message is read from its own slice, so reading past its declared size
                // throws instead of running into the next message.
                messages.Add(read(new BinaryReader(new MemoryStream(data, offset + 4, size))));
                offset += 4 + size;
            }
            // The leftover partial bytes move to a fresh stream, so the next chunk is appended
            // after them.
            var rest = new MemoryStream();
            rest.Write(data, offset, length - offset);
            pending = rest;
            // The messages of the chunk are delivered together, in order, after pending holds only
            // the remainder.
            foreach (Message message in messages)
                agent.ReceivedMessage(message);
        }

        private static Message read(BinaryReader reader)
        {
            var message = new Message(readString(reader));
            int count = reader.ReadInt32();
            for (int i = 0; i != count; i++)
            {
                // Marks follow the order of valueTypes, from 0 for a string to 7 for a byte array,
                // and any other mark throws.
                switch (reader.ReadByte())
                {
                    case 0: message.Add(readString(reader)); break;
                    case 1: message.Add(reader.ReadInt32()); break;
                    case 2: message.Add(reader.ReadUInt32()); break;
                    case 3: message.Add(reader.ReadInt64()); break;
                    case 4: message.Add(reader.ReadSingle()); break;
                    case 5: message.Add(reader.ReadDouble()); break;
                    case 6: message.Add(reader.ReadBoolean()); break;
                    case 7: message.Add(reader.ReadBytes(reader.ReadInt32())); break;
                    default: throw new InvalidDataException("Unknown value type in message " + message.Type);
                }
            }
            return message;
        }
    }

    /// <summary>
    /// The web-socket protocols: each frame carries bytes of the binary message format. RFC 6455
    /// frames (a peer's frames masked, this side's not) for WebsocketRfc6544Binary; draft-76 frames
    /// (0x00, the base64 text, 0xFF) for WebsocketV76Base64. Received bytes are kept until a whole
    /// frame is in, and a close frame disconnects.
    /// </summary>
    class WebSocketFraming : IDeserializer
    {
        private readonly ProtocolType protocol;
        private readonly Serializer serializer;
        private MemoryStream pending = new MemoryStream();

        public WebSocketFraming(ProtocolType protocol, Serializer serializer)
        {
            this.protocol = protocol;
            this.serializer = serializer;
        }

        /// <summary>
        /// For example, a 300-byte payload gives 0x82, then 126, then 0x01 0x2C and the 300 bytes;
        /// 70000 bytes take 127 and eight length bytes.
        /// </summary>
        public static byte[] Frame(ProtocolType protocol, byte[] payload)
        {
            var frame = new MemoryStream();
            if (protocol == ProtocolType.WebsocketV76Base64)
            {
                frame.WriteByte(0);
                byte[] text = Encoding.ASCII.GetBytes(Convert.ToBase64String(payload));
                frame.Write(text, 0, text.Length);
                frame.WriteByte(0xFF);
                return frame.ToArray();
            }
            // A final binary frame; the length takes 7 bits, or 16 or 64 bits after 126 or 127.
            frame.WriteByte(0x82);
            if (payload.Length < 126)
                frame.WriteByte((byte)payload.Length);
            else
            {
                int bytes = payload.Length <= ushort.MaxValue ? 2 : 8;
                frame.WriteByte(bytes == 2 ? (byte)126 : (byte)127);
                // Length bytes go most significant first. The cast to long lets the 8-byte case
                // shift by up to 56 bits, which an int shift would wrap.
                for (int i = bytes - 1; i >= 0; i--) frame.WriteByte((byte)((long)payload.Length >> (8 * i)));
            }
            frame.Write(payload, 0, payload.Length);
            return frame.ToArray();
        }

        public void Deserialize(byte[] buffer, int start, int count, PlayerIOAgent agent)
        {
            pending.Write(buffer, start, count);
            // ToArray copies the pending bytes, so the fresh stream below can be filled from this
            // copy.
            byte[] data = pending.ToArray();
            int offset = 0, used;
            bool close;
            byte[] payload;
            // Reads frames until one is incomplete. The Serializer keeps any message split across
            // frames.
            while ((payload = readFrame(data, offset, out used, out close)) != null)
            {
                offset += used;
                if (close)
                {
                    // A close frame ends the reading: no later frame is read, and pending is not
                    // trimmed.
                    agent.Disconnect();
                    return;
                }
                serializer.Deserialize(payload, 0, payload.Length, agent);
            }
            pending = new MemoryStream();
            pending.Write(data, offset, data.Length - offset);
        }

        /// <summary>
        /// The payload of the frame at offset, or null while it is not all in. Control frames
        /// other than close give an empty payload.
        /// </summary>
        private byte[] readFrame(byte[] data, int offset, out int used, out bool close)
        {
            used = 0;
            close = false;
            int available = data.Length - offset;
            if (protocol == ProtocolType.WebsocketV76Base64)
            {
                // Needs the start byte and at least one more before looking for the end.
                if (available < 2) return null;
                close = data[offset] == 0xFF;
                // A leading 0xFF is a one-byte close. Otherwise the frame runs to the next 0xFF,
                // so a start byte, four base64 characters and 0xFF use 6 bytes.
                int end = close ? offset + 1 : Array.IndexOf(data, (byte)0xFF, offset + 1);
                // No end byte yet, so the frame waits for more.
                if (end < 0) return null;
                used = end - offset + 1;
                return close ? new byte[0] : Convert.FromBase64String(Encoding.ASCII.GetString(data, offset + 1, end - offset - 1));
            }
            if (available < 2) return null;
            // Only the opcode, the low four bits, is read from the first byte.
            int opcode = data[offset] & 0x0F;
            bool masked = (data[offset + 1] & 0x80) != 0;
            // A length of 126 or 127 means a 2- or 8-byte length follows, read most significant
            // byte first.
            long length = data[offset + 1] & 0x7F;
            int header = 2;
            if (length >= 126)
            {
                int bytes = length == 126 ? 2 : 8;
                // Returns null until the extended length bytes are in.
                if (available < 2 + bytes) return null;
                length = 0;
                for (int i = 0; i < bytes; i++) length = length << 8 | data[offset + 2 + i];
                header += bytes;
            }
            // The 4-byte mask key, when present, sits right after the length.
            int mask = offset + header;
            if (masked) header += 4;
            // The whole frame must be in: a masked 5-byte payload needs 2 + 4 + 5 = 11 bytes.
            if (available < header + length) return null;
            used = header + (int)length;
            // Opcode 8 is close. Control frames, 8 and above, give no payload but their bytes
            // still count in used.
            close = opcode == 8;
            var payload = new byte[opcode >= 8 ? 0 : length];
            for (int i = 0; i < payload.Length; i++)
                payload[i] = (byte)(data[offset + header + i] ^ (masked ? data[mask + i % 4] : 0));
            return payload;
        }
    }

    /// <summary>
    /// One HTTP request, collected until its headers and body are in. Header names are kept in
    /// lower case.
    /// </summary>
    class Http
    {
        private readonly MemoryStream data = new MemoryStream();

        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();
        public string Method;
        public string Resource;
        public Stream Body;

        /// <summary>
        /// Returns false until the blank line after the headers and the whole body are in. Each
        /// call parses all bytes collected so far again.
        /// </summary>
        public bool AddBytes(byte[] buffer, int start, int count)
        {
            data.Write(buffer, start, count);
            byte[] bytes = data.ToArray();
            int end = indexOf(bytes, Encoding.ASCII.GetBytes("\r\n\r\n"));
            if (end < 0) return false;
            string[] lines = Encoding.UTF8.GetString(bytes, 0, end).Split(new[] { "\r\n" }, StringSplitOptions.None);
            // The request line is split on spaces into method, resource and protocol, and the
            // protocol is not kept; without a resource the resource is "/".
            string[] requestLine = lines[0].Split(' ');
            Method = requestLine[0];
            Resource = requestLine.Length > 1 ? requestLine[1] : "/";
            Headers.Clear();
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                // Lines with no colon, or starting with one, are skipped, and a repeated header
                // keeps its last value.
                if (colon > 0) Headers[lines[i].Substring(0, colon).Trim().ToLowerInvariant()] = lines[i].Substring(colon + 1).Trim();
            }
            string contentLength;
            // A draft-76 upgrade carries its 8 challenge bytes without a Content-Length.
            int bodyLength = Headers.TryGetValue("content-length", out contentLength) ? int.Parse(contentLength) : Headers.ContainsKey("sec-websocket-key1") ? 8 : 0;
            int bodyStart = end + 4;
            if (bytes.Length - bodyStart < bodyLength) return false;
            // Body views the collected bytes from bodyStart; bytes past the body are not part of
            // it.
            Body = new MemoryStream(bytes, bodyStart, bodyLength);
            return true;
        }

        private static int indexOf(byte[] haystack, byte[] needle)
        {
            for (int i = 0; i + needle.Length <= haystack.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }
    }

    class HttpResponse
    {
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();
        /// <summary>
        /// Defaults to an empty plain-text body.
        /// </summary>
        public string ContentType = "text/plain";
        public byte[] Content = new byte[0];
    }
}
