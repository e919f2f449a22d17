/*
 * Holds a dial bar's values: which bars show, their percentages, the icon states, the texts and the
 * custom variables.
 */
using DisplayController.Dial.LayoutItems;

namespace DisplayController.Dial
{
    public record Dial_BarStateItem
    {
        public bool MainBar_Show { get; set; }
        public bool MainPanBar_Show { get; set; }
        public bool PanBar_Show { get; set; }
        public bool VolBar_Show { get; set; }
        public float MainBarPercent { get; set; }
        public float SubBarPercent { get; set; }
        public bool LeftIcon_StateIsOn { get; set; }
        public bool RightIcon_StateIsOn { get; set; }
        public string ValueText { get; set; }
        public string title { get; set; }
        public List<LayoutObject> CustomVariables { get; set; } = new List<LayoutObject>();
    }
}
