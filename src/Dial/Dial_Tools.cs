/*
 * Builds the JSON of touch-strip items and compares built items with the ones last sent.
 */
using DisplayController.Dial.LayoutItems;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace DisplayController.Dial
{
    public static class Dial_Tools
    {
        /// <summary>
        /// A new object each time, so callers can change theirs.
        /// </summary>
        public static JObject DisabledJson => new JObject { ["enabled"] = false };

        public static JObject GetBarJson(string value) => new JObject { ["enabled"] = true, ["value"] = int.Parse(value) };

        /// <summary>
        /// A null image gives an item with no image.
        /// </summary>
        public static JObject GetImageJson(string base64) => new JObject { ["enabled"] = true, ["value"] = base64 ?? string.Empty };

        public static JObject GetTextJson(string text, string color, double? luminance, int fontSize)
        {
            var json = new JObject { ["enabled"] = true, ["value"] = text ?? string.Empty, ["font"] = new JObject { ["size"] = fontSize } };
            if (luminance != null) json["color"] = color;
            return json;
        }

        public static JObject GetTextBackgroundJson(string color) => new JObject { ["enabled"] = true, ["background"] = color };

        /// <summary>
        /// Relative luminance (0 to 1) of a #RRGGBB colour, null when there is none.
        /// </summary>
        public static double? GetLuminance(string color)
        {
            if (string.IsNullOrWhiteSpace(color) || !SKColor.TryParse(color, out var parsed)) return null;
            static double Linear(byte channel)
            {
                var c = channel / 255.0;
                return c <= 0.03928 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
            }
            return 0.2126 * Linear(parsed.Red) + 0.7152 * Linear(parsed.Green) + 0.0722 * Linear(parsed.Blue);
        }

        /// <summary>
        /// The rect of that layout item capped by maxwidth and maxheight; width and height when the
        /// layout has no rect for it.
        /// </summary>
        public static SKRect GetTextRect(string key, List<LayoutObject> layout, int width = 200, int height = 100, int maxwidth = 200, int maxheight = 100)
        {
            var rectValue = layout?.FirstOrDefault(item => item.Key == key)?.LayoutProperties?.FirstOrDefault(property => property.Key == "rect")?.Value;
            float x = 0, y = 0, w = width, h = height;
            if (rectValue != null)
            {
                var rect = JArray.Parse(rectValue).Select(value => (float)value).ToArray();
                (x, y, w, h) = (rect[0], rect[1], rect[2], rect[3]);
            }
            return SKRect.Create(x, y, Math.Min(w, maxwidth), Math.Min(h, maxheight));
        }

        /// <summary>
        /// The entries of result that are new or whose JSON differs from lastResult; true when
        /// there is at least one.
        /// </summary>
        public static bool GetChangedJsonItems(string contextId, Dictionary<string, object> result, Dictionary<string, object> lastResult, out Dictionary<string, object> changed)
        {
            changed = result.Where(entry => !lastResult.TryGetValue(entry.Key, out var last) || JsonConvert.SerializeObject(last) != JsonConvert.SerializeObject(entry.Value))
                .ToDictionary(entry => entry.Key, entry => entry.Value);
            return changed.Count > 0;
        }

        /// <summary>
        /// Drops the entries the layout has no item for; a null layout is unknown and drops none.
        /// </summary>
        public static void RemoveItemsNotInLayout(Dictionary<string, object> result, List<LayoutObject> layout)
        {
            if (layout == null) return;
            foreach (var key in result.Keys.Where(key => !layout.Any(item => item.Key == key)).ToList())
            {
                result.Remove(key);
            }
        }

        /// <summary>
        /// After a layout is sent the device shows its items' own values; a null layout leaves
        /// LastResult empty.
        /// </summary>
        public static void PopulateLastResultFromLayout(Dictionary<string, object> lastResult, List<LayoutObject> layout)
        {
            lastResult.Clear();
            foreach (var item in layout ?? new List<LayoutObject>())
            {
                lastResult[item.Key] = LayoutTools.GetLayoutValues(item);
            }
        }
    }
}
