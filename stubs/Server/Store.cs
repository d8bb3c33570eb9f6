// Stand-in for the game's servers: the data set, read from the JSON files of a data folder and kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer
{
    /// <summary>
    /// Each data file holds a JSON array (settings.json an object). A string "@now", "@now-3d",
    /// "@now+1d2h", "@now-90m" is a time relative to the start of the server and becomes an ISO
    /// UTC time when loaded, so live and upcoming matches stay live and upcoming.
    /// </summary>
    public class Store
    {
        public readonly string Dir;
        public readonly DateTime Started = DateTime.UtcNow;
        readonly Dictionary<string, JsonArray> tables = new Dictionary<string, JsonArray>();
        int nextId = 1;

        public Store(string dir)
        {
            Dir = dir;
            foreach (string file in Directory.GetFiles(dir, "*.json"))
            {
                JsonArray array = Load(file) as JsonArray;
                if (array != null)
                    tables[Path.GetFileNameWithoutExtension(file)] = array;
            }
        }

        /// <summary>Reads a data file with its relative times resolved.</summary>
        public JsonNode Load(string file)
        {
            JsonNode node = JsonNode.Parse(File.ReadAllText(file));
            return Resolve(node);
        }

        static readonly Regex Relative = new Regex(@"^@now((?:[+-]\d+[dhm])*)$");
        static readonly Regex Step = new Regex(@"([+-])(\d+)([dhm])");

        JsonNode Resolve(JsonNode node)
        {
            if (node is JsonObject o)
            {
                foreach (string key in o.Select(p => p.Key).ToList())
                {
                    JsonNode r = Resolve(o[key]);
                    if (r != o[key])
                        o[key] = r;
                }
                return o;
            }
            if (node is JsonArray a)
            {
                for (int i = 0; i < a.Count; i++)
                {
                    JsonNode r = Resolve(a[i]);
                    if (r != a[i])
                        a[i] = r;
                }
                return a;
            }
            if (node is JsonValue v && v.TryGetValue(out string s))
            {
                Match m = Relative.Match(s);
                if (!m.Success)
                    return node;
                DateTime t = Started;
                int sign = 1;
                foreach (Match sm in Step.Matches(m.Groups[1].Value))
                {
                    sign = sm.Groups[1].Value == "-" ? -1 : 1;
                    double n = sign * double.Parse(sm.Groups[2].Value, CultureInfo.InvariantCulture);
                    t = sm.Groups[3].Value == "d" ? t.AddDays(n) : sm.Groups[3].Value == "h" ? t.AddHours(n) : t.AddMinutes(n);
                }
                return JsonValue.Create(Iso(t));
            }
            return node;
        }

        public static string Iso(DateTime t)
        {
            return t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        /// <summary>Reads a time as a client or the data may write it (ISO, or LitJson's invariant "MM/dd/yyyy HH:mm:ss").</summary>
        public static DateTime Time(JsonNode node)
        {
            if (node == null)
                return DateTime.MinValue;
            DateTime t;
            if (DateTime.TryParse(node.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out t))
                return t;
            return DateTime.MinValue;
        }

        public JsonArray Table(string name)
        {
            JsonArray a;
            if (!tables.TryGetValue(name, out a))
                tables[name] = a = new JsonArray();
            return a;
        }

        public IEnumerable<JsonObject> Rows(string name)
        {
            return Table(name).OfType<JsonObject>();
        }

        public JsonObject Find(string table, string id, string key = "_id")
        {
            return id == null ? null : Rows(table).FirstOrDefault(r => Str(r, key) == id);
        }

        public string NewId(string prefix)
        {
            return prefix + "-" + (nextId++).ToString("D4");
        }

        // ---- JSON helpers ----

        public static string Str(JsonNode o, string key)
        {
            JsonNode v = o == null ? null : o[key];
            return v == null ? null : v.ToString();
        }

        public static int Int(JsonNode o, string key, int otherwise = 0)
        {
            JsonNode v = o == null ? null : o[key];
            if (v == null)
                return otherwise;
            int i;
            return int.TryParse(v.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out i) ? i : (int)Math.Round(double.Parse(v.ToString(), CultureInfo.InvariantCulture));
        }

        public static bool Bool(JsonNode o, string key)
        {
            JsonNode v = o == null ? null : o[key];
            return v != null && (v.ToString() == "true" || v.ToString() == "True");
        }

        public static JsonNode Copy(JsonNode n)
        {
            return n == null ? null : n.DeepClone();
        }

        public static List<string> Strings(JsonNode array)
        {
            return array is JsonArray a ? a.Where(x => x != null).Select(x => x.ToString()).ToList() : new List<string>();
        }
    }
}
