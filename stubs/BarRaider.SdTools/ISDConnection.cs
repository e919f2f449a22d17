/*
 * Stand-in for the StreamDeck-Tools library: the connection to the Stream Deck application, with
 * only the members this project calls.
 */
namespace BarRaider.SdTools
{
    public interface ISDConnection
    {
        string ContextId { get; }
        Task SetFeedbackAsync(Dictionary<string, object> dictKeyValues);
        Task SetFeedbackLayoutAsync(string layout);
        Task SetImageAsync(string base64Image);
        Task SetTitleAsync(string title);
    }
}
