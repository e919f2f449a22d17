/*
 * Holds a dial fader's values: icon states, texts, bars, custom variables and the fader position.
 */
using DisplayController.Dial.LayoutItems;

namespace DisplayController.Dial
{
    /// <summary>
    /// The preview deserializes this from a step's "state" for Show, ShowForFader and GetThumbnail
    /// alike.
    /// </summary>
    public record Dial_FaderStateItem
    {
        public bool LeftIcon_StateIsOn { get; set; }
        public bool RightIcon_StateIsOn { get; set; }
        public string ValueText { get; set; }
        public string fadertext_left_upper { get; set; }
        public string fadertext_left_lower { get; set; }
        public string fadertext_right_upper { get; set; }
        public string fadertext_right_lower { get; set; }
        public bool PanBar_Show { get; set; }
        public bool VolBar_Show { get; set; }
        public float BarPercent { get; set; }
        /// <summary>
        /// This starts as an empty list, so a state without the key still has one.
        /// LayoutTools.AddCustomObjects reads this form: Key names an item, and each property sets
        /// one of that item's values.
        /// </summary>
        public List<LayoutObject> CustomVariables { get; set; } = new List<LayoutObject>();
        public float PositionPercent { get; set; }
    }
}
