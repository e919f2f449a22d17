using BarRaider.SdTools;
using DisplayController.Dial.LayoutItems;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace DisplayController.Tests
{
    /// <summary>
    /// Records every call the displays make on the Stream Deck connection.
    /// </summary>
    public class RecordingConnection : ISDConnection
    {
        public List<(string Event, object Payload)> Events { get; } = new();
        public string ContextId => "ctx";

        // Sleeping tests hold pool threads; the throttlers' delayed sends need free ones.
        static RecordingConnection() => ThreadPool.SetMinThreads(16, 16);

        private Task Add(string name, object payload)
        {
            lock (Events) Events.Add((name, payload));
            return Task.CompletedTask;
        }

        public Task SetFeedbackAsync(Dictionary<string, object> items) => Add("setFeedback", new Dictionary<string, object>(items));
        public Task SetFeedbackLayoutAsync(string layout) => Add("setFeedbackLayout", layout);
        public Task SetImageAsync(string image) => Add("setImage", image);
        public Task SetTitleAsync(string title) => Add("setTitle", title);

        /// <summary>
        /// The payloads of one kind of event, after throttled key images and titles have arrived.
        /// </summary>
        public List<T> Of<T>(string name)
        {
            if (name is "setImage" or "setTitle") Thread.Sleep(300);
            lock (Events) return Events.Where(e => e.Event == name).Select(e => (T)e.Payload).ToList();
        }

        public Dictionary<string, JObject> LastFeedback() => Of<Dictionary<string, object>>("setFeedback").Last().ToDictionary(e => e.Key, e => (JObject)e.Value);

        public void Clear()
        {
            if (Events.Any(e => e.Event is "setImage" or "setTitle")) Thread.Sleep(300);
            lock (Events) Events.Clear();
        }
    }

    public static class TestData
    {
        public static List<LayoutObject> Layout(string file) => LayoutTools.ReadLayout(Path.Combine(Tools.PluginPath, "Layouts", file));

        /// <summary>
        /// Writes a PNG of that size filled with the colour, then drawn on, and returns its path.
        /// </summary>
        public static string Png(int width, int height, SKColor color, Action<SKCanvas> draw = null)
        {
            using var bitmap = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(color);
                draw?.Invoke(canvas);
            }
            var path = Path.Combine(Path.GetTempPath(), $"dc-test-{Guid.NewGuid()}.png");
            File.WriteAllBytes(path, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            return path;
        }

        public static void Line(SKCanvas canvas, float x0, float y0, float x1, float y1, SKColor color)
        {
            using var paint = new SKPaint { Color = color, StrokeWidth = 6 };
            canvas.DrawLine(x0, y0, x1, y1, paint);
        }

        public static string Base64(string path) => Tools.ImageToBase64(SKBitmap.Decode(path), true);

        public static SKBitmap Decode(string base64) => SKBitmap.Decode(Convert.FromBase64String(base64.Substring(base64.IndexOf(',') + 1)));

        public static SKBitmap Decode(JObject item) => Decode((string)item["value"]);
    }
}
