// Stand-in for the scripts' JSON reader (JSONObject): plain, hands on to System.Text.Json; malformed text reads as an empty non-object.
using System.Collections.Generic;
using System.Text.Json;

public class JSONObject
{
    private static readonly JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

    private readonly JsonElement element;

    public JSONObject(string str)
    {
        try
        {
            using (var document = JsonDocument.Parse(str ?? string.Empty, options))
            {
                element = document.RootElement.Clone();
            }
        }
        catch (JsonException)
        {
            element = default;
        }
    }

    private JSONObject(JsonElement element)
    {
        this.element = element;
    }

    public bool IsObject
    {
        get { return element.ValueKind == JsonValueKind.Object; }
    }

    public bool HasField(string name)
    {
        return IsObject && element.TryGetProperty(name, out _);
    }

    public JSONObject GetField(string name)
    {
        return IsObject && element.TryGetProperty(name, out JsonElement field) ? new JSONObject(field) : null;
    }

    // The object's string-valued fields, their text unescaped.
    public Dictionary<string, string> ToDictionary()
    {
        var result = new Dictionary<string, string>();
        if (IsObject)
        {
            foreach (var property in element.EnumerateObject())
            {
                if (property.Value.ValueKind == JsonValueKind.String)
                {
                    result[property.Name] = property.Value.GetString();
                }
            }
        }
        return result;
    }
}
