/*
 * The selector items of the touch-strip layouts, which no display item uses.
 */
namespace DisplayController.Dial
{
    public static class Dial_Selector
    {
        public static Dictionary<string, object> GetDisabledSelector()
        {
            return new Dictionary<string, object>
            {
                { "l_selector_top", Dial_Tools.DisabledJson },
                { "l_selector_bottom", Dial_Tools.DisabledJson }
            };
        }
    }
}
