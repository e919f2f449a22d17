/*
 * One item of a touch-strip layout, or a custom variable that sets values on that item.
 */
using DisplayController.Dial.LayoutItems.Properties;

namespace DisplayController.Dial.LayoutItems
{
    public class LayoutObject
    {
        public string Key { get; set; }
        public List<layoutProperty> LayoutProperties { get; set; } = new();
    }
}
