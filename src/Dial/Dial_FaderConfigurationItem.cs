/*
 * Holds a dial fader's configuration: the state icons, the text colours and the fader's images.
 */
namespace DisplayController.Dial
{
    /// <summary>
    /// The preview also passes this to Dial_VU.ShowForFader, so the fader and its VU view read one
    /// configuration. No property has an initializer, so a missing key leaves it null, false or 0.
    /// </summary>
    public record Dial_FaderConfigurationItem
    {
        public bool LeftIcon_Show { get; set; }
        public string LeftIcon_OnPath { get; set; }
        public string LeftIcon_OffPath { get; set; }

        public bool RightIcon_Show { get; set; }
        public string RightIcon_OnPath { get; set; }
        public string RightIcon_OffPath { get; set; }
        public string ValueColor { get; set; }
        public string TitleColor { get; set; }
        public string TitleBackgroundColor { get; set; }

        public string BackgroundImage { get; set; }
        public string HandleBarImage { get; set; }
        public string HandleImage { get; set; }
        public int HandleImageVisualCenter { get; set; }
    }
}
