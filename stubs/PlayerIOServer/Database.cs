// Stand-in for the game's server: BigDB tables held in memory for the run, filled from an optional
// JSON seed, with the range indexes that indexes.txt defines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using PlayerIOClient;
using PlayerIOClient.Internal;
using Entry = PlayerIOClient.Internal.ApiChannel.Dnet_GenericBigDBEntry;
using Property = PlayerIOClient.Internal.ApiChannel.Dnet_ObjectProperty;
using ArrayItem = PlayerIOClient.Internal.ApiChannel.Dnet_ArrayProperty;
using PropertyType = PlayerIOClient.Internal.ApiChannel.PropertyType;

namespace PlayerIOServer
{
    class Database
    {
        class Stored
        {
            public int Version = 1;
            public List<Property> Properties = new List<Property>();
        }

        class Index
        {
            public string Table, Name, Property;
            public bool Descending;
        }

        readonly Dictionary<string, Dictionary<string, Stored>> tables = new Dictionary<string, Dictionary<string, Stored>>();
        readonly List<Index> indexes = new List<Index>();

        public Database(IEnumerable<string> indexLines, string seedJson)
        {
            foreach (string line in indexLines.Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
            {
                string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                indexes.Add(new Index { Table = w[0], Name = w[1], Property = w[2], Descending = w[3] == "descending" });
            }
            if (seedJson == null) return;
            foreach (JsonProperty table in JsonDocument.Parse(seedJson).RootElement.EnumerateObject())
                foreach (JsonProperty obj in table.Value.EnumerateObject())
                    table_(table.Name)[obj.Name] = new Stored { Properties = obj.Value.EnumerateObject().Select(p => new Property { Name = p.Name, Value = fromJson(p.Value) }).ToList() };
        }

        /// <summary>Numbers with a point or exponent are doubles, others ints (longs when large).</summary>
        static Entry fromJson(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.String: return new Entry { ValueType = PropertyType.String, String = e.GetString() };
                case JsonValueKind.True:
                case JsonValueKind.False: return new Entry { ValueType = PropertyType.Bool, Bool = e.GetBoolean() };
                case JsonValueKind.Number:
                    if (e.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) >= 0) return new Entry { ValueType = PropertyType.Double, Double = e.GetDouble() };
                    int i;
                    return e.TryGetInt32(out i) ? new Entry { ValueType = PropertyType.Int, Int = i } : new Entry { ValueType = PropertyType.Long, Long = e.GetInt64() };
                case JsonValueKind.Object: return new Entry { ValueType = PropertyType.Obj, ObjectProperties = e.EnumerateObject().Select(p => new Property { Name = p.Name, Value = fromJson(p.Value) }).ToList() };
                case JsonValueKind.Array: return new Entry { ValueType = PropertyType.Array, ArrayProperties = e.EnumerateArray().Select((v, n) => new ArrayItem { Index = n, Value = fromJson(v) }).ToList() };
                default: throw new FormatException("A seed value cannot be " + e.ValueKind);
            }
        }

        Dictionary<string, Stored> table_(string name)
        {
            Dictionary<string, Stored> t;
            if (!tables.TryGetValue(name, out t)) tables[name] = t = new Dictionary<string, Stored>();
            return t;
        }

        static ApiChannel.Dnet_ObjectMessage message(string key, Stored s)
        {
            return new ApiChannel.Dnet_ObjectMessage { Key = key, Version = s.Version.ToString(), Properties = s.Properties.ToList() };
        }

        /// <summary>The objects asked for; missing ones are created (empty) when create is set.</summary>
        public List<ApiChannel.Dnet_ObjectMessage> LoadMulti(List<ApiChannel.Dnet_ObjectProperties> keys, bool create)
        {
            var result = new List<ApiChannel.Dnet_ObjectMessage>();
            lock (tables)
                foreach (var k in keys ?? new List<ApiChannel.Dnet_ObjectProperties>())
                {
                    Stored s;
                    Dictionary<string, Stored> t = table_(k.Table);
                    if (!t.TryGetValue(k.Key, out s) && create) t[k.Key] = s = new Stored();
                    if (s != null) result.Add(message(k.Key, s));
                }
            return result;
        }

        /// <summary>A table's objects that hold the index's property, in index order, from start to
        /// stop (both included, either may be left out), at most limit of them.</summary>
        public List<ApiChannel.Dnet_ObjectMessage> LoadRange(string table, string indexName, List<Entry> start, List<Entry> stop, int limit)
        {
            Index index = indexes.FirstOrDefault(i => i.Table == table && i.Name == indexName);
            if (index == null) throw new PlayerIOError(ErrorCode.GeneralError, "Unknown index " + indexName + " on table " + table);
            lock (tables)
            {
                var rows = table_(table).Select(p => new { p.Key, p.Value, Value2 = p.Value.Properties.FirstOrDefault(x => x.Name == index.Property) })
                    .Where(r => r.Value2 != null && r.Value2.Value != null).ToList();
                Func<Entry, Entry, int> order = (a, b) => index.Descending ? compare(b, a) : compare(a, b);
                if (start != null && start.Count > 0) rows = rows.Where(r => order(r.Value2.Value, start[0]) >= 0).ToList();
                if (stop != null && stop.Count > 0) rows = rows.Where(r => order(r.Value2.Value, stop[0]) <= 0).ToList();
                rows.Sort((a, b) => order(a.Value2.Value, b.Value2.Value));
                return rows.Take(limit > 0 ? limit : int.MaxValue).Select(r => message(r.Key, r.Value)).ToList();
            }
        }

        static int compare(Entry a, Entry b)
        {
            if (a.ValueType == PropertyType.String && b.ValueType == PropertyType.String) return string.CompareOrdinal(a.String, b.String);
            return number(a).CompareTo(number(b));
        }

        static double number(Entry e)
        {
            switch (e.ValueType)
            {
                case PropertyType.Int: return e.Int;
                case PropertyType.UInt: return e.UInt;
                case PropertyType.Long: return e.Long;
                case PropertyType.Bool: return e.Bool ? 1 : 0;
                case PropertyType.Float: return e.Float;
                case PropertyType.Double: return e.Double;
                case PropertyType.DateTime: return e.DateTime;
                default: return double.NaN;
            }
        }

        /// <summary>Applies each changeset: a property sent without a value is removed, nested objects
        /// and arrays take their own changes. OnlyIfVersion must match the stored version.</summary>
        public List<string> Save(List<ApiChannel.Dnet_PropertySetMessage> changesets, bool createIfMissing)
        {
            var versions = new List<string>();
            lock (tables)
            {
                foreach (var c in changesets ?? new List<ApiChannel.Dnet_PropertySetMessage>())
                {
                    Stored s;
                    if (!table_(c.Table).TryGetValue(c.Key, out s))
                    {
                        if (!createIfMissing) throw new PlayerIOError(ErrorCode.GeneralError, "No object " + c.Key + " in " + c.Table);
                        table_(c.Table)[c.Key] = s = new Stored();
                    }
                    if (c.OnlyIfVersion != null && c.OnlyIfVersion != s.Version.ToString())
                        throw new PlayerIOError(ErrorCode.StaleVersion, "Object " + c.Key + " has changed since version " + c.OnlyIfVersion);
                    if (c.FullOverwrite) s.Properties.Clear();
                    apply(s.Properties, c.Changes, p => p.Name, p => p.Value, (p, v) => p.Value = v);
                    s.Version++;
                    versions.Add(s.Version.ToString());
                }
            }
            return versions;
        }

        static void apply<T>(List<T> current, List<T> changes, Func<T, object> key, Func<T, Entry> value, Action<T, Entry> setValue)
        {
            foreach (T change in changes ?? new List<T>())
            {
                int at = current.FindIndex(p => key(p).Equals(key(change)));
                Entry old = at < 0 ? null : value(current[at]);
                Entry now = value(change);
                if (now == null) { if (at >= 0) current.RemoveAt(at); }
                else if (old != null && old.ValueType == PropertyType.Obj && now.ValueType == PropertyType.Obj)
                    apply(old.ObjectProperties ?? (old.ObjectProperties = new List<Property>()), now.ObjectProperties, p => p.Name, p => p.Value, (p, v) => p.Value = v);
                else if (old != null && old.ValueType == PropertyType.Array && now.ValueType == PropertyType.Array)
                    apply(old.ArrayProperties ?? (old.ArrayProperties = new List<ArrayItem>()), now.ArrayProperties, p => (object)p.Index, p => p.Value, (p, v) => p.Value = v);
                else if (at >= 0) setValue(current[at], now);
                else current.Add(change);
            }
        }
    }
}
