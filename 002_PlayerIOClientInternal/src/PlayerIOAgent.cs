/*
 * A socket base class that runs the wire protocol for one connection. The connection starts in
 * Auto, where the first received byte picks plain binary, one of two websocket framings, or HTTP.
 * An HTTP request is accumulated until complete. It is then either upgraded with a websocket
 * handshake, or answered once through GetHttpReply and closed. Once a protocol is chosen, incoming
 * bytes go to the deserializer, and outgoing messages go through the shared Serializer, wrapped in
 * websocket frames where needed. Subclasses learn of automatic choices through
 * OnAutoProtocolSelection and supply plain HTTP replies through GetHttpReply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.Security.Cryptography;
using System.IO;
using System.Globalization;

namespace PlayerIOClient.Internal
{
    internal abstract class PlayerIOAgent : CSSocket
    {
        /// <summary>
        /// Set by setProtocol: the serializer itself for binary, or a WebSocketFraming wrapped
        /// around it. It stays null while the protocol is Auto.
        /// </summary>
        private IDeserializer deserializer;

        /// <summary>
        /// Created on the first HTTP bytes and kept, so a request split over several reads builds
        /// up until AddBytes reports it complete.
        /// </summary>
        private Http httpRequest;

        static PlayerIOAgent()
        {
            // Runs before any instance can exist, so on a big-endian machine the type fails to
            // initialize and no agent is ever created.
            if (!BitConverter.IsLittleEndian)
            {
                throw new Exception("You can't run the socket library on big endian machines: we only currently support running on little endian machines.");
            }
        }

        private ProtocolType _protocol = ProtocolType.Auto;

        protected PlayerIOAgent()
        {
        }

        public ProtocolType ProtocolType
        {
            get { return _protocol; }
        }

        private Serializer serializer = new Serializer();
        /// <summary>
        /// Tells the peer the chosen protocol by sending its single byte value, then switches
        /// locally. Passing false means OnAutoProtocolSelection is not raised for a choice made by
        /// this side.
        /// </summary>
        public void SendProtocolSelection(ProtocolType newProtocol)
        {
            this.SendBytes(new byte[] { (byte)newProtocol });
            setProtocol(newProtocol, false);
        }

        private void setProtocol(ProtocolType newProtocol, bool isAutoSelection)
        {
            _protocol = newProtocol;
            // Http and Auto have no case, so they leave deserializer as it was.
            switch (_protocol)
            {
                case ProtocolType.Binary: deserializer = serializer; break;
                case ProtocolType.WebsocketRfc6544Binary:
                case ProtocolType.WebsocketV76Base64: deserializer = new WebSocketFraming(_protocol, serializer); break;
            }

            if (isAutoSelection)
                OnAutoProtocolSelection(newProtocol);
        }

        public void Send(Message message)
        {
            ClientNetworking.Sent(0, 1);
            Message.Buffer buffer = null;
            switch (ProtocolType)
            {
                case ProtocolType.Binary:
                    // Binary output is cached on the message, so a message sent over many binary
                    // connections is serialized once. Websocket frames are built fresh on every
                    // send.
                    if (message.SerializedCache_Binary == null)
                    {
                        using (PositionalStream positionalStream = new PositionalStream())
                        {
                            serializer.Serialize(message, positionalStream);
                            message.SerializedCache_Binary = new Message.Buffer(positionalStream.GetBytes());
                        }
                    }
                    buffer = message.SerializedCache_Binary;
                    break;
                case ProtocolType.WebsocketRfc6544Binary:
                case ProtocolType.WebsocketV76Base64:
                    using (PositionalStream positionalStream = new PositionalStream())
                    {
                        serializer.Serialize(message, positionalStream);
                        buffer = new Message.Buffer(WebSocketFraming.Frame(ProtocolType, positionalStream.GetBytes()));
                    }
                    break;
                case ProtocolType.Auto:
                    // Sending before a protocol is chosen throws, and no bytes go out.
                    throw new Exception("You can't send from a connection with Auto Protocol. First set the protcol to the desired type.");
            }
            this.SendBytes(buffer.Array, buffer.Start, buffer.Count);
        }

        public override void ReceivedBytes(byte[] buffer, int start, int count)
        {
            receivedBytes(buffer, start, count);
        }
        public void receivedBytes(byte[] buffer, int start, int count)
        {
            switch (ProtocolType)
            {
                case ProtocolType.Binary:
                case ProtocolType.WebsocketRfc6544Binary:
                case ProtocolType.WebsocketV76Base64:
                    // Any exception from deserializing is logged and the connection dropped, so it
                    // does not propagate to the socket's caller.
                    try { deserializer.Deserialize(buffer, start, count, this); }
                    catch (Exception e) { LogWarn("Unhandled exception while deserializing message from client@" + Identifier + ", disconnecting.", e); Disconnect(); }
                    break;
                case ProtocolType.Auto:
                    // In Auto the first byte is the protocol number chosen by the peer. The rest
                    // of the buffer, if any, is processed again under that protocol: for a 10-byte
                    // read, the first byte selects and the other 9 go to the deserializer.
                    ProtocolType protocol = (ProtocolType)buffer[start];
                    switch (protocol)
                    {
                        case ProtocolType.Binary:
                        case ProtocolType.WebsocketRfc6544Binary:
                        case ProtocolType.WebsocketV76Base64:
                            setProtocol(protocol, true);
                            if (count > 1) receivedBytes(buffer, start + 1, count - 1);
                            break;
                        case ProtocolType.Http:
                            // The protocol stays Auto until a handshake completes, and the whole
                            // buffer, its first byte included, goes to the HTTP parser.
                            handleHttp(buffer, start, count);
                            break;
                        default:
                            // An unknown first byte throws out of ReceivedBytes; this exception is
                            // not caught and logged like the deserializing ones.
                            throw new Exception("Invalid protocol received");
                    }
                    break;
            }
        }
        private void handleHttp(byte[] buffer, int start, int count)
        {
            if (httpRequest == null) httpRequest = new Http();
            if (httpRequest.AddBytes(buffer, start, count))
            {
                String upgrade = "";
                // An Upgrade header equal to websocket, ignoring case, starts a handshake. Any
                // other complete request gets a one-shot reply followed by a disconnect.
                if (httpRequest.Headers.TryGetValue("upgrade", out upgrade) && String.Compare(upgrade, "websocket", true) == 0)
                {
                    using (MemoryStream memoryStream = new MemoryStream(2048))
                    // No byte-order mark and CRLF line ends, as the handshake's HTTP needs.
                    using (StreamWriter writer = new StreamWriter(memoryStream, new UTF8Encoding(false)) { NewLine = "\r\n" })
                    {
                        Dictionary<string, string> headers = httpRequest.Headers;

                        writer.WriteLine("HTTP/1.1 101 WebSocket Protocol Handshake");
                        writer.WriteLine("Upgrade: websocket");
                        writer.WriteLine("Connection: Upgrade");
                        if (headers.ContainsKey("origin")) writer.WriteLine("Sec-WebSocket-Origin: " + headers["origin"]);
                        // A request without a host header throws KeyNotFoundException here.
                        writer.WriteLine("Sec-WebSocket-Location: ws://" + headers["host"] + httpRequest.Resource);
                        string webSocketProtocol = null;
                        if (headers.TryGetValue("sec-websocket-protocol", out webSocketProtocol))
                        {
                            writer.WriteLine("Sec-WebSocket-Protocol: " + webSocketProtocol);
                        }
                        // A Sec-WebSocket-Key header selects the accept-hash handshake. Without
                        // one, the older form is used, with two numeric keys and an 8-byte body
                        // challenge.
                        if (headers.ContainsKey("sec-websocket-key"))
                        {
                            // Draft 23+ websocket handshake
                            string responseKey = (headers["sec-websocket-key"] + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11");
                            // The accept value is the Base64 of the SHA-1 of the client key joined
                            // to the fixed GUID that RFC 6455 defines.
                            string responseHash = Convert.ToBase64String(System.Security.Cryptography.SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(responseKey)));
                            writer.WriteLine("Sec-WebSocket-Accept: " + responseHash);
                            writer.WriteLine("");
                            writer.Flush();
                            // The protocol switches before SendBytes runs, so bytes arriving after
                            // the handshake are read as websocket frames.
                            setProtocol(ProtocolType.WebsocketRfc6544Binary, true);
                        }
                        else
                        {
                            // Draft 76 websocket handshake
                            writer.WriteLine("");
                            writer.Flush();

                            // Sixteen bytes: two 4-byte big-endian key numbers followed by the
                            // 8-byte challenge. Their MD5 is written raw after the blank header
                            // line.
                            byte[] challengeResponse = new byte[8 + 8];
                            // Copy the challenge data bytes into the final 8 bytes of challengeResponse
                            httpRequest.Body.Read(challengeResponse, 8, 8);

                            // The first 4 bytes are derived by a key formula
                            // We add the formula results together and append them to the challengeResponse
                            addKeyBytes(challengeResponse, 0, headers["sec-websocket-key1"]);
                            addKeyBytes(challengeResponse, 4, headers["sec-websocket-key2"]);
                            // The 16-byte MD5 digest becomes the response body, right after the
                            // headers already flushed into memoryStream.
                            byte[] finalResponseBytes = MD5.Create().ComputeHash(challengeResponse);
                            memoryStream.Write(finalResponseBytes, 0, finalResponseBytes.Length);
                            setProtocol(ProtocolType.WebsocketV76Base64, true);
                        }
                        SendBytes(memoryStream.ToArray());
                    }
                }
                else
                {
                    // A null reply means nothing is sent, but the connection is closed in either
                    // case.
                    HttpResponse response = GetHttpReply(httpRequest);
                    if (response != null)
                    {
                        using (MemoryStream memoryStream = new MemoryStream(2048))
                        using (StreamWriter writer = new StreamWriter(memoryStream))
                        {
                            writer.WriteLine("HTTP/1.1 200 OK");
                            // These assignments overwrite any headers of the same names set by
                            // GetHttpReply. Content-Length counts the bytes of Content, which is
                            // copied raw after the headers.
                            response.Headers["Cache-Control"] = "private";
                            response.Headers["Content-Type"] = response.ContentType;
                            response.Headers["Server"] = "GameServer";
                            response.Headers["Connection"] = "close";
                            // The "R" format gives the RFC 1123 date form that HTTP uses.
                            // Invariant culture keeps the day and month names in English.
                            response.Headers["Date"] = DateTime.UtcNow.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
                            response.Headers["Content-Length"] = response.Content.Length.ToString();
                            foreach (KeyValuePair<string, string> kvp in response.Headers)
                            {
                                writer.Write(kvp.Key);
                                writer.Write(": ");
                                writer.WriteLine(kvp.Value);
                            }
                            writer.WriteLine();
                            writer.Flush();
                            memoryStream.Write(response.Content, 0, response.Content.Length);
                            this.SendBytes(memoryStream.ToArray());
                        }
                    }
                    Disconnect();
                }
            }
        }

        /// <summary>
        /// Applies the older handshake's key formula: the key's digits are read as one number,
        /// divided by the key's count of spaces, and written big-endian at position. For key "1 2
        /// 3", the digits give 123, two spaces give 61, and the bytes stored are 00 00 00 3D. A key
        /// with no spaces divides by zero and throws.
        /// </summary>
        private void addKeyBytes(byte[] challengeResponse, int position, string key)
        {
            var chars = key.ToCharArray();
            // Strip out the numbers on the websocket key then perform the necessary dividion to get the key
            long num = long.Parse(new string(Array.FindAll(chars, (c) => (c >= '0' && c <= '9'))));
            // The cast keeps only the low 32 bits of the long quotient, so a quotient larger than
            // int.MaxValue wraps.
            int keyResult = (int)(num / Array.FindAll(chars, (c) => (c == ' ')).Length);
            // We need to reverse these bytes to big endian
            byte[] byteVersion = BitConverter.GetBytes(keyResult);
            // Always true wherever this type runs, because of the static constructor's check.
            if (BitConverter.IsLittleEndian) Array.Reverse(byteVersion);
            Array.Copy(byteVersion, 0, challengeResponse, position, 4);
        }

        /// <summary>
        /// Runs after the peer's byte or a handshake picks the protocol. GetHttpReply returns null
        /// by default, so plain HTTP connections close with no reply.
        /// </summary>
        public virtual void OnAutoProtocolSelection(ProtocolType selectedProtocol) { }
        public virtual HttpResponse GetHttpReply(Http request) { return null; }
    }
}
