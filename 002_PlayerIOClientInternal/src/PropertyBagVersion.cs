using System;
using PlayerIOClient;

namespace PlayerIOClient.Internal
{
    /// <summary>
    /// Wraps one received value. The type is read from the wire type on every access, and each
    /// getter checks that it matches.
    /// </summary>
    class PropertyBagVersion : DatabaseValue
    {
        PlayerIOChannel.PropertyValue value;
        byte[] clone = null;
        DatabaseObject obj;
        DatabaseArray array;
        public PropertyBagVersion(PlayerIOChannel.PropertyValue value)
        {
            this.value = value;
        }

        public override DatabaseValueType ValueType
        {
            get
            {
                switch (value.Type)
                {
                    case PlayerIOChannel.ValueType.String:
                        return DatabaseValueType.String;
                    case PlayerIOChannel.ValueType.Int:
                        return DatabaseValueType.Int;
                    case PlayerIOChannel.ValueType.UInt:
                        return DatabaseValueType.UInt;
                    case PlayerIOChannel.ValueType.Long:
                        return DatabaseValueType.Long;
                    case PlayerIOChannel.ValueType.Bool:
                        return DatabaseValueType.Bool;
                    case PlayerIOChannel.ValueType.Float:
                        return DatabaseValueType.Float;
                    case PlayerIOChannel.ValueType.Double:
                        return DatabaseValueType.Double;
                    case PlayerIOChannel.ValueType.ByteArray:
                        return DatabaseValueType.ByteArray;
                    case PlayerIOChannel.ValueType.DateTime:
                        return DatabaseValueType.DateTime;
                    case PlayerIOChannel.ValueType.Obj:
                        return DatabaseValueType.Obj;
                    case PlayerIOChannel.ValueType.Array:
                        return DatabaseValueType.Array;
                    default:
                        // Wire types without a mapping throw here, so ValueType, ToString and
                        // GetAsObject all fail for them.
                        throw new Exception("Unexpected PlayerIOChannel.ValueType:" + value.Type);
                }
            }
        }

        public override string GetString()
        {
            if (value.Type == PlayerIOChannel.ValueType.String)
            {
                return value.String;
            }
            throw WrongType("a string");
        }

        public override int GetInt()
        {
            if (value.Type == PlayerIOChannel.ValueType.Int)
            {
                return value.Int;
            }
            throw WrongType("an integer");
        }

        public override uint GetUInt()
        {
            if (value.Type == PlayerIOChannel.ValueType.UInt)
            {
                return value.UInt;
            }
            throw WrongType("an uint");
        }

        public override long GetLong()
        {
            if (value.Type == PlayerIOChannel.ValueType.Long)
            {
                return value.Long;
            }
            throw WrongType("a long");
        }

        public override bool GetBool()
        {
            if (value.Type == PlayerIOChannel.ValueType.Bool)
            {
                return value.Bool;
            }
            throw WrongType("a boolean");
        }

        public override float GetFloat()
        {
            if (value.Type == PlayerIOChannel.ValueType.Float)
            {
                return value.Float;
            }
            throw WrongType("a float");
        }

        public override double GetDouble()
        {
            if (value.Type == PlayerIOChannel.ValueType.Double)
            {
                return value.Double;
            }
            throw WrongType("a double");
        }

        public override byte[] GetBytes()
        {
            if (value.Type == PlayerIOChannel.ValueType.ByteArray)
            {
                // The copy is made on first call and cached. Later calls return the same copy, so
                // caller edits show up there but never in the received array.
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

        public override DateTime GetDateTime()
        {
            if (value.Type == PlayerIOChannel.ValueType.DateTime)
            {
                // The wire value is milliseconds since 1970-01-01, e.g. 86400000 gives 1970-01-02.
                // The result has an unspecified DateTimeKind.
                return new DateTime(1970, 1, 1).AddMilliseconds((double)value.DateTime);
            }
            throw WrongType("a datetime");
        }


        public override DatabaseObject GetObject()
        {
            if (value.Type == PlayerIOChannel.ValueType.Obj)
            {
                // Built once and cached, so repeated calls return the same instance and edits made
                // to it persist.
                return obj ?? (obj = new CoreDatabaseObject(new DatabaseDictionaryCore(value.Obj)));
            }
            throw WrongType("an object");
        }

        public override DatabaseArray GetArray()
        {
            if (value.Type == PlayerIOChannel.ValueType.Array)
            {
                return array ?? (array = new CoreDatabaseArray(new ArrayCore(value.Array)));
            }
            throw WrongType("an array");
        }
    }
}
