/*
 * Stand-in for the StreamDeck-Tools library: the log levels.
 */
namespace BarRaider.SdTools
{
    public enum TracingLevel
    {
        DEBUG,
        INFO,
        WARN,
        ERROR,
        FATAL
    }
}
