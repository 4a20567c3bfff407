// Replacement for the MiniJSON Unity script library (not served by any registry): hands on to Newtonsoft.Json.
using Newtonsoft.Json;

internal static class MiniJSON
{
    public static string Serialize(object obj)
    {
        return JsonConvert.SerializeObject(obj);
    }
}
