/*
 * Holds a dial VPot's values: icon states, texts, bars, custom variables and the knob's position
 * and turning direction.
 */
using DisplayController.Dial.LayoutItems;

namespace DisplayController.Dial
{
    public record Dial_VPotStateItem
    {
        public bool LeftIcon_StateIsOn { get; set; }
        public bool RightIcon_StateIsOn { get; set; }
        public string ValueText { get; set; }
        public string title_upper { get; set; }
        public string title_middle { get; set; }
        public string title_lower { get; set; }
        public bool PanBar_Show { get; set; }
        public bool VolBar_Show { get; set; }
        public float BarPercent { get; set; }
        public List<LayoutObject> CustomVariables { get; set; } = new List<LayoutObject>();
        public float PositionPercent { get; set; }
        public bool isCW { get; set; }
    }
}
