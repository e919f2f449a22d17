/*
 * Reads the items of a touch-strip layout file and applies custom variables to the feedback items.
 */
using DisplayController.Dial.LayoutItems.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DisplayController.Dial.LayoutItems
{
    public static class LayoutTools
    {
        /// <summary>
        /// Each item of the file's "items" array, its properties besides key as text.
        /// </summary>
        public static List<LayoutObject> ReadLayout(string path)
        {
            var items = (JArray)JObject.Parse(File.ReadAllText(path))["items"];
            return items.Select(item => new LayoutObject
            {
                Key = (string)item["key"],
                LayoutProperties = ((JObject)item).Properties().Where(p => p.Name != "key")
                    .Select(p => new layoutProperty { Key = p.Name, Value = p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None) }).ToList()
            }).ToList();
        }

        /// <summary>
        /// Sets each custom variable's values on its item in result; the items in toReset first
        /// get the layout's own values back.
        /// </summary>
        public static void AddCustomObjects(string contextId, Dictionary<string, object> result, List<LayoutObject> layout, List<LayoutObject> customVariables, List<string> toReset)
        {
            foreach (var key in toReset ?? new List<string>())
            {
                var layoutItem = layout?.FirstOrDefault(item => item.Key == key);
                if (layoutItem != null) result[key] = GetLayoutValues(layoutItem);
            }
            foreach (var variable in customVariables ?? new List<LayoutObject>())
            {
                var item = result.TryGetValue(variable.Key, out var current) && current is JObject currentJson ? (JObject)currentJson.DeepClone() : new JObject();
                foreach (var property in variable.LayoutProperties ?? new List<layoutProperty>())
                {
                    item[property.Key] = ParseValue(property.Value);
                }
                result[variable.Key] = item;
            }
        }

        /// <summary>
        /// The values a layout item shows by itself: its properties besides type and rect.
        /// </summary>
        internal static JObject GetLayoutValues(LayoutObject layoutItem)
        {
            var values = new JObject();
            foreach (var property in layoutItem.LayoutProperties ?? new List<layoutProperty>())
            {
                if (property.Key != "type" && property.Key != "rect") values[property.Key] = ParseValue(property.Value);
            }
            return values;
        }

        private static JToken ParseValue(string value)
        {
            try
            {
                return JToken.Parse(value);
            }
            catch (JsonReaderException)
            {
                return new JValue(value);
            }
        }
    }
}
