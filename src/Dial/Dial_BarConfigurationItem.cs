/*
 * Holds a dial bar's display configuration: which state icons show, their on and off image paths,
 * and the title and value text colors.
 */
using DisplayController.Dial.LayoutItems;

namespace DisplayController.Dial
{
    public record Dial_BarConfigurationItem
    {
        public bool LeftIcon_Show { get; set; }
        public string LeftIcon_OnPath { get; set; }
        public string LeftIcon_OffPath { get; set; }

        public bool RightIcon_Show { get; set; }
        public string RightIcon_OnPath { get; set; }
        public string RightIcon_OffPath { get; set; }
        public string ValueColor { get; set; }
        public string TitleColor { get; set; }
    }
}
