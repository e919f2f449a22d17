/*
 * Stand-in for the Stream Deck application: every call on the connection is written as one JSON
 * line {"event", "context", "payload"} to a TextWriter, standard output by default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BarRaider.SdTools
{
    public class ConsoleConnection : ISDConnection
    {
        private readonly TextWriter writer;

        public string ContextId { get; }

        public ConsoleConnection(string contextId, TextWriter writer = null)
        {
            ContextId = contextId;
            this.writer = writer ?? Console.Out;
        }

        public Task SetFeedbackAsync(Dictionary<string, object> dictKeyValues) => Write("setFeedback", JObject.FromObject(dictKeyValues));

        public Task SetFeedbackLayoutAsync(string layout) => Write("setFeedbackLayout", layout);

        public Task SetImageAsync(string base64Image) => Write("setImage", base64Image);

        public Task SetTitleAsync(string title) => Write("setTitle", title);

        private Task Write(string eventName, object payload)
        {
            var line = new JObject { ["event"] = eventName, ["context"] = ContextId, ["payload"] = payload == null ? JValue.CreateNull() : JToken.FromObject(payload) };
            lock (writer)
            {
                writer.WriteLine(line.ToString(Formatting.None));
                writer.Flush();
            }
            return Task.CompletedTask;
        }
    }
}
