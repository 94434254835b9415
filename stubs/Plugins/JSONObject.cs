// Stand-in for the JSON plug-in (JSONObject): the members the game calls, handing on to the
// framework's JSON reader and writer.
using System.Text.Json;
using System.Text.Json.Nodes;

public class JSONObject
{
    readonly JsonNode node;

    public JSONObject()
    {
        node = new JsonObject();
    }

    public JSONObject(string json, bool strict = false)
    {
        node = JsonNode.Parse(json);
    }

    JSONObject(JsonNode node)
    {
        this.node = node;
    }

    public string str
    {
        get { string s; return node is JsonValue v && v.TryGetValue(out s) ? s : null; }
    }

    public void AddField(string name, string value)
    {
        node.AsObject()[name] = value;
    }

    public bool HasField(string name)
    {
        // If the parsed JSON is not an object, AsObject throws here, whereas the plug-in's
        // HasField returns false.
        return node.AsObject().ContainsKey(name);
    }

    public JSONObject GetField(string name)
    {
        JsonNode field = node.AsObject()[name];
        return field == null ? null : new JSONObject(field);
    }

    public string print(bool pretty = false)
    {
        return node.ToJsonString(new JsonSerializerOptions { WriteIndented = pretty });
    }
}
