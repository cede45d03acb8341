// Stand-in for the SimpleJSON package (JSON.Parse, JSONNode[key], AsFloat, AsInt): a thin layer over System.Text.Json
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                return new JSONNode(doc.RootElement.Clone());
            }
        }
    }

    // A missing key gives an empty node whose numbers read as 0, as SimpleJSON's do.
    public class JSONNode
    {
        private readonly JsonElement element;

        internal JSONNode(JsonElement element)
        {
            this.element = element;
        }

        public JSONNode this[string key]
        {
            get
            {
                if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out JsonElement child))
                {
                    return new JSONNode(child);
                }
                return new JSONNode(default);
            }
        }

        private double AsDouble
        {
            get
            {
                switch (element.ValueKind)
                {
                    case JsonValueKind.Number:
                        return element.GetDouble();
                    case JsonValueKind.String:
                        return double.TryParse(element.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
                    case JsonValueKind.True:
                        return 1;
                    default:
                        return 0;
                }
            }
        }

        public float AsFloat => (float)AsDouble;
        public int AsInt => (int)AsDouble;
    }
}
