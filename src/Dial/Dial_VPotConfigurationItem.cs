/*
 * Holds a dial VPot's configuration: the state icons, full or half knob, text colours and the
 * pot's design.
 */
using DisplayController.Button;

namespace DisplayController.Dial
{
    public record Dial_VPotConfigurationItem
    {
        public bool LeftIcon_Show { get; set; }
        public string LeftIcon_OnPath { get; set; }
        public string LeftIcon_OffPath { get; set; }

        public bool RightIcon_Show { get; set; }
        public string RightIcon_OnPath { get; set; }
        public string RightIcon_OffPath { get; set; }
        public bool IsFullVPot { get; set; }
        public string ValueColor { get; set; }
        public string TitleColor { get; set; }
        public Button_VPot_ConfigurationItem VPotDesign { get; set; } = new Button_VPot_ConfigurationItem();
    }
}
