using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PlayerIOClient.Internal
{
    /// <summary>
    /// Base for transports. Subclasses supply both Call overloads and the token storage. Every
    /// helper method here, and both caller classes further down, use only the callback overload of
    /// Call. A subclass that refuses synchronous calls, as UnityApiChannel does, therefore still
    /// serves all of them. The message classes and enums are nested inside this type, so code
    /// elsewhere names them through ApiChannel.
    /// </summary>
    internal abstract class ApiChannel
    {
        /// <summary>
        /// Backing store for CallLocation. Nothing sets it in this base class, so it stays null
        /// until a subclass or caller assigns the property. UnityApiChannel's constructor fills it
        /// with the endpoint URL it is given.
        /// </summary>
        private string m_Location;

        /// <summary>
        /// Protected so that only subclasses create channels. It sets nothing, which leaves
        /// CallLocation null and the token up to the subclass.
        /// </summary>
        protected ApiChannel()
        {
        }

        /// <summary>
        /// Performs a synchronous call to the API service.
        /// </summary>
        public abstract O Call<A, O, E>(int methodId, A args) where A : IMessage, new() where O : IMessage, new() where E : Exception;

        /// <summary>
        /// Performs an asynchronous call to the API service and reports the outcome to the success or error callback.
        /// </summary>
        public abstract void Call<A, O, E>(int methodId, A args, Callback<O> success, Callback<E> error) where A : IMessage, new() where O : IMessage, new() where E : Exception;

        /// <summary>
        /// Abstract so each transport decides where the token lives. UnityApiChannel keeps it in a
        /// request header that is sent with every later call. It overwrites the value whenever a
        /// response header carries a new token.
        /// </summary>
        public abstract string PlayerInsightToken { get; set; }
        /// <summary>
        /// Virtual, so a subclass may compute the location another way. The base version only reads
        /// and writes m_Location. UnityApiChannel builds each request URL from this value, so
        /// changing it redirects every call made afterwards.
        /// </summary>
        virtual internal string CallLocation { get { return m_Location; } set { m_Location = value; } }

        /// <summary>
        /// Sends method id 13 with the game id, connection id and client details. The two string
        /// dictionaries pass through DataConverters.Convert into the key/value message lists the
        /// request holds. The segment and play-code lists go into the request as they are. The
        /// reply arrives on onSuccess and a failure on onError, through whatever the subclass's
        /// asynchronous Call does with them.
        /// </summary>
        public void Authenticate(string gameId, string connectionId, Dictionary<string, string> authenticationArguments, List<string> playerInsightSegments, string clientAPI, Dictionary<string, string> clientInfo, List<string> playCodes, Callback<Dnet_PlayerAuthenticationResult> onSuccess, Callback<PlayerIOError> onError)
        {
            // A null onSuccess is passed on as null rather than wrapped, so the channel sees that
            // no success handler exists and skips the reply. Otherwise a lambda forwards the
            // result object unchanged. The same null-or-wrap pattern appears in the other helpers
            // below.
            this.Call<Dnet_PlayerAuthenticationRequest, Dnet_PlayerAuthenticationResult, PlayerIOError>(13, new Dnet_PlayerAuthenticationRequest { GameId = gameId, ConnectionId = connectionId, AuthenticationArguments = DataConverters.Convert(authenticationArguments), PlayerInsightSegments = playerInsightSegments, ClientAPI = clientAPI, ClientInfo = DataConverters.Convert(clientInfo), PlayCodes = playCodes }, onSuccess == null ? null : (Callback<Dnet_PlayerAuthenticationResult>)((returnValue) => onSuccess(returnValue)), onError);
        }

        /// <summary>
        /// Sends method id 27 to create or join a room. roomData and joinData are converted to
        /// key/value lists. The two flags are written only when true: false is the default, so it
        /// is left off the wire and reads back as false on the other side.
        /// </summary>
        public void CreateJoinRoom(string roomId, string roomType, bool visible, Dictionary<string, string> roomData, Dictionary<string, string> joinData, bool isDevRoom, Callback<Dnet_CreateJoinRoomResult> onSuccess, Callback<PlayerIOError> onError)
        {
            // The result is forwarded as is, so the caller receives RoomId, JoinKey and an
            // Endpoints list. That list is null, not empty, when the reply carries no endpoint
            // entries.
            this.Call<Dnet_CreateJoinRoomRequest, Dnet_CreateJoinRoomResult, PlayerIOError>(27, new Dnet_CreateJoinRoomRequest { RoomId = roomId, RoomType = roomType, Visible = visible, RoomData = DataConverters.Convert(roomData), JoinData = DataConverters.Convert(joinData), IsDevRoom = isDevRoom }, onSuccess == null ? null : (Callback<Dnet_CreateJoinRoomResult>)((returnValue) => onSuccess(returnValue)), onError);
        }

        /// <summary>
        /// Sends method 50 through the callback overload, which every channel supports. The reply
        /// carries no fields and is discarded.
        /// </summary>
        public void WriteError(string source, string error, string details, string stacktrace, Dictionary<string, string> extraData)
        {
            // With both callbacks null, UnityApiChannel neither deserializes a success reply nor
            // reports a server error; only a transport failure is logged. The response header is
            // still read, so a token it carries still replaces PlayerInsightToken.
            this.Call<Dnet_WriteErrorRequest, Dnet_WriteErrorResult, PlayerIOError>(50, new Dnet_WriteErrorRequest { Source = source, Error = error, Details = details, Stacktrace = stacktrace, ExtraData = DataConverters.Convert(extraData) }, null, null);
        }

        /// <summary>
        /// Sends method id 88 carrying the lock type, the change sets and the create-if-missing
        /// flag. The caller receives only the list of version strings from the reply, not the reply
        /// object.
        /// </summary>
        public void SaveObjectChanges(LockTypes lockType, List<Dnet_PropertySetMessage> changesets, bool createIfMissing, Callback<List<string>> onSuccess, Callback<PlayerIOError> onError)
        {
            // returnValue.Versions is created lazily during deserialization. A reply with no
            // field-1 entries therefore hands null, not an empty list, to onSuccess. With three
            // change sets and three returned versions, the list holds three strings in wire order.
            this.Call<Dnet_SaveObjectChangesRequest, Dnet_SaveObjectChangesResult, PlayerIOError>(88, new Dnet_SaveObjectChangesRequest { LockType = lockType, Changesets = changesets, CreateIfMissing = createIfMissing }, onSuccess == null ? null : (Callback<Dnet_SaveObjectChangesResult>)((returnValue) => onSuccess(returnValue.Versions)), onError);
        }

        /// <summary>
        /// Sends method id 424 with a request that has no fields, and forwards the reply with its
        /// PublicKey bytes and Nonce string.
        /// </summary>
        public void SimpleUserGetSecureLoginInfo(Callback<Dnet_GetSecureLoginInfoResult> onSuccess, Callback<PlayerIOError> onError)
        {
            // The empty request serializes to zero bytes; UnityApiChannel.getRequest then posts a
            // single zero byte in its place.
            this.Call<Dnet_GetSecureLoginInfoRequest, Dnet_GetSecureLoginInfoResult, PlayerIOError>(424, new Dnet_GetSecureLoginInfoRequest(), onSuccess == null ? null : (Callback<Dnet_GetSecureLoginInfoResult>)((returnValue) => onSuccess(returnValue)), onError);
        }

        /// <summary>
        /// Turns an error body into the exception type a call declared as E. It reads from the
        /// stream's current position, so the caller must already have consumed the response header,
        /// as UnityApiChannel.call does through readHeader. The branch is chosen by exact type
        /// equality, so a subclass used as E does not match either named type.
        /// </summary>
        public static E GetError<E>(Stream errorStream) where E : Exception
        {
            // For PlayerIOError the body is an ErrorMessage holding only a numeric code and a
            // message.
            if (typeof(E) == typeof(PlayerIOError))
            {
                ErrorMessage error = MessageSerializer.Deserialize<ErrorMessage>(errorStream);
                // The wire integer is cast to ErrorCode without a range check. A code that the
                // enum does not name still yields an error holding that numeric value. A body with
                // no field 1 gives code 0.
                return new PlayerIOError((ErrorCode)error.ErrorCode, error.Message) as E;
            }
            else if (typeof(E) == typeof(PlayerIORegistrationError))
            {
                // Registration failures use a richer body. It adds one text per form field that
                // went wrong, next to the general code and message.
                var error = MessageSerializer.Deserialize<Dnet_RegistrationError>(errorStream);
                // Each per-field text is null when its field was absent from the body, so only the
                // inputs the server complained about carry a value.
                return new PlayerIORegistrationError((ErrorCode)error.ErrorCode, error.Message, error.UsernameError, error.PasswordError, error.EmailError, error.CaptchaError) as E;
            }
            else
                return new Exception("Unexpected error type: " + typeof(E)) as E;
        }

        #region Messages

        /// <summary>
        /// One key/value pair. Dictionaries travel as repeated entries of this message: Key is
        /// field 1 and Value is field 2, both length-delimited strings. A null Key or Value is left
        /// out and reads back as null. An empty string is not null, so it is written as a
        /// zero-length string and survives the round trip as "".
        /// </summary>
        public class Dnet_StringStringMap : IMessage
        {
            /// <summary>
            /// Holds the sizeCacheId object seen by the last CalculateSize. Both sides of the
            /// comparison are typed object, so == compares references: only the very same instance
            /// reuses the stored size.
            /// </summary>
            private object cachedSizeId;
            /// <summary>
            /// Size computed for cachedSizeId. It is reused without rechecking the properties, so
            /// the values must not change between sizing and writing under one id.
            /// </summary>
            private int cachedSize;

            public string Key { get; set; }
            public string Value { get; set; }

            /// <summary>
            /// Writes each present field as a tag followed by its value, in field-number order.
            /// sizeCacheId is unused here because the message has no nested messages.
            /// </summary>
            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                // The null checks here must match those in CalculateSize. A field written without
                // being counted, or counted without being written, would make the size disagree
                // with the bytes.
                if (Key != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(Key);
                }
                if (Value != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(Value);
                }
            }

            /// <summary>
            /// Reads fields until ReadHeader reports the end of the message. Fields may arrive in
            /// any order, and a field sent twice keeps its last value.
            /// </summary>
            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            // A known field number with the wrong wire type is rejected at once
                            // with a WireTypeException naming the field. It is not skipped,
                            // because reading it as a string would misparse the bytes that follow.
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "Key");
                            Key = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "Value");
                            Value = reader.ReadString();
                            break;
                        default:
                            // Unknown field numbers are skipped by wire type. Extra fields from a
                            // newer peer are therefore ignored instead of failing the whole
                            // message.
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            /// <summary>
            /// Sums tag size plus value size for each field that Serialize would write. The total
            /// is cached against sizeCacheId.
            /// </summary>
            public int CalculateSize(object sizeCacheId)
            {
                // A repeat call during the same write pass, with the same id object, returns the
                // stored size instead of measuring the strings again.
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Key != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(Key);
                if (Value != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(Value);
                // The id and size are stored together after the sum is complete, so an exception
                // thrown partway through leaves the old cache pair untouched.
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Player-count and segment data, as received in field 5 of the authentication result.
        /// PlayersOnline is field 1 as a varint. Segments is field 2, repeated once per key/value
        /// entry.
        /// </summary>
        public class Dnet_PlayerInsightState : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public int PlayersOnline { get; set; }
            public List<Dnet_StringStringMap> Segments { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                // A count of 0 is left out, so after a round trip "zero players" and "no count
                // sent" both read as 0.
                if (PlayersOnline != 0)
                {
                    writer.WriteTag(1, WireType.Varint);
                    writer.WriteInt32(PlayersOnline);
                }
                // Null items inside Segments are skipped here and in CalculateSize alike, so the
                // list may hold nulls without breaking the size.
                if (Segments != null)
                    foreach (var item in Segments)
                        if (item != null)
                        {
                            writer.WriteTag(2, WireType.LengthDelimited);
                            // Passing sizeCacheId down lets each nested entry reuse the size it
                            // computed earlier in this same write pass.
                            writer.WriteMessage(item, sizeCacheId);
                        }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(1, "PlayersOnline");
                            PlayersOnline = reader.ReadInt32();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "Segments");
                            // The list is created only when the first entry arrives. A message
                            // without segments therefore leaves Segments null rather than empty.
                            if (Segments == null) Segments = new List<Dnet_StringStringMap>();
                            // Each entry is read into a fresh instance, so entries never share
                            // state. Their order matches the order on the wire.
                            Segments.Add(reader.ReadMessage(new Dnet_StringStringMap()));
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (PlayersOnline != 0) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetInt32Size(PlayersOnline);
                // Each non-null entry adds one tag plus its nested size. With two entries and one
                // null, two entries are counted, matching the two that Serialize writes.
                if (Segments != null)
                    foreach (var item in Segments)
                        if (item != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Error body for PlayerIOError failures, read by GetError. ErrorCode is field 1 as a
        /// varint and Message is field 2 as a string.
        /// </summary>
        public class ErrorMessage : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public int ErrorCode { get; set; }
            public string Message { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                // A code of 0 is left out and reads back as 0, so an error body without field 1 is
                // indistinguishable from one that carries code 0.
                if (ErrorCode != 0)
                {
                    writer.WriteTag(1, WireType.Varint);
                    writer.WriteInt32(ErrorCode);
                }
                if (Message != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(Message);
                }
            }

            /// <summary>
            /// Same loop as the other messages. An error body with unknown extra fields still
            /// yields the code and message, because the extra fields are skipped.
            /// </summary>
            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(1, "ErrorCode");
                            ErrorCode = reader.ReadInt32();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "Message");
                            Message = reader.ReadString();
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            /// <summary>
            /// Measures the same two optional fields that Serialize writes; an instance with code 0
            /// and a null message sizes to 0.
            /// </summary>
            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (ErrorCode != 0) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetInt32Size(ErrorCode);
                if (Message != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(Message);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Request body for method id 13. Fields 1, 2 and 5 are single strings. Fields 3 and 6
        /// repeat key/value messages, and fields 4 and 7 repeat plain strings. With two
        /// authentication arguments and one play code, the message contains two field-3 entries and
        /// one field-7 entry.
        /// </summary>
        public class Dnet_PlayerAuthenticationRequest : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public string GameId { get; set; }
            public string ConnectionId { get; set; }
            public List<Dnet_StringStringMap> AuthenticationArguments { get; set; }
            public List<string> PlayerInsightSegments { get; set; }
            public string ClientAPI { get; set; }
            public List<Dnet_StringStringMap> ClientInfo { get; set; }
            public List<string> PlayCodes { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (GameId != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(GameId);
                }
                if (ConnectionId != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(ConnectionId);
                }
                // Each argument pair gets its own tag and nested message, in list order. Null
                // pairs are dropped.
                if (AuthenticationArguments != null)
                    foreach (var item in AuthenticationArguments)
                        if (item != null)
                        {
                            writer.WriteTag(3, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
                // Repeated strings are written one tag per item rather than packed. A null item is
                // dropped, while an empty string is kept.
                if (PlayerInsightSegments != null)
                    foreach (var item in PlayerInsightSegments)
                        if (item != null)
                        {
                            writer.WriteTag(4, WireType.LengthDelimited);
                            writer.WriteString(item);
                        }
                // ClientAPI sits between the repeated fields because output follows field-number
                // order, not property order.
                if (ClientAPI != null)
                {
                    writer.WriteTag(5, WireType.LengthDelimited);
                    writer.WriteString(ClientAPI);
                }
                if (ClientInfo != null)
                    foreach (var item in ClientInfo)
                        if (item != null)
                        {
                            writer.WriteTag(6, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
                if (PlayCodes != null)
                    foreach (var item in PlayCodes)
                        if (item != null)
                        {
                            writer.WriteTag(7, WireType.LengthDelimited);
                            writer.WriteString(item);
                        }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "GameId");
                            GameId = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "ConnectionId");
                            ConnectionId = reader.ReadString();
                            break;
                        case 3:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(3, "AuthenticationArguments");
                            // Repeated fields accumulate across occurrences. Entries for field 3
                            // that arrive split around other fields still end up in one list, in
                            // arrival order.
                            if (AuthenticationArguments == null) AuthenticationArguments = new List<Dnet_StringStringMap>();
                            AuthenticationArguments.Add(reader.ReadMessage(new Dnet_StringStringMap()));
                            break;
                        case 4:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(4, "PlayerInsightSegments");
                            // Segments and play codes are lists of strings, so each occurrence
                            // appends one string read directly, with no nested message.
                            if (PlayerInsightSegments == null) PlayerInsightSegments = new List<string>();
                            PlayerInsightSegments.Add(reader.ReadString());
                            break;
                        case 5:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(5, "ClientAPI");
                            ClientAPI = reader.ReadString();
                            break;
                        case 6:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(6, "ClientInfo");
                            if (ClientInfo == null) ClientInfo = new List<Dnet_StringStringMap>();
                            ClientInfo.Add(reader.ReadMessage(new Dnet_StringStringMap()));
                            break;
                        case 7:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(7, "PlayCodes");
                            if (PlayCodes == null) PlayCodes = new List<string>();
                            PlayCodes.Add(reader.ReadString());
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            /// <summary>
            /// Counts the same items Serialize writes. A null list contributes nothing, and neither
            /// does a null item inside a list.
            /// </summary>
            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (GameId != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(GameId);
                if (ConnectionId != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(ConnectionId);
                if (AuthenticationArguments != null)
                    foreach (var item in AuthenticationArguments)
                        if (item != null) size += SizeCalculator.GetTagSize(3) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                if (PlayerInsightSegments != null)
                    foreach (var item in PlayerInsightSegments)
                        if (item != null) size += SizeCalculator.GetTagSize(4) + SizeCalculator.GetStringSize(item);
                if (ClientAPI != null) size += SizeCalculator.GetTagSize(5) + SizeCalculator.GetStringSize(ClientAPI);
                if (ClientInfo != null)
                    foreach (var item in ClientInfo)
                        if (item != null) size += SizeCalculator.GetTagSize(6) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                if (PlayCodes != null)
                    foreach (var item in PlayCodes)
                        if (item != null) size += SizeCalculator.GetTagSize(7) + SizeCalculator.GetStringSize(item);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Reply to method id 13, with thirteen fields numbered 1 to 13. It carries the token, the
        /// user id, several flags, a nested PlayerInsightState, repeated start dialogs and several
        /// repeated string lists. Booleans are written only when true, strings and lists only when
        /// non-null, and ApiSecurity only when it differs from its zero value.
        /// </summary>
        public class Dnet_PlayerAuthenticationResult : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public string Token { get; set; }
            public string UserId { get; set; }
            public bool ShowBranding { get; set; }
            public string GameFSRedirectMap { get; set; }
            public Dnet_PlayerInsightState PlayerInsightState { get; set; }
            public List<Dnet_StartDialog> StartDialogs { get; set; }
            public bool IsSocialNetworkUser { get; set; }
            public List<string> NewPlayCodes { get; set; }
            public string NotificationClickPayload { get; set; }
            public bool IsInstalledByYahoo { get; set; }
            public List<string> Deprecated1 { get; set; }
            public ApiSecurityType ApiSecurity { get; set; }
            public List<string> ApiServerHosts { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (Token != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(Token);
                }
                if (UserId != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(UserId);
                }
                // Booleans use varint wire type. Only true is ever written, and a missing field
                // reads back as false.
                if (ShowBranding)
                {
                    writer.WriteTag(3, WireType.Varint);
                    writer.WriteBool(ShowBranding);
                }
                if (GameFSRedirectMap != null)
                {
                    writer.WriteTag(4, WireType.LengthDelimited);
                    writer.WriteString(GameFSRedirectMap);
                }
                // The nested insight state is written as a single length-delimited message, and
                // only when present.
                if (PlayerInsightState != null)
                {
                    writer.WriteTag(5, WireType.LengthDelimited);
                    writer.WriteMessage(PlayerInsightState, sizeCacheId);
                }
                if (StartDialogs != null)
                    foreach (var item in StartDialogs)
                        if (item != null)
                        {
                            writer.WriteTag(6, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
                if (IsSocialNetworkUser)
                {
                    writer.WriteTag(7, WireType.Varint);
                    writer.WriteBool(IsSocialNetworkUser);
                }
                if (NewPlayCodes != null)
                    foreach (var item in NewPlayCodes)
                        if (item != null)
                        {
                            writer.WriteTag(8, WireType.LengthDelimited);
                            writer.WriteString(item);
                        }
                if (NotificationClickPayload != null)
                {
                    writer.WriteTag(9, WireType.LengthDelimited);
                    writer.WriteString(NotificationClickPayload);
                }
                if (IsInstalledByYahoo)
                {
                    writer.WriteTag(10, WireType.Varint);
                    writer.WriteBool(IsInstalledByYahoo);
                }
                if (Deprecated1 != null)
                    foreach (var item in Deprecated1)
                        if (item != null)
                        {
                            writer.WriteTag(11, WireType.LengthDelimited);
                            writer.WriteString(item);
                        }
                // RespectClientSetting is the enum's 0 value and is left out. UseHttp or UseHttps
                // is written as its integer, 1 or 2.
                if (ApiSecurity != ApiSecurityType.RespectClientSetting)
                {
                    writer.WriteTag(12, WireType.Varint);
                    writer.WriteInt32((int)ApiSecurity);
                }
                if (ApiServerHosts != null)
                    foreach (var item in ApiServerHosts)
                        if (item != null)
                        {
                            writer.WriteTag(13, WireType.LengthDelimited);
                            writer.WriteString(item);
                        }
            }

            /// <summary>
            /// Reads any subset of the thirteen fields. Each absent string or object stays null,
            /// each absent list stays null rather than empty, each absent flag stays false, and an
            /// absent ApiSecurity stays RespectClientSetting.
            /// </summary>
            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "Token");
                            Token = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "UserId");
                            UserId = reader.ReadString();
                            break;
                        case 3:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(3, "ShowBranding");
                            ShowBranding = reader.ReadBool();
                            break;
                        case 4:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(4, "GameFSRedirectMap");
                            GameFSRedirectMap = reader.ReadString();
                            break;
                        case 5:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(5, "PlayerInsightState");
                            // A single-valued nested message. If field 5 appears twice, the second
                            // instance replaces the first; the two are not merged.
                            PlayerInsightState = reader.ReadMessage(new Dnet_PlayerInsightState());
                            break;
                        case 6:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(6, "StartDialogs");
                            if (StartDialogs == null) StartDialogs = new List<Dnet_StartDialog>();
                            StartDialogs.Add(reader.ReadMessage(new Dnet_StartDialog()));
                            break;
                        case 7:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(7, "IsSocialNetworkUser");
                            IsSocialNetworkUser = reader.ReadBool();
                            break;
                        case 8:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(8, "NewPlayCodes");
                            if (NewPlayCodes == null) NewPlayCodes = new List<string>();
                            NewPlayCodes.Add(reader.ReadString());
                            break;
                        case 9:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(9, "NotificationClickPayload");
                            NotificationClickPayload = reader.ReadString();
                            break;
                        case 10:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(10, "IsInstalledByYahoo");
                            IsInstalledByYahoo = reader.ReadBool();
                            break;
                        case 11:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(11, "Deprecated1");
                            if (Deprecated1 == null) Deprecated1 = new List<string>();
                            Deprecated1.Add(reader.ReadString());
                            break;
                        case 12:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(12, "ApiSecurity");
                            // The varint is cast straight to the enum. A value outside 0 to 2 is
                            // kept as an unnamed ApiSecurityType value and is not rejected.
                            ApiSecurity = (ApiSecurityType)reader.ReadInt32();
                            break;
                        case 13:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(13, "ApiServerHosts");
                            if (ApiServerHosts == null) ApiServerHosts = new List<string>();
                            ApiServerHosts.Add(reader.ReadString());
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            /// <summary>
            /// The nested PlayerInsightState and the StartDialogs entries are sized with the same
            /// sizeCacheId, so they reuse their cached sizes when Serialize writes them.
            /// </summary>
            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Token != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(Token);
                if (UserId != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(UserId);
                if (ShowBranding) size += SizeCalculator.GetTagSize(3) + SizeCalculator.GetBoolSize(ShowBranding);
                if (GameFSRedirectMap != null) size += SizeCalculator.GetTagSize(4) + SizeCalculator.GetStringSize(GameFSRedirectMap);
                if (PlayerInsightState != null) size += SizeCalculator.GetTagSize(5) + SizeCalculator.GetMessageSize(PlayerInsightState, sizeCacheId);
                if (StartDialogs != null)
                    foreach (var item in StartDialogs)
                        if (item != null) size += SizeCalculator.GetTagSize(6) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                if (IsSocialNetworkUser) size += SizeCalculator.GetTagSize(7) + SizeCalculator.GetBoolSize(IsSocialNetworkUser);
                if (NewPlayCodes != null)
                    foreach (var item in NewPlayCodes)
                        if (item != null) size += SizeCalculator.GetTagSize(8) + SizeCalculator.GetStringSize(item);
                if (NotificationClickPayload != null) size += SizeCalculator.GetTagSize(9) + SizeCalculator.GetStringSize(NotificationClickPayload);
                if (IsInstalledByYahoo) size += SizeCalculator.GetTagSize(10) + SizeCalculator.GetBoolSize(IsInstalledByYahoo);
                if (Deprecated1 != null)
                    foreach (var item in Deprecated1)
                        if (item != null) size += SizeCalculator.GetTagSize(11) + SizeCalculator.GetStringSize(item);
                // Counted under the same condition Serialize uses, so a RespectClientSetting value
                // adds nothing to the size.
                if (ApiSecurity != ApiSecurityType.RespectClientSetting) size += SizeCalculator.GetTagSize(12) + SizeCalculator.GetInt32Size((int)ApiSecurity);
                if (ApiServerHosts != null)
                    foreach (var item in ApiServerHosts)
                        if (item != null) size += SizeCalculator.GetTagSize(13) + SizeCalculator.GetStringSize(item);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// A named dialog with key/value arguments. It appears as repeated field 6 of the
        /// authentication result. Name is field 1 and each argument is a separate field-2 entry.
        /// </summary>
        public class Dnet_StartDialog : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public string Name { get; set; }
            public List<Dnet_StringStringMap> Arguments { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (Name != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(Name);
                }
                // Arguments with null items are written without those items, and the list order is
                // kept.
                if (Arguments != null)
                    foreach (var item in Arguments)
                        if (item != null)
                        {
                            writer.WriteTag(2, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "Name");
                            Name = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "Arguments");
                            // Arguments stays null when a dialog arrives without any argument
                            // entries.
                            if (Arguments == null) Arguments = new List<Dnet_StringStringMap>();
                            Arguments.Add(reader.ReadMessage(new Dnet_StringStringMap()));
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Name != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(Name);
                if (Arguments != null)
                    foreach (var item in Arguments)
                        if (item != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// A network address and port, carried as repeated field 3 of the create-or-join reply.
        /// Address is field 1 as a string and Port is field 2 as a varint.
        /// </summary>
        public class Dnet_Endpoint : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public string Address { get; set; }
            public int Port { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (Address != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(Address);
                }
                // A Port of 0 is left out, so an endpoint with port 0 writes only its address and
                // reads back with Port 0.
                if (Port != 0)
                {
                    writer.WriteTag(2, WireType.Varint);
                    writer.WriteInt32(Port);
                }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "Address");
                            Address = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(2, "Port");
                            // Read as a 32-bit integer without any range check, so the port value
                            // is kept exactly as sent.
                            Port = reader.ReadInt32();
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Address != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(Address);
                if (Port != 0) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetInt32Size(Port);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Request body for method id 27. It holds room id and type as strings, a visibility flag,
        /// two repeated key/value lists for room and join data, and a dev-room flag. Field numbers
        /// run 1 to 6 in that order.
        /// </summary>
        public class Dnet_CreateJoinRoomRequest : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public string RoomId { get; set; }
            public string RoomType { get; set; }
            public bool Visible { get; set; }
            public List<Dnet_StringStringMap> RoomData { get; set; }
            public List<Dnet_StringStringMap> JoinData { get; set; }
            public bool IsDevRoom { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (RoomId != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(RoomId);
                }
                if (RoomType != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(RoomType);
                }
                if (Visible)
                {
                    writer.WriteTag(3, WireType.Varint);
                    writer.WriteBool(Visible);
                }
                // Room data and join data use separate field numbers, 4 and 5, so the reader can
                // tell them apart even though both hold the same entry type.
                if (RoomData != null)
                    foreach (var item in RoomData)
                        if (item != null)
                        {
                            writer.WriteTag(4, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
                if (JoinData != null)
                    foreach (var item in JoinData)
                        if (item != null)
                        {
                            writer.WriteTag(5, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
                if (IsDevRoom)
                {
                    writer.WriteTag(6, WireType.Varint);
                    writer.WriteBool(IsDevRoom);
                }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "RoomId");
                            RoomId = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "RoomType");
                            RoomType = reader.ReadString();
                            break;
                        case 3:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(3, "Visible");
                            Visible = reader.ReadBool();
                            break;
                        case 4:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(4, "RoomData");
                            // Room data entries append to RoomData and join data entries to
                            // JoinData. Each list is created on its own first entry.
                            if (RoomData == null) RoomData = new List<Dnet_StringStringMap>();
                            RoomData.Add(reader.ReadMessage(new Dnet_StringStringMap()));
                            break;
                        case 5:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(5, "JoinData");
                            if (JoinData == null) JoinData = new List<Dnet_StringStringMap>();
                            JoinData.Add(reader.ReadMessage(new Dnet_StringStringMap()));
                            break;
                        case 6:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(6, "IsDevRoom");
                            IsDevRoom = reader.ReadBool();
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (RoomId != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(RoomId);
                if (RoomType != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(RoomType);
                if (Visible) size += SizeCalculator.GetTagSize(3) + SizeCalculator.GetBoolSize(Visible);
                if (RoomData != null)
                    foreach (var item in RoomData)
                        if (item != null) size += SizeCalculator.GetTagSize(4) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                if (JoinData != null)
                    foreach (var item in JoinData)
                        if (item != null) size += SizeCalculator.GetTagSize(5) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                if (IsDevRoom) size += SizeCalculator.GetTagSize(6) + SizeCalculator.GetBoolSize(IsDevRoom);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Reply to method id 27: the room id that was created or joined, a join key string, and
        /// the endpoints where the room can be reached.
        /// </summary>
        public class Dnet_CreateJoinRoomResult : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public string RoomId { get; set; }
            public string JoinKey { get; set; }
            public List<Dnet_Endpoint> Endpoints { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (RoomId != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(RoomId);
                }
                if (JoinKey != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(JoinKey);
                }
                if (Endpoints != null)
                    foreach (var item in Endpoints)
                        if (item != null)
                        {
                            writer.WriteTag(3, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "RoomId");
                            RoomId = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "JoinKey");
                            JoinKey = reader.ReadString();
                            break;
                        case 3:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(3, "Endpoints");
                            // Endpoints is null when the reply lists none. A caller iterating it
                            // must allow for null as well as for an empty list.
                            if (Endpoints == null) Endpoints = new List<Dnet_Endpoint>();
                            Endpoints.Add(reader.ReadMessage(new Dnet_Endpoint()));
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (RoomId != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(RoomId);
                if (JoinKey != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(JoinKey);
                if (Endpoints != null)
                    foreach (var item in Endpoints)
                        if (item != null) size += SizeCalculator.GetTagSize(3) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// A room record with id, type, an online-user count and key/value room data. None of the
        /// helpers shown here sends or receives it directly.
        /// </summary>
        public class Dnet_RoomData : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public string Id { get; set; }
            public string RoomType { get; set; }
            public int OnlineUsers { get; set; }
            public List<Dnet_StringStringMap> RoomData { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (Id != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(Id);
                }
                if (RoomType != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(RoomType);
                }
                // An OnlineUsers count of 0 is not written, so an empty room and a room with no
                // count sent look the same after reading.
                if (OnlineUsers != 0)
                {
                    writer.WriteTag(3, WireType.Varint);
                    writer.WriteInt32(OnlineUsers);
                }
                if (RoomData != null)
                    foreach (var item in RoomData)
                        if (item != null)
                        {
                            writer.WriteTag(4, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "Id");
                            Id = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "RoomType");
                            RoomType = reader.ReadString();
                            break;
                        case 3:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(3, "OnlineUsers");
                            OnlineUsers = reader.ReadInt32();
                            break;
                        case 4:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(4, "RoomData");
                            if (RoomData == null) RoomData = new List<Dnet_StringStringMap>();
                            RoomData.Add(reader.ReadMessage(new Dnet_StringStringMap()));
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Id != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(Id);
                if (RoomType != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(RoomType);
                if (OnlineUsers != 0) size += SizeCalculator.GetTagSize(3) + SizeCalculator.GetInt32Size(OnlineUsers);
                if (RoomData != null)
                    foreach (var item in RoomData)
                        if (item != null) size += SizeCalculator.GetTagSize(4) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Body for method id 50: source, error, details and stack trace strings as fields 1 to 4,
        /// and extra data as repeated key/value field 5.
        /// </summary>
        public class Dnet_WriteErrorRequest : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public string Source { get; set; }
            public string Error { get; set; }
            public string Details { get; set; }
            public string Stacktrace { get; set; }
            public List<Dnet_StringStringMap> ExtraData { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (Source != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(Source);
                }
                if (Error != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(Error);
                }
                if (Details != null)
                {
                    writer.WriteTag(3, WireType.LengthDelimited);
                    writer.WriteString(Details);
                }
                if (Stacktrace != null)
                {
                    writer.WriteTag(4, WireType.LengthDelimited);
                    writer.WriteString(Stacktrace);
                }
                // Extra-data entries come from the dictionary passed to WriteError after
                // conversion, one field-5 message per pair.
                if (ExtraData != null)
                    foreach (var item in ExtraData)
                        if (item != null)
                        {
                            writer.WriteTag(5, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "Source");
                            Source = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "Error");
                            Error = reader.ReadString();
                            break;
                        case 3:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(3, "Details");
                            Details = reader.ReadString();
                            break;
                        case 4:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(4, "Stacktrace");
                            Stacktrace = reader.ReadString();
                            break;
                        case 5:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(5, "ExtraData");
                            if (ExtraData == null) ExtraData = new List<Dnet_StringStringMap>();
                            ExtraData.Add(reader.ReadMessage(new Dnet_StringStringMap()));
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Source != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(Source);
                if (Error != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(Error);
                if (Details != null) size += SizeCalculator.GetTagSize(3) + SizeCalculator.GetStringSize(Details);
                if (Stacktrace != null) size += SizeCalculator.GetTagSize(4) + SizeCalculator.GetStringSize(Stacktrace);
                if (ExtraData != null)
                    foreach (var item in ExtraData)
                        if (item != null) size += SizeCalculator.GetTagSize(5) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Reply type for method id 50. It has no fields, so it writes nothing and sizes to 0.
        /// </summary>
        public class Dnet_WriteErrorResult : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            /// <summary>
            /// Nothing to write; any instance serializes to an empty body.
            /// </summary>
            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
            }

            /// <summary>
            /// Skips every field it meets, so a reply that does carry data is consumed without
            /// error and without storing anything.
            /// </summary>
            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                    reader.Skip(field, wireType);
            }

            /// <summary>
            /// Still records the id so that a repeat call with the same object returns the cached
            /// 0, like every other message.
            /// </summary>
            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                cachedSizeId = sizeCacheId;
                cachedSize = 0;
                return 0;
            }
        }

        /// <summary>
        /// Request body for method id 82, built by LoadMultiCaller. It holds repeated object
        /// descriptors as field 1 and a LoadExisting flag as field 2.
        /// </summary>
        public class Dnet_LoadMultiRequest : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public List<Dnet_ObjectProperties> Objects { get; set; }
            public bool LoadExisting { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (Objects != null)
                    foreach (var item in Objects)
                        if (item != null)
                        {
                            writer.WriteTag(1, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
                // LoadExisting is written only when true, so false and "not sent" are the same on
                // the wire.
                if (LoadExisting)
                {
                    writer.WriteTag(2, WireType.Varint);
                    writer.WriteBool(LoadExisting);
                }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "Objects");
                            if (Objects == null) Objects = new List<Dnet_ObjectProperties>();
                            Objects.Add(reader.ReadMessage(new Dnet_ObjectProperties()));
                            break;
                        case 2:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(2, "LoadExisting");
                            LoadExisting = reader.ReadBool();
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Objects != null)
                    foreach (var item in Objects)
                        if (item != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                if (LoadExisting) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetBoolSize(LoadExisting);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Identifies one object by table and key, plus an optional list of named properties. It is
        /// used as an entry of the load-multi request.
        /// </summary>
        public class Dnet_ObjectProperties : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public string Table { get; set; }
            public string Key { get; set; }
            public List<Dnet_ObjectProperty> Properties { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (Table != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(Table);
                }
                if (Key != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(Key);
                }
                // Each property is a nested message that can itself nest further values, so the
                // size of this message depends on the sizes of everything beneath it.
                if (Properties != null)
                    foreach (var item in Properties)
                        if (item != null)
                        {
                            writer.WriteTag(3, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "Table");
                            Table = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "Key");
                            Key = reader.ReadString();
                            break;
                        case 3:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(3, "Properties");
                            if (Properties == null) Properties = new List<Dnet_ObjectProperty>();
                            Properties.Add(reader.ReadMessage(new Dnet_ObjectProperty()));
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Table != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(Table);
                if (Key != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(Key);
                if (Properties != null)
                    foreach (var item in Properties)
                        if (item != null) size += SizeCalculator.GetTagSize(3) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// A named value. Value is a Dnet_GenericBigDBEntry, and an entry can hold object
        /// properties of its own, so objects nest to any depth through this pair of types.
        /// </summary>
        public class Dnet_ObjectProperty : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public string Name { get; set; }
            public Dnet_GenericBigDBEntry Value { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (Name != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(Name);
                }
                // Name and Value are independent; a property with a name but no value writes only
                // field 1.
                if (Value != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteMessage(Value, sizeCacheId);
                }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "Name");
                            Name = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "Value");
                            // The value is read into a fresh entry that can itself contain further
                            // properties, so reading recurses through nested objects.
                            Value = reader.ReadMessage(new Dnet_GenericBigDBEntry());
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Name != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(Name);
                // Sizing recurses the same way. Passing sizeCacheId down lets every nested level
                // cache its own size during one pass.
                if (Value != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetMessageSize(Value, sizeCacheId);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Holds one value of any supported kind. ValueType says which slot carries it, and each
        /// slot has its own field number from 2 to 12. A slot is written only when non-default.
        /// With ValueType Int and Int 0, only field 1 is written, and reading it back gives
        /// ValueType Int with Int 0. With ValueType String and String "", only field 2 is written,
        /// holding an empty string.
        /// </summary>
        public class Dnet_GenericBigDBEntry : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public PropertyType ValueType { get; set; }
            public string String { get; set; }
            public int Int { get; set; }
            public uint UInt { get; set; }
            public long Long { get; set; }
            public bool Bool { get; set; }
            public float Float { get; set; }
            public double Double { get; set; }
            public byte[] ByteArray { get; set; }
            public long DateTime { get; set; }
            public List<Dnet_ArrayProperty> ArrayProperties { get; set; }
            public List<Dnet_ObjectProperty> ObjectProperties { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                // String is the enum's 0 value, so a string entry omits field 1 entirely and
                // relies on the reader's default ValueType.
                if (ValueType != PropertyType.String)
                {
                    writer.WriteTag(1, WireType.Varint);
                    writer.WriteInt32((int)ValueType);
                }
                if (String != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(String);
                }
                if (Int != 0)
                {
                    writer.WriteTag(3, WireType.Varint);
                    writer.WriteInt32(Int);
                }
                // UInt is written with the unsigned varint writer and compared against 0u, so it
                // uses the correct encoding for values above the signed range.
                if (UInt != 0u)
                {
                    writer.WriteTag(4, WireType.Varint);
                    writer.WriteUInt32(UInt);
                }
                if (Long != 0L)
                {
                    writer.WriteTag(5, WireType.Varint);
                    writer.WriteInt64(Long);
                }
                if (Bool)
                {
                    writer.WriteTag(6, WireType.Varint);
                    writer.WriteBool(Bool);
                }
                // The test is numeric, so NaN, which never equals 0f, is written. Negative zero
                // compares equal to 0f and is left out.
                if (Float != 0f)
                {
                    // Float uses the fixed 32-bit wire type and double the fixed 64-bit one.
                    // Deserialize insists on those same wire types for fields 7 and 8.
                    writer.WriteTag(7, WireType.Fixed32);
                    writer.WriteFloat(Float);
                }
                if (Double != 0d)
                {
                    writer.WriteTag(8, WireType.Fixed64);
                    writer.WriteDouble(Double);
                }
                // A non-null empty byte array is still written, as a zero-length value; only null
                // is left out.
                if (ByteArray != null)
                {
                    writer.WriteTag(9, WireType.LengthDelimited);
                    writer.WriteBytes(ByteArray);
                }
                // DateTime is carried as a 64-bit varint with the same zero-means-absent rule as
                // Long.
                if (DateTime != 0L)
                {
                    writer.WriteTag(10, WireType.Varint);
                    writer.WriteInt64(DateTime);
                }
                // Array elements travel as indexed entries in field 11, each pairing an index with
                // a nested value.
                if (ArrayProperties != null)
                    foreach (var item in ArrayProperties)
                        if (item != null)
                        {
                            writer.WriteTag(11, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
                if (ObjectProperties != null)
                    foreach (var item in ObjectProperties)
                        if (item != null)
                        {
                            writer.WriteTag(12, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
            }

            /// <summary>
            /// Fills whichever slots arrive. Slots that do not match ValueType are stored as they
            /// are and nothing here rejects them.
            /// </summary>
            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(1, "ValueType");
                            ValueType = (PropertyType)reader.ReadInt32();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "String");
                            String = reader.ReadString();
                            break;
                        case 3:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(3, "Int");
                            Int = reader.ReadInt32();
                            break;
                        case 4:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(4, "UInt");
                            UInt = reader.ReadUInt32();
                            break;
                        case 5:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(5, "Long");
                            Long = reader.ReadInt64();
                            break;
                        case 6:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(6, "Bool");
                            Bool = reader.ReadBool();
                            break;
                        case 7:
                            if (wireType != WireType.Fixed32) throw new ProtocolErrors.WireTypeException(7, "Float");
                            Float = reader.ReadFloat();
                            break;
                        case 8:
                            if (wireType != WireType.Fixed64) throw new ProtocolErrors.WireTypeException(8, "Double");
                            Double = reader.ReadDouble();
                            break;
                        case 9:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(9, "ByteArray");
                            ByteArray = reader.ReadBytes();
                            break;
                        case 10:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(10, "DateTime");
                            DateTime = reader.ReadInt64();
                            break;
                        case 11:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(11, "ArrayProperties");
                            // Array and object entries accumulate. An entry with several elements
                            // therefore grows its list by one per field-11 or field-12 occurrence.
                            if (ArrayProperties == null) ArrayProperties = new List<Dnet_ArrayProperty>();
                            ArrayProperties.Add(reader.ReadMessage(new Dnet_ArrayProperty()));
                            break;
                        case 12:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(12, "ObjectProperties");
                            if (ObjectProperties == null) ObjectProperties = new List<Dnet_ObjectProperty>();
                            ObjectProperties.Add(reader.ReadMessage(new Dnet_ObjectProperty()));
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            /// <summary>
            /// Mirrors the conditions in Serialize slot by slot. The fixed-width float and double
            /// use their own size helpers instead of the varint ones.
            /// </summary>
            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (ValueType != PropertyType.String) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetInt32Size((int)ValueType);
                if (String != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(String);
                if (Int != 0) size += SizeCalculator.GetTagSize(3) + SizeCalculator.GetInt32Size(Int);
                if (UInt != 0u) size += SizeCalculator.GetTagSize(4) + SizeCalculator.GetUInt32Size(UInt);
                if (Long != 0L) size += SizeCalculator.GetTagSize(5) + SizeCalculator.GetInt64Size(Long);
                if (Bool) size += SizeCalculator.GetTagSize(6) + SizeCalculator.GetBoolSize(Bool);
                if (Float != 0f) size += SizeCalculator.GetTagSize(7) + SizeCalculator.GetFloatSize(Float);
                if (Double != 0d) size += SizeCalculator.GetTagSize(8) + SizeCalculator.GetDoubleSize(Double);
                if (ByteArray != null) size += SizeCalculator.GetTagSize(9) + SizeCalculator.GetBytesSize(ByteArray);
                if (DateTime != 0L) size += SizeCalculator.GetTagSize(10) + SizeCalculator.GetInt64Size(DateTime);
                if (ArrayProperties != null)
                    foreach (var item in ArrayProperties)
                        if (item != null) size += SizeCalculator.GetTagSize(11) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                if (ObjectProperties != null)
                    foreach (var item in ObjectProperties)
                        if (item != null) size += SizeCalculator.GetTagSize(12) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// One array element: an index and a nested value. Index is field 1 as a varint, and Value
        /// is field 2 as a nested entry.
        /// </summary>
        public class Dnet_ArrayProperty : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public int Index { get; set; }
            public Dnet_GenericBigDBEntry Value { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                // Index 0 is left out, so the first element carries only its value and reads back
                // with Index 0.
                if (Index != 0)
                {
                    writer.WriteTag(1, WireType.Varint);
                    writer.WriteInt32(Index);
                }
                if (Value != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteMessage(Value, sizeCacheId);
                }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(1, "Index");
                            Index = reader.ReadInt32();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "Value");
                            Value = reader.ReadMessage(new Dnet_GenericBigDBEntry());
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Index != 0) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetInt32Size(Index);
                if (Value != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetMessageSize(Value, sizeCacheId);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Reply to method id 82: repeated object records as field 1. Objects stays null when no
        /// records arrive.
        /// </summary>
        public class Dnet_LoadMultiResult : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public List<Dnet_ObjectMessage> Objects { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (Objects != null)
                    foreach (var item in Objects)
                        if (item != null)
                        {
                            writer.WriteTag(1, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "Objects");
                            if (Objects == null) Objects = new List<Dnet_ObjectMessage>();
                            Objects.Add(reader.ReadMessage(new Dnet_ObjectMessage()));
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Objects != null)
                    foreach (var item in Objects)
                        if (item != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// A stored object record: key, version string, properties, and an unsigned creator number
        /// as field 4.
        /// </summary>
        public class Dnet_ObjectMessage : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public string Key { get; set; }
            public string Version { get; set; }
            public List<Dnet_ObjectProperty> Properties { get; set; }
            public uint Creator { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (Key != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(Key);
                }
                if (Version != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(Version);
                }
                if (Properties != null)
                    foreach (var item in Properties)
                        if (item != null)
                        {
                            writer.WriteTag(3, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
                // Creator is unsigned and written only when non-zero, using the unsigned varint
                // writer.
                if (Creator != 0u)
                {
                    writer.WriteTag(4, WireType.Varint);
                    writer.WriteUInt32(Creator);
                }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "Key");
                            Key = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "Version");
                            Version = reader.ReadString();
                            break;
                        case 3:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(3, "Properties");
                            if (Properties == null) Properties = new List<Dnet_ObjectProperty>();
                            Properties.Add(reader.ReadMessage(new Dnet_ObjectProperty()));
                            break;
                        case 4:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(4, "Creator");
                            // Read with the unsigned reader to match the writer, so values above
                            // the signed 32-bit range survive the round trip.
                            Creator = reader.ReadUInt32();
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Key != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(Key);
                if (Version != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(Version);
                if (Properties != null)
                    foreach (var item in Properties)
                        if (item != null) size += SizeCalculator.GetTagSize(3) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                if (Creator != 0u) size += SizeCalculator.GetTagSize(4) + SizeCalculator.GetUInt32Size(Creator);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// A single-use helper for method id 82. Set Channel, Objects and LoadExisting, then call
        /// CallAsync once. On success, the subclass's Convert turns the reply into T before the
        /// stored callback sees it.
        /// </summary>
        public abstract class LoadMultiCaller<T>
        {
            /// <summary>
            /// Must be assigned before CallAsync; the call dereferences it without a null check.
            /// </summary>
            public ApiChannel Channel;

            /// <summary>
            /// Set on the first CallAsync and never cleared in this class, so each instance can
            /// make exactly one call.
            /// </summary>
            bool inUse = false;
            /// <summary>
            /// Success handler kept for success(), since the channel's callback gives only the
            /// reply, not the original handler.
            /// </summary>
            Callback<T> onSuccess;

            /// <summary>
            /// Read when CallAsync builds the request. The request refers to this same list object
            /// instead of a copy.
            /// </summary>
            public List<Dnet_ObjectProperties> Objects;
            public bool LoadExisting;

            protected LoadMultiCaller()
            {
            }

            /// <summary>
            /// Starts the request. A second call on the same instance throws "Caller already in
            /// use" before anything is sent.
            /// </summary>
            public void CallAsync(Callback<T> onSuccess, Callback<PlayerIOError> onError)
            {
                if (inUse)
                    throw new Exception("Caller already in use");
                else
                {
                    // The flag is raised before calling the channel, so a re-entrant CallAsync
                    // made from inside a callback is also refused.
                    inUse = true;
                    this.onSuccess = onSuccess;
                    // Success is routed through the private success method so that Convert runs
                    // first. onError goes straight to the channel unchanged.
                    Channel.Call<Dnet_LoadMultiRequest, Dnet_LoadMultiResult, PlayerIOError>(82, new Dnet_LoadMultiRequest
                    {
                        Objects = Objects,
                        LoadExisting = LoadExisting
                    }, (output) => success(output), onError);
                }
            }

            /// <summary>
            /// Receives the raw reply, converts it, then calls the stored handler.
            /// </summary>
            void success(Dnet_LoadMultiResult output)
            {
                // Convert runs even when onSuccess is null, so any side effects of the conversion
                // still happen. In UnityApiChannel, an exception thrown here is caught and logged.
                T r = Convert(output);
                if (onSuccess != null) onSuccess(r);
            }

            /// <summary>
            /// Subclasses map the object records in the reply to the result type T. Note that
            /// output.Objects may be null when no records arrived.
            /// </summary>
            public abstract T Convert(Dnet_LoadMultiResult output);
        }

        /// <summary>
        /// Request body for method id 88: a lock mode, repeated change sets, and a
        /// create-if-missing flag.
        /// </summary>
        public class Dnet_SaveObjectChangesRequest : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public LockTypes LockType { get; set; }
            public List<Dnet_PropertySetMessage> Changesets { get; set; }
            public bool CreateIfMissing { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                // NoLocks is the enum's 0 value and is left out; LockIndividual writes 1 and
                // LockAll writes 2.
                if (LockType != LockTypes.NoLocks)
                {
                    writer.WriteTag(1, WireType.Varint);
                    writer.WriteInt32((int)LockType);
                }
                if (Changesets != null)
                    foreach (var item in Changesets)
                        if (item != null)
                        {
                            writer.WriteTag(2, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
                if (CreateIfMissing)
                {
                    writer.WriteTag(3, WireType.Varint);
                    writer.WriteBool(CreateIfMissing);
                }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(1, "LockType");
                            LockType = (LockTypes)reader.ReadInt32();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "Changesets");
                            if (Changesets == null) Changesets = new List<Dnet_PropertySetMessage>();
                            Changesets.Add(reader.ReadMessage(new Dnet_PropertySetMessage()));
                            break;
                        case 3:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(3, "CreateIfMissing");
                            CreateIfMissing = reader.ReadBool();
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (LockType != LockTypes.NoLocks) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetInt32Size((int)LockType);
                if (Changesets != null)
                    foreach (var item in Changesets)
                        if (item != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                if (CreateIfMissing) size += SizeCalculator.GetTagSize(3) + SizeCalculator.GetBoolSize(CreateIfMissing);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// One change set: it targets an object by table and key, optionally only if it is at a
        /// given version, and lists the properties to change. FullOverwrite is field 5.
        /// </summary>
        public class Dnet_PropertySetMessage : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public string Table { get; set; }
            public string Key { get; set; }
            public string OnlyIfVersion { get; set; }
            public List<Dnet_ObjectProperty> Changes { get; set; }
            public bool FullOverwrite { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (Table != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(Table);
                }
                if (Key != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(Key);
                }
                // OnlyIfVersion is sent only when set. Without it the message carries no version
                // condition.
                if (OnlyIfVersion != null)
                {
                    writer.WriteTag(3, WireType.LengthDelimited);
                    writer.WriteString(OnlyIfVersion);
                }
                if (Changes != null)
                    foreach (var item in Changes)
                        if (item != null)
                        {
                            writer.WriteTag(4, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
                if (FullOverwrite)
                {
                    writer.WriteTag(5, WireType.Varint);
                    writer.WriteBool(FullOverwrite);
                }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "Table");
                            Table = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "Key");
                            Key = reader.ReadString();
                            break;
                        case 3:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(3, "OnlyIfVersion");
                            OnlyIfVersion = reader.ReadString();
                            break;
                        case 4:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(4, "Changes");
                            if (Changes == null) Changes = new List<Dnet_ObjectProperty>();
                            Changes.Add(reader.ReadMessage(new Dnet_ObjectProperty()));
                            break;
                        case 5:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(5, "FullOverwrite");
                            FullOverwrite = reader.ReadBool();
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Table != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(Table);
                if (Key != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(Key);
                if (OnlyIfVersion != null) size += SizeCalculator.GetTagSize(3) + SizeCalculator.GetStringSize(OnlyIfVersion);
                if (Changes != null)
                    foreach (var item in Changes)
                        if (item != null) size += SizeCalculator.GetTagSize(4) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                if (FullOverwrite) size += SizeCalculator.GetTagSize(5) + SizeCalculator.GetBoolSize(FullOverwrite);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Reply to method id 88: one version string per entry in field 1. SaveObjectChanges
        /// forwards only this list to the caller.
        /// </summary>
        public class Dnet_SaveObjectChangesResult : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public List<string> Versions { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (Versions != null)
                    foreach (var item in Versions)
                        if (item != null)
                        {
                            writer.WriteTag(1, WireType.LengthDelimited);
                            writer.WriteString(item);
                        }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "Versions");
                            // Versions stays null when the reply has no entries, and that null is
                            // exactly what SaveObjectChanges hands to onSuccess.
                            if (Versions == null) Versions = new List<string>();
                            Versions.Add(reader.ReadString());
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Versions != null)
                    foreach (var item in Versions)
                        if (item != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(item);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Request body for method id 97, built by LoadKeysCaller. It names a table and an index
        /// and gives start and stop values as lists of entries. Limit is field 5.
        /// </summary>
        public class Dnet_LoadKeysFromRequest : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public string Table { get; set; }
            public string Index { get; set; }
            public List<Dnet_GenericBigDBEntry> StartIndexValue { get; set; }
            public List<Dnet_GenericBigDBEntry> StopIndexValue { get; set; }
            public int Limit { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (Table != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(Table);
                }
                if (Index != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(Index);
                }
                // Start and stop values are each a list of entries. They use separate field
                // numbers, 3 and 4, so the two lists are kept apart on the wire.
                if (StartIndexValue != null)
                    foreach (var item in StartIndexValue)
                        if (item != null)
                        {
                            writer.WriteTag(3, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
                if (StopIndexValue != null)
                    foreach (var item in StopIndexValue)
                        if (item != null)
                        {
                            writer.WriteTag(4, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
                // A Limit of 0 is not written, so the server receives no limit field at all.
                if (Limit != 0)
                {
                    writer.WriteTag(5, WireType.Varint);
                    writer.WriteInt32(Limit);
                }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "Table");
                            Table = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "Index");
                            Index = reader.ReadString();
                            break;
                        case 3:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(3, "StartIndexValue");
                            if (StartIndexValue == null) StartIndexValue = new List<Dnet_GenericBigDBEntry>();
                            StartIndexValue.Add(reader.ReadMessage(new Dnet_GenericBigDBEntry()));
                            break;
                        case 4:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(4, "StopIndexValue");
                            if (StopIndexValue == null) StopIndexValue = new List<Dnet_GenericBigDBEntry>();
                            StopIndexValue.Add(reader.ReadMessage(new Dnet_GenericBigDBEntry()));
                            break;
                        case 5:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(5, "Limit");
                            Limit = reader.ReadInt32();
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Table != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(Table);
                if (Index != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(Index);
                if (StartIndexValue != null)
                    foreach (var item in StartIndexValue)
                        if (item != null) size += SizeCalculator.GetTagSize(3) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                if (StopIndexValue != null)
                    foreach (var item in StopIndexValue)
                        if (item != null) size += SizeCalculator.GetTagSize(4) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                if (Limit != 0) size += SizeCalculator.GetTagSize(5) + SizeCalculator.GetInt32Size(Limit);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Reply to method id 97. It holds object records in field 1, with the same layout as the
        /// load-multi reply.
        /// </summary>
        public class Dnet_LoadKeysFromResult : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public List<Dnet_ObjectMessage> Objects { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (Objects != null)
                    foreach (var item in Objects)
                        if (item != null)
                        {
                            writer.WriteTag(1, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "Objects");
                            if (Objects == null) Objects = new List<Dnet_ObjectMessage>();
                            Objects.Add(reader.ReadMessage(new Dnet_ObjectMessage()));
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (Objects != null)
                    foreach (var item in Objects)
                        if (item != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// A single-use helper for method id 97. Set Channel and the query fields, then call
        /// CallAsync once; the subclass's Convert maps the reply to T.
        /// </summary>
        public abstract class LoadKeysCaller<T>
        {
            /// <summary>
            /// Must be set before CallAsync; it is dereferenced without a check.
            /// </summary>
            public ApiChannel Channel;

            /// <summary>
            /// Raised by the first CallAsync and never lowered here, so each instance serves one
            /// request.
            /// </summary>
            bool inUse = false;
            Callback<T> onSuccess;

            /// <summary>
            /// The Table to load from.
            /// </summary>
            public string Table;

            /// <summary>
            /// The index to do the LoadKeysFrom operation on.
            /// </summary>
            public string Index;

            /// <summary>
            /// Lower bound of the index range, as a list of entries copied by reference into the
            /// request.
            /// </summary>
            public List<Dnet_GenericBigDBEntry> StartIndexValue;

            /// <summary>
            /// Upper bound, sent as field 4 of the request in the same form as the lower bound.
            /// </summary>
            public List<Dnet_GenericBigDBEntry> StopIndexValue;

            /// <summary>
            /// The maximum number of keys to load.
            /// </summary>
            public int Limit;

            protected LoadKeysCaller()
            {
            }

            /// <summary>
            /// Throws on a second use. Otherwise it records onSuccess, builds the request from the
            /// current field values and sends it.
            /// </summary>
            public void CallAsync(Callback<T> onSuccess, Callback<PlayerIOError> onError)
            {
                if (inUse)
                    throw new Exception("Caller already in use");
                else
                {
                    inUse = true;
                    this.onSuccess = onSuccess;
                    // The five public fields are read once, here. Changing them after this call
                    // does not alter the request already built, except through the shared lists.
                    Channel.Call<Dnet_LoadKeysFromRequest, Dnet_LoadKeysFromResult, PlayerIOError>(97, new Dnet_LoadKeysFromRequest
                    {
                        Table = Table,
                        Index = Index,
                        StartIndexValue = StartIndexValue,
                        StopIndexValue = StopIndexValue,
                        Limit = Limit
                    }, (output) => success(output), onError);
                }
            }

            void success(Dnet_LoadKeysFromResult output)
            {
                // Conversion always runs before the success callback; a null callback only skips
                // the final delivery.
                T r = Convert(output);
                if (onSuccess != null) onSuccess(r);
            }

            /// <summary>
            /// Maps the reply's object records to T. Objects may be null when no records came back.
            /// </summary>
            public abstract T Convert(Dnet_LoadKeysFromResult output);
        }

        /// <summary>
        /// An item key with a payload of named properties. None of the methods shown here sends it.
        /// </summary>
        public class Dnet_GetKeyRangeRequest : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public string ItemKey { get; set; }
            public List<Dnet_ObjectProperty> Payload { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (ItemKey != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(ItemKey);
                }
                if (Payload != null)
                    foreach (var item in Payload)
                        if (item != null)
                        {
                            writer.WriteTag(2, WireType.LengthDelimited);
                            writer.WriteMessage(item, sizeCacheId);
                        }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "ItemKey");
                            ItemKey = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "Payload");
                            if (Payload == null) Payload = new List<Dnet_ObjectProperty>();
                            Payload.Add(reader.ReadMessage(new Dnet_ObjectProperty()));
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (ItemKey != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(ItemKey);
                if (Payload != null)
                    foreach (var item in Payload)
                        if (item != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetMessageSize(item, sizeCacheId);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Error body used when E is PlayerIORegistrationError. It holds the code and message, then
        /// one optional text each for username, password, email and captcha, as fields 3 to 6.
        /// </summary>
        public class Dnet_RegistrationError : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public int ErrorCode { get; set; }
            public string Message { get; set; }
            public string UsernameError { get; set; }
            public string PasswordError { get; set; }
            public string EmailError { get; set; }
            public string CaptchaError { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (ErrorCode != 0)
                {
                    writer.WriteTag(1, WireType.Varint);
                    writer.WriteInt32(ErrorCode);
                }
                if (Message != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(Message);
                }
                if (UsernameError != null)
                {
                    writer.WriteTag(3, WireType.LengthDelimited);
                    writer.WriteString(UsernameError);
                }
                if (PasswordError != null)
                {
                    writer.WriteTag(4, WireType.LengthDelimited);
                    writer.WriteString(PasswordError);
                }
                if (EmailError != null)
                {
                    writer.WriteTag(5, WireType.LengthDelimited);
                    writer.WriteString(EmailError);
                }
                if (CaptchaError != null)
                {
                    writer.WriteTag(6, WireType.LengthDelimited);
                    writer.WriteString(CaptchaError);
                }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(1, "ErrorCode");
                            ErrorCode = reader.ReadInt32();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "Message");
                            Message = reader.ReadString();
                            break;
                        case 3:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(3, "UsernameError");
                            UsernameError = reader.ReadString();
                            break;
                        case 4:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(4, "PasswordError");
                            PasswordError = reader.ReadString();
                            break;
                        case 5:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(5, "EmailError");
                            EmailError = reader.ReadString();
                            break;
                        case 6:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(6, "CaptchaError");
                            CaptchaError = reader.ReadString();
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (ErrorCode != 0) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetInt32Size(ErrorCode);
                if (Message != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(Message);
                if (UsernameError != null) size += SizeCalculator.GetTagSize(3) + SizeCalculator.GetStringSize(UsernameError);
                if (PasswordError != null) size += SizeCalculator.GetTagSize(4) + SizeCalculator.GetStringSize(PasswordError);
                if (EmailError != null) size += SizeCalculator.GetTagSize(5) + SizeCalculator.GetStringSize(EmailError);
                if (CaptchaError != null) size += SizeCalculator.GetTagSize(6) + SizeCalculator.GetStringSize(CaptchaError);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Empty request for method id 424. It writes nothing and sizes to 0.
        /// </summary>
        public class Dnet_GetSecureLoginInfoRequest : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                // Any field a peer adds is skipped, so reading never fails on content.
                while (reader.ReadHeader(out field, out wireType))
                    reader.Skip(field, wireType);
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                cachedSizeId = sizeCacheId;
                cachedSize = 0;
                return 0;
            }
        }

        /// <summary>
        /// Reply to method id 424: a public key as raw bytes in field 1 and a nonce string in field
        /// 2.
        /// </summary>
        public class Dnet_GetSecureLoginInfoResult : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public byte[] PublicKey { get; set; }
            public string Nonce { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                // Written with the bytes writer. An empty but non-null array still produces a
                // zero-length field.
                if (PublicKey != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteBytes(PublicKey);
                }
                if (Nonce != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(Nonce);
                }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "PublicKey");
                            // Read as raw bytes, never as text, so the key is kept byte for byte.
                            PublicKey = reader.ReadBytes();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "Nonce");
                            Nonce = reader.ReadString();
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (PublicKey != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetBytesSize(PublicKey);
                if (Nonce != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(Nonce);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// A user record: id, display name, avatar URL, a 64-bit last-online value, a country code
        /// and a user token. A LastOnline of 0 is not written.
        /// </summary>
        public class Dnet_SimpleUserInfo : IMessage
        {
            private object cachedSizeId;
            private int cachedSize;

            public string UserId { get; set; }
            public string DisplayName { get; set; }
            public string AvatarUrl { get; set; }
            public long LastOnline { get; set; }
            public string CountryCode { get; set; }
            public string UserToken { get; set; }

            public void Serialize(CodedOutputStream writer, object sizeCacheId)
            {
                if (UserId != null)
                {
                    writer.WriteTag(1, WireType.LengthDelimited);
                    writer.WriteString(UserId);
                }
                if (DisplayName != null)
                {
                    writer.WriteTag(2, WireType.LengthDelimited);
                    writer.WriteString(DisplayName);
                }
                if (AvatarUrl != null)
                {
                    writer.WriteTag(3, WireType.LengthDelimited);
                    writer.WriteString(AvatarUrl);
                }
                if (LastOnline != 0L)
                {
                    writer.WriteTag(4, WireType.Varint);
                    writer.WriteInt64(LastOnline);
                }
                if (CountryCode != null)
                {
                    writer.WriteTag(5, WireType.LengthDelimited);
                    writer.WriteString(CountryCode);
                }
                if (UserToken != null)
                {
                    writer.WriteTag(6, WireType.LengthDelimited);
                    writer.WriteString(UserToken);
                }
            }

            public void Deserialize(CodedInputStream reader)
            {
                int field;
                WireType wireType;
                while (reader.ReadHeader(out field, out wireType))
                {
                    switch (field)
                    {
                        case 1:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(1, "UserId");
                            UserId = reader.ReadString();
                            break;
                        case 2:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(2, "DisplayName");
                            DisplayName = reader.ReadString();
                            break;
                        case 3:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(3, "AvatarUrl");
                            AvatarUrl = reader.ReadString();
                            break;
                        case 4:
                            if (wireType != WireType.Varint) throw new ProtocolErrors.WireTypeException(4, "LastOnline");
                            LastOnline = reader.ReadInt64();
                            break;
                        case 5:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(5, "CountryCode");
                            CountryCode = reader.ReadString();
                            break;
                        case 6:
                            if (wireType != WireType.LengthDelimited) throw new ProtocolErrors.WireTypeException(6, "UserToken");
                            UserToken = reader.ReadString();
                            break;
                        default:
                            reader.Skip(field, wireType);
                            break;
                    }
                }
            }

            public int CalculateSize(object sizeCacheId)
            {
                if (cachedSizeId == sizeCacheId)
                    return cachedSize;
                int size = 0;
                if (UserId != null) size += SizeCalculator.GetTagSize(1) + SizeCalculator.GetStringSize(UserId);
                if (DisplayName != null) size += SizeCalculator.GetTagSize(2) + SizeCalculator.GetStringSize(DisplayName);
                if (AvatarUrl != null) size += SizeCalculator.GetTagSize(3) + SizeCalculator.GetStringSize(AvatarUrl);
                if (LastOnline != 0L) size += SizeCalculator.GetTagSize(4) + SizeCalculator.GetInt64Size(LastOnline);
                if (CountryCode != null) size += SizeCalculator.GetTagSize(5) + SizeCalculator.GetStringSize(CountryCode);
                if (UserToken != null) size += SizeCalculator.GetTagSize(6) + SizeCalculator.GetStringSize(UserToken);
                cachedSizeId = sizeCacheId;
                cachedSize = size;
                return size;
            }
        }

        /// <summary>
        /// Server's transport preference in the authentication result. The zero member is the wire
        /// default and is never written.
        /// </summary>
        public enum ApiSecurityType : int
        {
            RespectClientSetting = 0,
            UseHttp = 1,
            UseHttps = 2,
        }

        /// <summary>
        /// Selects which slot of a Dnet_GenericBigDBEntry holds the value. String is 0, so it is
        /// the implied type when field 1 is missing.
        /// </summary>
        public enum PropertyType : int
        {
            String = 0,
            Int = 1,
            UInt = 2,
            Long = 3,
            Bool = 4,
            Float = 5,
            Double = 6,
            ByteArray = 7,
            DateTime = 8,
            Array = 9,
            Obj = 10,
        }

        /// <summary>
        /// Lock mode of a save request. NoLocks is 0, so it is the implied mode when field 1 is
        /// missing.
        /// </summary>
        public enum LockTypes : int
        {
            NoLocks = 0,
            LockIndividual = 1,
            LockAll = 2,
        }

        #endregion

        /// <summary>
        /// Channel for Unity that refuses synchronous calls and runs each asynchronous call as an
        /// enumerator handed to BackgroundJob. Each call posts through WWW with the shared headers,
        /// waits, then parses a response header before the reply or error body.
        /// </summary>
        public class UnityApiChannel : ApiChannel
        {
            /// <summary>
            /// Headers sent with every request. The token set through PlayerInsightToken lives here
            /// and is updated by readHeader when a response carries a new one.
            /// </summary>
            Dictionary<string, string> headers = new Dictionary<string, string>();
            /// <summary>
            /// Stores the endpoint URL as CallLocation and adds a fixed host header before any call
            /// is made.
            /// </summary>
            public UnityApiChannel(string endpointUrl)
            {
                CallLocation = endpointUrl;
                headers["host"] = "api.playerio.com";
            }

            public override string PlayerInsightToken
            {
                get
                {
                    // Dictionary indexing throws KeyNotFoundException when no token has been
                    // stored yet, through the setter or a response header.
                    return headers["playertoken"];
                }
                set
                {
                    headers["playertoken"] = value;
                }
            }

            /// <summary>
            /// Serializes the request and opens a WWW post to the method's URL with the shared
            /// headers. The type parameter A is not used in the body.
            /// </summary>
            private WWW getRequest<A>(int method, IMessage args)
            {
                try
                {
                    var data = MessageSerializer.Serialize(args);
                    // The URL is CallLocation, a slash and the method id; a CallLocation of X and
                    // method 27 give X/27. An empty body is replaced by one zero byte, so a
                    // request is always posted with at least one byte.
                    return new WWW(CallLocation + "/" + method, data.Length > 0 ? data : new byte[1], headers);
                }
                catch (Exception e)
                {
                    // The failure is logged and then rethrown with throw;, which keeps the
                    // original stack. It surfaces from the enumerator before the try block in call
                    // is reached.
                    Debug.LogError(e.ToString());
                    throw;
                }
            }

            public override O Call<A, O, E>(int method, A args)
            {
                // Always throws. A synchronous call would have to block on the network inside
                // Unity's single update loop, so only the callback overload is supported.
                throw new PlayerIOError(ErrorCode.GeneralError, "Synchronous calls are not support with Unity3D, because they would stall the entire unity runtime");
            }

            public override void Call<A, O, E>(int method, A args, Callback<O> success, Callback<E> error)
            {
                // Returns at once. The request starts only when BackgroundJob advances the
                // enumerator, so the call's arguments are serialized at that later time.
                BackgroundJob.Enqueue(call(method, args, success, error));
            }

            /// <summary>
            /// Runs one call in steps: build the request, yield it, then interpret the finished
            /// response. Each outcome goes to exactly one of success, error or the log.
            /// </summary>
            IEnumerator call<A, O, E>(int method, A args, Callback<O> success, Callback<E> error) where A : IMessage, new() where O : IMessage, new() where E : Exception
            {
                // A serialization failure throws here, outside the try block below, so it is not
                // turned into an error callback.
                var w = getRequest<A>(method, args);
                // Yields the WWW object to whatever drives the enumerator. The code after this
                // point reads w.error and w.bytes, which requires the request to have finished.
                yield return w;
                try
                {
                    // A transport-level error skips body parsing. Otherwise the bytes are wrapped
                    // in a stream that readHeader and the deserializer read in turn.
                    if (w.error == null)
                        using (var s = new MemoryStream(w.bytes))
                            if (readHeader(s))
                            {
                                // The reply body starts right after the header bytes that
                                // readHeader consumed. A null success skips deserialization
                                // altogether.
                                if (success != null)
                                    success(MessageSerializer.Deserialize<O>(s));
                            }
                            else
                            {
                                // A non-success status means the remaining bytes are an error body
                                // in the format GetError expects for E.
                                if (error != null)
                                    error(GetError<E>(s));
                            }
                    else
                    {
                        // Network failures are reported with code NetworkIssue. The as-cast yields
                        // null unless E can hold a PlayerIOError. With no error handler, the
                        // failure is logged with code GeneralError instead.
                        if (error != null)
                            error(new PlayerIOError(ErrorCode.NetworkIssue, w.error) as E);
                        else
                            Debug.LogError(new PlayerIOError(ErrorCode.GeneralError, w.error).ToString());
                    }
                }
                catch (Exception ex)
                {
                    // Parse errors and exceptions thrown by the callbacks themselves are caught
                    // and logged here. They never propagate to BackgroundJob, and no other
                    // callback is called afterwards.
                    Debug.LogError(ex.ToString());
                }
            }

            /// <summary>
            /// Consumes the response header and returns true when a reply body follows, false when
            /// an error body follows. It may replace PlayerInsightToken as a side effect.
            /// </summary>
            bool readHeader(Stream responseStream)
            {
                // A first byte of 1 means a token follows. ReadByte returns -1 at the end of the
                // stream, so an empty response carries no token.
                bool hasAsyncResponse = responseStream.ReadByte() == 1;
                if (hasAsyncResponse)
                {
                    // A two-byte big-endian length: C# evaluates the left ReadByte first, so that
                    // byte becomes the high one. The bytes 0x00 0x03 give a length of 3, and the
                    // maximum is 65535.
                    ushort l = (ushort)(responseStream.ReadByte() << 8 | responseStream.ReadByte());
                    byte[] s = new byte[l];
                    // A single Read of exactly the announced length. The stream position then sits
                    // just after the token.
                    responseStream.Read(s, 0, s.Length);
                    // The token is decoded as UTF-8 and stored through the property, so every
                    // later request sends it. For the response bytes 0x01 0x00 0x03 'a' 'b' 'c'
                    // 0x01, the token becomes "abc".
                    PlayerInsightToken = Encoding.UTF8.GetString(s, 0, s.Length);
                }

                // The status byte: 1 means success. Any other value, including -1 for a response
                // that ends here, sends the remaining bytes down the error path.
                return responseStream.ReadByte() == 1;
            }
        }
    }
}
