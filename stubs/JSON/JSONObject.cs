// Replacement for the JSONObject Unity script library (not served by any registry): hands on to Newtonsoft.Json.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal class JSONObject
{
    private readonly JToken token;

    public JSONObject(string text)
    {
        using (JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            token = JToken.ReadFrom(reader);
    }

    private JSONObject(JToken token)
    {
        this.token = token;
    }

    // The child of that name, or null when absent.
    public JSONObject this[string key]
    {
        get
        {
            JObject jObject = token as JObject;
            JToken child = jObject != null ? jObject[key] : null;
            return child != null ? new JSONObject(child) : null;
        }
    }

    // The value's JSON text: a string keeps its quotes.
    public override string ToString()
    {
        return token.ToString(Formatting.None);
    }
}
