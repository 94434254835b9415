/*
 * Declares the database client's public side. BigDB leaves loading and saving to a subclass and
 * adds overloads that take no error callback. DatabaseObject and DatabaseArray each wrap a core of
 * keyed values. A DatabaseObject loaded through a BigDB keeps it as owner and saves back through
 * it. One made in code has no owner, and Save throws for it.
 */
using System;
using System.Collections.Generic;
using PlayerIOClient.Internal;

namespace PlayerIOClient
{
    public enum DatabaseValueType { String, Int, UInt, Long, Bool, Float, Double, ByteArray, DateTime, Obj, Array }

    /// <summary>
    /// The game's database: tables of objects by key, and ranges of a table by one of its indexes.
    /// </summary>
    public abstract class BigDB
    {
        /// <summary>
        /// Without an error callback the request goes on with a null one; what a failure then does
        /// rests with the subclass.
        /// </summary>
        public void LoadOrCreate(string table, string key, Callback<DatabaseObject> successCallback)
        {
            LoadOrCreate(table, key, successCallback, null);
        }

        public abstract void LoadOrCreate(string table, string key, Callback<DatabaseObject> successCallback, Callback<PlayerIOError> errorCallback);

        public abstract void LoadKeysOrCreate(string table, string[] keys, Callback<DatabaseObject[]> successCallback, Callback<PlayerIOError> errorCallback);

        /// <summary>
        /// Same forwarding as LoadOrCreate: the overload without an error callback passes null.
        /// </summary>
        public void LoadRange(string table, string index, object[] indexPath, object start, object stop, int limit, Callback<DatabaseObject[]> successCallback)
        {
            LoadRange(table, index, indexPath, start, stop, limit, successCallback, null);
        }

        public abstract void LoadRange(string table, string index, object[] indexPath, object start, object stop, int limit, Callback<DatabaseObject[]> successCallback, Callback<PlayerIOError> errorCallback);

        /// <summary>
        /// Internal, so only code in this assembly, such as DatabaseObject.Save, reaches it. It
        /// forwards its arguments unchanged to the subclass.
        /// </summary>
        internal void SaveChanges(bool useOptimisticLocks, bool fullOverwrite, bool createIfMissing, DatabaseObject[] objects, Callback successCallback, Callback<PlayerIOError> errorCallback)
        {
            DoSaveChanges(useOptimisticLocks, fullOverwrite, createIfMissing, objects, successCallback, errorCallback);
        }

        protected abstract void DoSaveChanges(bool useOptimisticLocks, bool fullOverwrite, bool createIfMissing, DatabaseObject[] objects, Callback successCallback, Callback<PlayerIOError> errorCallback);
    }

    /// <summary>
    /// One database object. Properties are read and written through the core's deep paths
    /// ("a.b.c"); a missing property throws unless a default is given, and a value of another type
    /// throws the core's error.
    /// </summary>
    public class DatabaseObject
    {
        /// <summary>
        /// Null for an object made in code; ExistsInDatabase reports it and Save needs it.
        /// </summary>
        private readonly BigDB owner;
        private readonly bool createIfMissing;
        internal string Version;
        internal DatabaseCore<string> Core;

        /// <summary>
        /// An object made in code has no owner, table, key or version, an empty ObjectCore and no
        /// create-if-missing. So ExistsInDatabase is false and Save throws.
        /// </summary>
        public DatabaseObject()
            : this(null, null, null, null, new ObjectCore(), false)
        {
        }

        internal DatabaseObject(BigDB owner, string table, string key, string version, DatabaseCore<string> core, bool createIfMissing)
        {
            this.owner = owner;
            this.createIfMissing = createIfMissing;
            Table = table;
            Key = key;
            Version = version;
            Core = core;
        }

        public string Table { get; private set; }
        public string Key { get; private set; }
        public bool ExistsInDatabase { get { return owner != null; } }
        /// <summary>
        /// Counts the entries of the core's own dictionary, so a nested object counts as one.
        /// </summary>
        public int Count { get { return Core.Dictionary.Count; } }

        /// <summary>
        /// With throwOnMissing false an absent property comes back null, which the overloads with a
        /// default turn into that default.
        /// </summary>
        private DatabaseValue get(string property, bool throwOnMissing) { return Core.DeepGet(property, throwOnMissing); }

        public string GetString(string property) { return get(property, true).GetString(); }
        public string GetString(string property, string defaultValue) { var v = get(property, false); return v == null ? defaultValue : v.GetString(); }
        public int GetInt(string property) { return get(property, true).GetInt(); }
        public int GetInt(string property, int defaultValue) { var v = get(property, false); return v == null ? defaultValue : v.GetInt(); }
        public double GetDouble(string property) { return get(property, true).GetDouble(); }
        public double GetDouble(string property, double defaultValue) { var v = get(property, false); return v == null ? defaultValue : v.GetDouble(); }
        public DateTime GetDateTime(string property) { return get(property, true).GetDateTime(); }

        /// <summary>
        /// Takes no default: an absent property gives false and a null value, and a present one
        /// comes back through GetAsObject.
        /// </summary>
        public bool TryGetValue(string property, out object value)
        {
            var v = get(property, false);
            value = v == null ? null : v.GetAsObject();
            return v != null;
        }

        /// <summary>
        /// Each Set wraps the value in its DatabaseValue kind and returns this, so calls chain,
        /// e.g. obj.Set("a", 1).Set("b.c", "x").
        /// </summary>
        public DatabaseObject Set(string property, string value) { Core.DeepSet(property, new DatabaseValue.StringValue(value)); return this; }
        public DatabaseObject Set(string property, int value) { Core.DeepSet(property, new DatabaseValue.IntValue(value)); return this; }
        public DatabaseObject Set(string property, double value) { Core.DeepSet(property, new DatabaseValue.DoubleValue(value)); return this; }
        public DatabaseObject Set(string property, DateTime value) { Core.DeepSet(property, new DatabaseValue.DateTimeValue(value)); return this; }
        /// <summary>
        /// Nests the given object under the path; an object made in code, with its empty
        /// ObjectCore, can be built up and then set here.
        /// </summary>
        public DatabaseObject Set(string property, DatabaseObject value) { Core.DeepSet(property, new DatabaseValue.DatabaseObjectValue(value)); return this; }

        public DatabaseObject Remove(string property)
        {
            // Uses the same deep-path action as the getters and setters, with no value.
            Core.PerformDeepAction(property, DeepAction.Remove, null);
            return this;
        }

        /// <summary>
        /// Sends the changes since the last load or save.
        /// </summary>
        public void Save()
        {
            // An object made in code has no owner to save through, so it is refused before any
            // request.
            if (!ExistsInDatabase)
                throw new PlayerIOError(ErrorCode.GeneralError, "You can only save database objects that exists in the database");
            // Saves only this object, without optimistic locks or full overwrite, passes on its
            // own create-if-missing flag, and gives no callbacks.
            owner.SaveChanges(false, false, createIfMissing, new[] { this }, null, null);
        }

        public override string ToString()
        {
            return Core.ToString();
        }
    }

    public class DatabaseArray
    {
        internal DatabaseCore<int> Core;

        internal DatabaseArray(DatabaseCore<int> core)
        {
            Core = core;
        }

        public int Count { get { return Core.Dictionary.Count; } }

        public override string ToString()
        {
            return Core.ToString();
        }
    }
}

namespace PlayerIOClient.Internal
{
    enum DeepAction { Get, Set, Remove }

    /// <summary>
    /// Core of an object made in code: empty, and free to be set inside another object.
    /// </summary>
    class ObjectCore : DatabaseCore<string>
    {
        /// <summary>
        /// An object made in code starts with no values.
        /// </summary>
        public override void AddInitialValues(IDictionary<string, DatabaseValue> dict) { }

        /// <summary>
        /// Property names are used as keys unchanged.
        /// </summary>
        public override string MakeKey(string value) { return value; }
    }
}
