/*
 * Holds the keyed values of a database object or array and enforces the rules for changing them.
 * DatabaseCore<K> keeps a lazily filled dictionary and checks each value in Set: no null strings,
 * byte arrays, objects or arrays, no out-of-range dates, and no circular or doubly attached
 * nesting. deepAction walks dotted paths such as "a.b.c" through nested cores to get, set or
 * remove a value, converting each segment with the core's own MakeKey. DatabaseValue is the typed
 * value stored in the dictionary, and its getters throw unless a subclass overrides the one for
 * its type. DatabaseDictionaryCore and ArrayCore build string-keyed and int-keyed cores from
 * server property lists, and each core's InObjectGraph flag, kept in step by Set and Remove, marks
 * it as already nested somewhere.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PlayerIOClient;
using PlayerIOClient.Internal;

namespace PlayerIOClient.Internal
{

    /// <summary>
    /// Base for object cores, which use string keys, and array cores, which use int keys;
    /// subclasses supply the starting values and the conversion from a path segment to a key.
    /// </summary>
    public abstract class DatabaseCore<K>
    {
        public object ServerState;
        public bool IsSaving = false;
        private Dictionary<K, DatabaseValue> _values;
        /// <summary>
        /// True once this core is attached under a parent or was built from server data. Set
        /// refuses to attach a core with this flag set, so a core can sit in only one place, and
        /// Remove clears it again.
        /// </summary>
        protected bool InObjectGraph = false;
        /// <summary>
        /// Built on first access: AddInitialValues fills a fresh dictionary, and only then is it
        /// stored, so every later access sees the same filled instance.
        /// </summary>
        public IDictionary<K, DatabaseValue> Dictionary
        {
            get
            {
                if (_values == null)
                {
                    var source = new Dictionary<K, DatabaseValue>();
                    AddInitialValues(source);
                    _values = source;
                }
                return _values;
            }
        }
        /// <summary>
        /// Called once, from the Dictionary getter, to load the starting entries.
        /// </summary>
        public abstract void AddInitialValues(IDictionary<K, DatabaseValue> dict);

        /// <summary>
        /// Turns one segment of a dotted path into a key of this core's type; deepAction and the
        /// array branch of ToString both rely on it.
        /// </summary>
        public abstract K MakeKey(string value);
        protected DatabaseCore()
        {

        }
        /// <summary>
        /// Renders the whole nested tree, starting with no indentation.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            ToString("", sb);
            return sb.ToString();
        }
        /// <summary>
        /// Arrays print as a dense list from index 0 up to the highest key, so gaps show as
        /// &lt;null&gt;: keys {0, 2} give count 3 and the lines "0: value", "1: &lt;null&gt;", "2:
        /// value". Objects print their entries in dictionary order, and each nested value is one
        /// tab deeper.
        /// </summary>
        internal void ToString(string indention, StringBuilder sb)
        {
            if (typeof(K) == typeof(int))
            {
                var keys = new List<K>(Dictionary.Keys);
                keys.Sort();
                // Sorting puts the highest key last; count is that index plus one, or 0 for an
                // empty array.
                var count = keys.Count == 0 ? 0 : ((int)(object)keys[keys.Count - 1]) + 1;
                sb.AppendLine("[");
                for (int i = 0; i != count; i++)
                {
                    sb.Append(indention).Append("\t").Append(i).Append(": ");
                    DatabaseValue value;
                    if (Dictionary.TryGetValue(MakeKey(i + ""), out value))
                    {
                        value.ToString(indention + "\t", sb);
                    }
                    else
                    {
                        sb.Append("<null>");
                    }
                    sb.AppendLine(i < count - 1 ? ", " : "");
                }
                sb.Append(indention).Append("]");

            }
            else
            {
                sb.AppendLine("{");
                // Becomes true once the first entry is written, so a comma and line break go
                // before each later entry only.
                bool first = false;
                foreach (var entry in Dictionary)
                {
                    if (first)
                    {
                        sb.Append(", ");
                        sb.AppendLine();
                    }
                    sb.Append(indention).Append("\t").Append(entry.Key).Append(": ");
                    entry.Value.ToString(indention + "\t", sb);
                    first = true;
                }
                sb.AppendLine();
                sb.Append(indention).Append("}");
            }
        }

        /// <summary>
        /// These static helpers give cores access to the Version and Core members of DatabaseObject
        /// and DatabaseArray.
        /// </summary>
        public static string GetVersion(DatabaseObject obj)
        {
            return obj.Version;
        }

        public static void SetVersion(DatabaseObject obj, string newVersion)
        {
            obj.Version = newVersion;
        }

        public static DatabaseCore<string> GetCore(DatabaseObject obj)
        {
            return obj.Core;
        }

        public static DatabaseCore<int> GetCore(DatabaseArray arr)
        {
            return arr.Core;
        }

        /// <summary>
        /// Searches depth-first through every nested object and array for a core that is the given
        /// one by reference. Set uses it to refuse a value that already contains this core, because
        /// attaching it would form a cycle.
        /// </summary>
        private bool deepExists(object core)
        {
            if (Dictionary.Count > 0)
            {
                foreach (var valuePair in Dictionary)
                {
                    if (valuePair.Value.ValueType == DatabaseValueType.Obj)
                    {
                        DatabaseObject obj = valuePair.Value.GetObject();
                        if (obj != null)
                        {
                            if (ReferenceEquals(obj.Core, core) || obj.Core.deepExists(core))
                                return true;
                        }
                    }
                    else if (valuePair.Value.ValueType == DatabaseValueType.Array)
                    {
                        DatabaseArray arr = valuePair.Value.GetArray();
                        if (arr != null)
                        {
                            if (ReferenceEquals(arr.Core, core) || arr.Core.deepExists(core))
                                return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Removing a nested object or array clears its InObjectGraph flag, so it can be attached
        /// elsewhere afterwards; a missing key does nothing.
        /// </summary>
        internal void Remove(K key)
        {
            DatabaseValue value;
            if (Dictionary.TryGetValue(key, out value))
            {
                Dictionary.Remove(key);
                if (value.ValueType == DatabaseValueType.Obj)
                {
                    GetCore(value.GetObject()).InObjectGraph = false;
                }
                else if (value.ValueType == DatabaseValueType.Array)
                {
                    GetCore(value.GetArray()).InObjectGraph = false;
                }
            }
        }

        /// <summary>
        /// Checks the value by type before storing it, then returns the same value. Null strings,
        /// byte arrays, objects and arrays are rejected with a pointer to Remove. A nested object
        /// or array is rejected if it is this core itself, is already in a graph, or contains this
        /// core anywhere below; otherwise it is marked as being in the graph.
        /// </summary>
        internal DatabaseValue Set(K key, DatabaseValue value)
        {
            switch (value.ValueType)
            {
                case DatabaseValueType.String:
                    if (value.GetString() == null)
                        throw new PlayerIOError(ErrorCode.GeneralError, "You cannot set null values on strings. Use the Remove() method to remove entries."); break;
                case DatabaseValueType.ByteArray:
                    if (value.GetBytes() == null)
                        throw new PlayerIOError(ErrorCode.GeneralError, "You cannot set null values on bytearrays. Use the Remove() method to remove entries."); break;
                case DatabaseValueType.Obj:
                    {
                        var obj = value.GetObject();
                        if (obj != null)
                        {
                            // The InObjectGraph check also stops the same child from being set
                            // under two keys or two parents, not only true cycles.
                            if (ReferenceEquals(obj.Core, this) || obj.Core.InObjectGraph || obj.Core.deepExists(this))
                                throw new PlayerIOError(ErrorCode.CircularReference, "Cannot create circular references inside database objects");
                            else
                            {
                                obj.Core.InObjectGraph = true;
                            }
                        }
                        else
                        {
                            throw new PlayerIOError(ErrorCode.GeneralError, "You cannot set null values on database objects. Use the Remove() method to remove entries.");
                        }
                        break;
                    }
                case DatabaseValueType.Array:
                    {
                        var arr = value.GetArray();
                        if (arr != null)
                        {
                            if (ReferenceEquals(arr.Core, this) || arr.Core.InObjectGraph || arr.Core.deepExists(this))
                                throw new PlayerIOError(ErrorCode.CircularReference, "Cannot create circular references inside database objects");
                            else
                            {
                                arr.Core.InObjectGraph = true;
                            }
                        }
                        else
                        {
                            throw new PlayerIOError(ErrorCode.GeneralError, "You cannot set null values on database objects. Use the Remove() method to remove entries.");
                        }
                        break;
                    }
                case DatabaseValueType.DateTime:
                    {
                        var date = value.GetDateTime();
                        // Both limits are excluded, so DateTime.MinValue and DateTime.MaxValue
                        // themselves throw.
                        if (date >= DateTime.MaxValue || date <= DateTime.MinValue)
                            throw new PlayerIOError(ErrorCode.ArgumentOutOfRange, "The Date must be a reasonable value!");
                        break;
                    }
                default:
                    break;
            }
            Dictionary[key] = value;
            return value;
        }
        /// <summary>
        /// Splits a dotted path and starts the walk at this core. Empty segments are dropped, so
        /// "a..b" acts as "a.b", and a path with no segments at all, such as "" or ".", throws.
        /// </summary>
        internal DatabaseValue PerformDeepAction(string property, DeepAction action, DatabaseValue setValue)
        {
            var properties = property.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (properties.Length > 0)
            {
                return deepAction(properties, 0, action, setValue);
            }
            throw new Exception("A bad thing happend: You didn't specify a property.");
        }

        /// <summary>
        /// Resolves one segment per call and recurses into the nested core for the next. For
        /// "a.0.b" it reads key "a" here, index 0 in the array found there, then key "b" in the
        /// object inside that array, and each core converts its own segment with its MakeKey.
        /// </summary>
        private DatabaseValue deepAction(string[] propertyChain, int chainIndex, DeepAction action, DatabaseValue setValue)
        {
            var key = MakeKey(propertyChain[chainIndex]);
            bool last = chainIndex == propertyChain.Length - 1;
            if (!last)
            {
                DatabaseValue value;
                if (Dictionary.TryGetValue(key, out value))
                {
                    if (value.ValueType == DatabaseValueType.Obj)
                    {
                        return value.GetObject().Core.deepAction(propertyChain, chainIndex + 1, action, setValue);
                    }
                    else if (value.ValueType == DatabaseValueType.Array)
                    {
                        return value.GetArray().Core.deepAction(propertyChain, chainIndex + 1, action, setValue);
                    }
                    else
                    {
                        // Builds the path up to the failing segment for the message: for the chain
                        // a.b.c with "a" holding an int, str is "a".
                        string str = "";
                        for (int t = 0; t != chainIndex + 1; t++)
                        {
                            str += (t == 0 ? "" : ".") + propertyChain[t];
                        }
                        throw new Exception("Cannot access "+ string.Join(".",propertyChain) + " because " + str + " is not an object, but rather of type: " + value.ValueType);
                    }
                }
                else
                {
                    switch (action) {
                        // Set creates missing intermediate levels as objects, even when the parent
                        // is an array, so setting "x.y" on an empty object first stores a new
                        // object under "x".
                        case DeepAction.Set:
                            var newValue = new DatabaseObject();
                            Dictionary[key] = new DatabaseValue.DatabaseObjectValue(newValue);
                            return newValue.Core.deepAction(propertyChain, chainIndex + 1, action, setValue);
                        // Get and Remove stop at a missing level and return null instead of
                        // throwing.
                        default:
                            return null;
                    }
                }
            }
            else
            {
                switch (action)
                {
                    case DeepAction.Get:
                        DatabaseValue value;
                        if (Dictionary.TryGetValue(key, out value))
                            return value;
                        return null;
                    // The result of Set is discarded, so the Set path returns null rather than the
                    // stored value.
                    case DeepAction.Set:
                        Set(key, setValue);
                        return null;
                    case DeepAction.Remove:
                        Remove(key);
                        break;
                    default:
                        throw new Exception("Unknown deep action:" + action);
                }
                return null;
            }

        }
        /// <summary>
        /// A missing property and a missing intermediate level both give null from the walk;
        /// throwOnMissing decides whether that becomes an exception.
        /// </summary>
        internal DatabaseValue DeepGet(string property, bool throwOnMissing)
        {
            DatabaseValue value = PerformDeepAction(property, DeepAction.Get, null);
            if (value != null)
                return value;
            if (throwOnMissing)
                throw new Exception("Property does not exist: " + property);
            return null;
        }

        internal DatabaseValue DeepSet(string property, DatabaseValue value)
        {
            return PerformDeepAction(property, DeepAction.Set, value);
        }
    }

    /// <summary>
    /// Typed value held by a core. Each getter throws a type error by default, and each concrete
    /// subclass overrides only the getter for its own type, so reading with the wrong getter fails
    /// with a message naming the real type.
    /// </summary>
    public abstract class DatabaseValue
    {
        protected DatabaseValue()
        {

        }
        public abstract DatabaseValueType ValueType
        {
            get;
        }

        protected PlayerIOError WrongType(string type)
        {
            return new PlayerIOError(ErrorCode.GeneralError, "The value is not " + type + ", it's type is: " + ValueType);
        }

        public virtual string GetString()
        {
            throw WrongType("a string");
        }
        public virtual int GetInt()
        {
            throw WrongType("an integer");
        }
        public virtual uint GetUInt()
        {
            throw WrongType("an uint");
        }
        public virtual long GetLong()
        {
            throw WrongType("a long");
        }
        public virtual bool GetBool()
        {
            throw WrongType("a boolean");
        }
        public virtual float GetFloat()
        {
            throw WrongType("a float");
        }
        public virtual double GetDouble()
        {
            throw WrongType("a double");
        }
        public virtual byte[] GetBytes()
        {
            throw WrongType("a byte array (byte[])");
        }
        public virtual DateTime GetDateTime()
        {
            throw WrongType("a datetime");
        }
        public virtual DatabaseObject GetObject()
        {
            throw WrongType("an object");
        }
        public virtual DatabaseArray GetArray()
        {
            throw WrongType("an array");
        }
        /// <summary>
        /// Boxes the value through the getter that matches ValueType; a type outside the listed
        /// ones throws.
        /// </summary>
        public object GetAsObject()
        {
            switch (ValueType)
            {
                case DatabaseValueType.String:
                    return GetString();
                case DatabaseValueType.Int:
                    return GetInt();
                case DatabaseValueType.UInt:
                    return GetUInt();
                case DatabaseValueType.Long:
                    return GetLong();
                case DatabaseValueType.Bool:
                    return GetBool();
                case DatabaseValueType.Float:
                    return GetFloat();
                case DatabaseValueType.Double:
                    return GetDouble();
                case DatabaseValueType.ByteArray:
                    return GetBytes();
                case DatabaseValueType.DateTime:
                    return GetDateTime();
                case DatabaseValueType.Obj:
                    return GetObject();
                case DatabaseValueType.Array:
                    return GetArray();
            }
            throw new PlayerIOError(ErrorCode.GeneralError, "Unknown DbValueType:" + ValueType);
        }
        /// <summary>
        /// Strings are quoted and byte arrays print only as a placeholder. Nested objects and
        /// arrays are rendered by their core at the current indentation, so their closing bracket
        /// lines up with their own key.
        /// </summary>
        internal void ToString(string indention, StringBuilder sb)
        {
            switch (ValueType)
            {
                case DatabaseValueType.String:
                    sb.Append("\"").Append(GetString()).Append("\""); break;
                case DatabaseValueType.Int:
                    sb.Append(GetInt()); break;
                case DatabaseValueType.UInt:
                    sb.Append(GetUInt()); break;
                case DatabaseValueType.Long:
                    sb.Append(GetLong()); break;
                case DatabaseValueType.Bool:
                    sb.Append(GetBool()); break;
                case DatabaseValueType.Float:
                    sb.Append(GetFloat()); break;
                case DatabaseValueType.Double:
                    sb.Append(GetDouble()); break;
                case DatabaseValueType.ByteArray:
                    sb.Append("(byte array)"); break;
                case DatabaseValueType.DateTime:
                    sb.Append(GetDateTime().ToString()); break;
                case DatabaseValueType.Obj:
                    GetObject().Core.ToString(indention, sb); break;
                case DatabaseValueType.Array:
                    GetArray().Core.ToString(indention, sb); break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Stores a type tag and a raw value; subclasses add the getter that returns the value.
        /// </summary>
        public class SimpleValue<T> : DatabaseValue
        {
            protected T Value;
            protected DatabaseValueType type;
            public SimpleValue(DatabaseValueType type, T value)
            {
                this.type = type;
                Value = value;
            }
            public override DatabaseValueType ValueType
            {
                get { return type; }
            }
        }
        public class StringValue : SimpleValue<string>
        {
            public StringValue(string value)
                : base(DatabaseValueType.String, value)
            {

            }
            public override string GetString()
            {
                return Value;
            }
        }
        public class IntValue : SimpleValue<int>
        {
            public IntValue(int value)
                : base(DatabaseValueType.Int, value)
            {

            }
            public override int GetInt()
            {
                return Value;
            }
        }
        public class DoubleValue : SimpleValue<double>
        {
            public DoubleValue(double value)
                : base(DatabaseValueType.Double, value)
            {

            }
            public override double GetDouble()
            {
                return Value;
            }
        }
        public class DateTimeValue : SimpleValue<DateTime>
        {
            public DateTimeValue(DateTime value)
                : base(DatabaseValueType.DateTime, value)
            {

            }
            public override DateTime GetDateTime()
            {
                return Value;
            }
        }
        /// <summary>
        /// Wraps a DatabaseObject; deepAction uses it to store the objects it creates for missing
        /// path levels.
        /// </summary>
        public class DatabaseObjectValue : SimpleValue<DatabaseObject>
        {
            public DatabaseObjectValue(DatabaseObject value)
                : base(DatabaseValueType.Obj, value)
            {

            }
            public override DatabaseObject GetObject()
            {
                return Value;
            }
        }

    }

    /// <summary>
    /// Object core filled from server properties, keyed by property name.
    /// </summary>
    class DatabaseDictionaryCore : DatabaseCore<string>
    {
        private List<ApiChannel.Dnet_ObjectProperty> properties;
        public DatabaseDictionaryCore(List<ApiChannel.Dnet_ObjectProperty> properties)
        {
            // Cores built from server data start out as already in a graph, so Set will not attach
            // them under another parent.
            InObjectGraph = true;
            this.properties = properties;
        }
        public override void AddInitialValues(IDictionary<string, DatabaseValue> dict)
        {
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    // An entry without a name gets a unique generated key, so it neither collides
                    // with nor replaces another nameless entry. Each value is wrapped in a
                    // PropertyBagVersion that reads the server entry on demand.
                    dict[property.Name == null ? "property_key_not_found_" + Guid.NewGuid() : property.Name] = new PropertyBagVersion(property.Value);
                }
            }
        }

        public override string MakeKey(string value)
        {
            return value;
        }

    }

    /// <summary>
    /// Array core keyed by index. Each entry is placed at its property's own index, so the indices
    /// do not have to be contiguous.
    /// </summary>
    class ArrayCore : DatabaseCore<int>
    {
        private List<ApiChannel.Dnet_ArrayProperty> properties;
        public ArrayCore(List<ApiChannel.Dnet_ArrayProperty> properties)
        {
            // As with object cores, arrays loaded from server data start out marked as in a graph.
            InObjectGraph = true;
            this.properties = properties;
        }
        public override void AddInitialValues(IDictionary<int, DatabaseValue> dict)
        {
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    dict[property.Index] = new PropertyBagVersion(property.Value);
                }
            }
        }

        /// <summary>
        /// Path segments that are not integers map to -1 instead of throwing.
        /// </summary>
        public override int MakeKey(string value)
        {
            int i;
            if (!int.TryParse(value, out i))
                return -1;
            return i;
        }
    }
}
