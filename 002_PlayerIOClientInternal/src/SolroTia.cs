/*
 * Handles message serialization and play-code storage for the client. SizeCalculator and
 * CodedOutputStream pass each size query and each write on to identifier1071. MessageSerializer
 * uses them to size a message, allocate an array of exactly that length and serialize into it, or
 * to deserialize a message from a stream. ListConverter maps between arrays and lists, treating
 * null as empty. PlayCodeStorage picks a store by platform, a Java proxy on Android or native
 * functions on iOS, and both hold the code list as one pipe-separated string.
 */
namespace PlayerIOClient.Internal
{
    /// <summary>
    /// Every method except GetTagSize sizes a value without its tag. The tag is sized on its own,
    /// matching CodedOutputStream, where WriteTag and the value writers are separate calls.
    /// </summary>
    static class SizeCalculator
    {
        public static int GetTagSize(int fieldNumber)
        {
            return identifier1071.ComputeTagSize(fieldNumber);
        }

        public static int GetDoubleSize(double value)
        {
            return identifier1071.ComputeDoubleSizeNoTag(value);
        }

        public static int GetFloatSize(float value)
        {
            return identifier1071.ComputeFloatSizeNoTag(value);
        }

        public static int GetInt32Size(int value)
        {
            return identifier1071.ComputeInt32SizeNoTag(value);
        }

        public static int GetInt64Size(long value)
        {
            return identifier1071.ComputeInt64SizeNoTag(value);
        }

        public static int GetUInt32Size(uint value)
        {
            return identifier1071.ComputeUInt32SizeNoTag(value);
        }

        public static int GetBoolSize(bool value)
        {
            return identifier1071.ComputeBoolSizeNoTag(value);
        }

        public static int GetStringSize(string value)
        {
            return identifier1071.ComputeStringSizeNoTag(value);
        }

        public static int GetBytesSize(byte[] value)
        {
            return identifier1071.ComputeBytesSizeNoTag(value);
        }

        /// <summary>
        /// Sizes an embedded message including its length prefix, which must match what
        /// CodedOutputStream.WriteMessage emits.
        /// </summary>
        public static int GetMessageSize(IMessage message, object sizeCacheId)
        {
            // The same sizeCacheId is passed through so nested CalculateSize calls share one cache
            // key.
            int messageSize = message.CalculateSize(sizeCacheId);
            // The total is the length prefix plus the body. For example, a 200-byte body whose
            // prefix is sized at 2 bytes gives 202.
            return GetInt32Size(messageSize) + messageSize;
        }
    }

    /// <summary>
    /// Wraps an identifier1071 built over a caller-supplied array. Callers write a field by calling
    /// WriteTag first and then exactly one of the value writers.
    /// </summary>
    class CodedOutputStream
    {
        private identifier1071 output;

        public CodedOutputStream(byte[] output)
        {
            this.output = identifier1071.CreateInstance(output);
        }

        public void Flush()
        {
            output.Flush();
        }

        public void WriteTag(int fieldNumber, WireType type)
        {
            output.WriteTag(fieldNumber, type);
        }

        public void WriteDouble(double value)
        {
            output.WriteDoubleNoTag(value);
        }

        public void WriteFloat(float value)
        {
            output.WriteFloatNoTag(value);
        }

        public void WriteInt32(int value)
        {
            output.WriteInt32NoTag(value);
        }

        public void WriteInt64(long value)
        {
            output.WriteInt64NoTag(value);
        }

        public void WriteUInt32(uint value)
        {
            output.WriteUInt32NoTag(value);
        }

        public void WriteBool(bool value)
        {
            output.WriteBoolNoTag(value);
        }

        public void WriteString(string value)
        {
            output.WriteStringNoTag(value);
        }

        public void WriteBytes(byte[] value)
        {
            output.WriteBytesNoTag(value);
        }

        public void WriteMessage(IMessage message, object sizeCacheId)
        {
            // The body is sized before anything is written so the length prefix can come first.
            // The same sizeCacheId lets this call line up with the GetMessageSize computation.
            int messageSize = message.CalculateSize(sizeCacheId);
            output.WriteRawVarint32((uint)messageSize);
            // Serialize gets this same stream, so nested fields and messages append straight after
            // the prefix.
            message.Serialize(this, sizeCacheId);
        }
    }

    class MessageSerializer
    {
        public static T Deserialize<T>(System.IO.Stream stream)
            where T : IMessage, new()
        {
            // A value type T has a non-null default, so that default is used. For a reference type
            // the default is null, so a new instance is built with Activator.
            T instance = (default(T) != null) ? default(T) : System.Activator.CreateInstance<T>();
            Deserialize(stream, instance);
            return instance;
        }

        public static void Deserialize(System.IO.Stream stream, IMessage instance)
        {
            instance.Deserialize(new CodedInputStream(stream));
        }

        /// <summary>
        /// The order is fixed: size the message, allocate exactly that many bytes, serialize into
        /// them, then flush.
        /// </summary>
        public static byte[] Serialize(IMessage msg)
        {
            // A fresh object per call acts as the cache key, so sizes computed here are tied to
            // this one serialization.
            object sizeCacheId = new object();
            // The array is exactly the calculated size, so the bytes written by Serialize must add
            // up to CalculateSize.
            byte[] msgData = new byte[msg.CalculateSize(sizeCacheId)];
            CodedOutputStream cos = new CodedOutputStream(msgData);
            msg.Serialize(cos, sizeCacheId);
            // Flush runs before the array is returned to the caller.
            cos.Flush();
            return msgData;
        }
    }

    class ListConverter
    {
        /// <summary>
        /// A null array gives an empty list rather than null. Element order is kept, and capacity
        /// is preset to the array length.
        /// </summary>
        internal static System.Collections.Generic.List<O> ConvertAll<T, O>(T[] array, System.Converter<T, O> converter)
        {
            if (array == null)
            {
                return new System.Collections.Generic.List<O>();
            }
            System.Collections.Generic.List<O> result = new System.Collections.Generic.List<O>(array.Length);
            for (int i = 0; i != array.Length; ++i)
            {
                result.Add(converter(array[i]));
            }
            return result;
        }

        /// <summary>
        /// A null list gives a zero-length array. Otherwise each element is converted in order into
        /// an array of the same length.
        /// </summary>
        internal static O[] ConvertToArray<T, O>(System.Collections.Generic.List<T> list, System.Converter<T, O> converter)
        {
            if (list == null)
            {
                return new O[0];
            }
            O[] result = new O[list.Count];
            for (int i = 0; i != list.Count; ++i)
            {
                result[i] = converter(list[i]);
            }
            return result;
        }
    }

    class PlayCodeStorage
    {
        public static System.Collections.Generic.List<string> GetPlayCodes()
        {
            // Platforms other than iPhone and Android fall through and get an empty list.
            switch (UnityEngine.Application.platform)
            {
                case UnityEngine.RuntimePlatform.IPhonePlayer:
                    return IOSPlayCodeStorage.GetPlayCodes();

                case UnityEngine.RuntimePlatform.Android:
                    var andServiceClass = new AndroidJavaProxy();
                    andServiceClass.Setup("com.playerio.PlayCodeStorage", new object[0]);
                    var playCodes = andServiceClass.Call<string>("getPlayCodes", new object[0]);
                    // The stored value is one pipe-joined string. RemoveEmptyEntries turns an
                    // empty string into an empty list and "a||b" into [a, b].
                    return new System.Collections.Generic.List<string>(playCodes.Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries));
            }
            return new System.Collections.Generic.List<string>();
        }

        public static void SetPlayCodes(System.Collections.Generic.List<string> playCodes)
        {
            // Null is replaced by an empty list so the Join below stores an empty string.
            if (playCodes == null || playCodes.Count == 0)
            {
                playCodes = new System.Collections.Generic.List<string>();
            }
            // On any other platform nothing is stored.
            switch (UnityEngine.Application.platform)
            {
                case UnityEngine.RuntimePlatform.Android:
                    var andServiceClass = new AndroidJavaProxy();
                    andServiceClass.Setup("com.playerio.PlayCodeStorage", new object[0]);
                    andServiceClass.Call("setPlayCodes", new object[] { string.Join("|", playCodes.ToArray()) });
                    break;

                case UnityEngine.RuntimePlatform.IPhonePlayer:
                    IOSPlayCodeStorage.SetPlayCodes(playCodes);
                    break;
            }
        }
    }

    /// <summary>
    /// Uses the same pipe-separated format as the Android path, through functions linked into the
    /// app binary ("__Internal").
    /// </summary>
    class IOSPlayCodeStorage
    {
        [System.Runtime.InteropServices.DllImport("__Internal")]
        private static extern void __PlayerIO_PlayCodeStorage_IOS_SetPlayCodes(string playCode);

        [System.Runtime.InteropServices.DllImport("__Internal")]
        private static extern string __PlayerIO_PlayCodeStorage_IOS_GetPlayCodes();

        public static System.Collections.Generic.List<string> GetPlayCodes()
        {
            string playCodes = __PlayerIO_PlayCodeStorage_IOS_GetPlayCodes();
            return new System.Collections.Generic.List<string>(playCodes.Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        public static void SetPlayCodes(System.Collections.Generic.List<string> playCodes)
        {
            // For example, ["a", "b"] is passed as "a|b", and GetPlayCodes splits it back into two
            // entries.
            __PlayerIO_PlayCodeStorage_IOS_SetPlayCodes(string.Join("|", playCodes.ToArray()));
        }
    }
}
