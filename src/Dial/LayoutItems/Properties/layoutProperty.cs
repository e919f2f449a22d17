/*
 * One property of a touch-strip layout item, its value kept as text (JSON text for non-strings).
 */
namespace DisplayController.Dial.LayoutItems.Properties
{
    public class layoutProperty
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
