/*
 * Exposes one value received from the server as a DatabaseValue without converting it up front.
 * ValueType maps the wire type onto DatabaseValueType, and each getter checks that wire type
 * before reading the matching field, throwing the standard type error otherwise. Byte arrays,
 * nested objects and arrays are built on first request and kept, so later calls return the same
 * instance.
 */
using System;
using PlayerIOClient;

namespace PlayerIOClient.Internal
{
    class PropertyBagVersion : DatabaseValue
    {
        ApiChannel.Dnet_GenericBigDBEntry value;
        /// <summary>
        /// Copy of the server's byte array, made on first request; callers edit this copy, never
        /// the received entry.
        /// </summary>
        byte[] clone = null;
        DatabaseObject obj;
        DatabaseArray array;
        public PropertyBagVersion(ApiChannel.Dnet_GenericBigDBEntry value)
        {
            this.value = value;
        }

        public override DatabaseValueType ValueType
        {
            get
            {
                switch (value.ValueType)
                {
                    case ApiChannel.PropertyType.String:
                        return DatabaseValueType.String;
                    case ApiChannel.PropertyType.Int:
                        return DatabaseValueType.Int;
                    case ApiChannel.PropertyType.UInt:
                        return DatabaseValueType.UInt;
                    case ApiChannel.PropertyType.Long:
                        return DatabaseValueType.Long;
                    case ApiChannel.PropertyType.Bool:
                        return DatabaseValueType.Bool;
                    case ApiChannel.PropertyType.Float:
                        return DatabaseValueType.Float;
                    case ApiChannel.PropertyType.Double:
                        return DatabaseValueType.Double;
                    case ApiChannel.PropertyType.ByteArray:
                        return DatabaseValueType.ByteArray;
                    case ApiChannel.PropertyType.DateTime:
                        return DatabaseValueType.DateTime;
                    case ApiChannel.PropertyType.Obj:
                        return DatabaseValueType.Obj;
                    case ApiChannel.PropertyType.Array:
                        return DatabaseValueType.Array;
                    default:
                        throw new Exception("Unexpected ApiChannel.PropertyType:" + value.ValueType);
                }
            }
        }

        public override string GetString()
        {
            if (value.ValueType == ApiChannel.PropertyType.String)
            {
                return value.String;
            }
            throw WrongType("a string");
        }

        public override int GetInt()
        {
            if (value.ValueType == ApiChannel.PropertyType.Int)
            {
                return value.Int;
            }
            throw WrongType("an integer");
        }

        public override uint GetUInt()
        {
            if (value.ValueType == ApiChannel.PropertyType.UInt)
            {
                return value.UInt;
            }
            throw WrongType("an uint");
        }

        public override long GetLong()
        {
            if (value.ValueType == ApiChannel.PropertyType.Long)
            {
                return value.Long;
            }
            throw WrongType("a long");
        }

        public override bool GetBool()
        {
            if (value.ValueType == ApiChannel.PropertyType.Bool)
            {
                return value.Bool;
            }
            throw WrongType("a boolean");
        }

        public override float GetFloat()
        {
            if (value.ValueType == ApiChannel.PropertyType.Float)
            {
                return value.Float;
            }
            throw WrongType("a float");
        }

        public override double GetDouble()
        {
            if (value.ValueType == ApiChannel.PropertyType.Double)
            {
                return value.Double;
            }
            throw WrongType("a double");
        }

        /// <summary>
        /// The copy is made once and then reused, so changes a caller makes to the returned array
        /// are seen by later calls.
        /// </summary>
        public override byte[] GetBytes()
        {
            if (value.ValueType == ApiChannel.PropertyType.ByteArray)
            {
                if (clone == null)
                {
                    byte[] source = value.ByteArray;
                    clone = new byte[source.Length];
                    Array.Copy(source, clone, source.Length);
                }
                return clone;
            }
            throw WrongType("a byte array (byte[])");
        }

        /// <summary>
        /// The wire value is milliseconds since 1970-01-01, so 86,400,000 gives 1970-01-02 00:00;
        /// the result's Kind is Unspecified.
        /// </summary>
        public override DateTime GetDateTime()
        {
            if (value.ValueType == ApiChannel.PropertyType.DateTime)
            {
                return new DateTime(1970, 1, 1).AddMilliseconds((double)value.DateTime);
            }
            throw WrongType("a datetime");
        }


        /// <summary>
        /// The wrapper is cached because its core carries the InObjectGraph flag and any later
        /// edits; a new wrapper on each call would start again from the server properties and lose
        /// them.
        /// </summary>
        public override DatabaseObject GetObject()
        {
            if (value.ValueType == ApiChannel.PropertyType.Obj)
            {
                return obj ?? (obj = new MyDbObject(new DatabaseDictionaryCore(value.ObjectProperties)));
            }
            throw WrongType("an object");
        }

        public override DatabaseArray GetArray()
        {
            if (value.ValueType == ApiChannel.PropertyType.Array)
            {
                // Cached the same way as GetObject, with an ArrayCore keyed by index.
                return array ?? (array = new MyDbArray(new ArrayCore(value.ArrayProperties)));
            }
            throw WrongType("an array");
        }
    }
}
