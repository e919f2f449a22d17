/*
 * Tests the dial fader's Show against ts_fader.json. The fader image is sent as base64 under
 * l_fader, and the tests decode it to check its size. They also cover sending the layout once,
 * sending only the moved fader, the force flags, variants chosen by the icons shown, blank fader
 * texts and the thumbnail size.
 */
using DisplayController.Dial;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace DisplayController.Tests
{
    public class Dial_FaderTests
    {
        private static readonly string handle = TestData.Png(16, 4, SKColors.White);
        private readonly RecordingConnection connection = new();
        private readonly Dial_Fader fader;

        public Dial_FaderTests() => fader = new Dial_Fader(connection, "0");

        private Dictionary<string, JObject> Show(Dial_FaderConfigurationItem configuration, Dial_FaderStateItem state)
        {
            // Reads the layout afresh on each show.
            fader.Show(configuration, state, false, false, null, TestData.Layout("ts_fader.json"));
            return connection.LastFeedback();
        }

        [Fact]
        public void Show_SendsLayoutOnceThenOnlyTheMovedFader()
        {
            var configuration = new Dial_FaderConfigurationItem { HandleImage = handle, ValueColor = "#FFFFFF" };
            var state = new Dial_FaderStateItem { PositionPercent = 25, ValueText = "-12 dB" };

            var items = Show(configuration, state);
            Assert.EndsWith("ts_fader.json", connection.Of<string>("setFeedbackLayout").Single());
            Assert.Equal("-12 dB", (string)items["l_toptext_full_width"]["value"]);
            // The fader image decodes to 200 px wide.
            Assert.Equal(200, TestData.Decode(items["l_fader"]).Width);

            connection.Clear();
            fader.Show(configuration, state with { }, false, false, null, TestData.Layout("ts_fader.json"));
            // An equal state sends nothing.
            Assert.Empty(connection.Events);

            items = Show(configuration, state with { PositionPercent = 75 });
            // Only the moved fader is resent.
            Assert.Equal(new[] { "l_fader" }, items.Keys);

            // Clears so the force check sees only the next call's feedback.
            connection.Clear();
            fader.Show(configuration, state with { PositionPercent = 75 }, true, false, null, TestData.Layout("ts_fader.json"));
            // The first flag resends the unchanged top text.
            Assert.Contains("l_toptext_full_width", connection.LastFeedback().Keys);
            fader.Show(configuration, state with { PositionPercent = 75 }, false, true, null, TestData.Layout("ts_fader.json"));
            // The second flag sends the layout once more after the clear.
            Assert.Single(connection.Of<string>("setFeedbackLayout"));
        }

        [Theory]
        [InlineData(false, false, "full_width")]
        [InlineData(true, false, "left_icon_present")]
        [InlineData(false, true, "right_icon_present")]
        [InlineData(true, true, "both_icons_present")]
        public void BarsAndTopText_UseTheVariantForTheIconsShown(bool left, bool right, string variant)
        {
            var items = Show(new Dial_FaderConfigurationItem { LeftIcon_Show = left, RightIcon_Show = right },
                new Dial_FaderStateItem { ValueText = "0 dB", PanBar_Show = true, VolBar_Show = true, BarPercent = 30 });

            // Collects the enabled bar and top-text keys.
            var enabled = items.Where(item => (bool)item.Value["enabled"] && (item.Key.StartsWith("l_bar_") || item.Key.StartsWith("l_toptext_"))).Select(item => item.Key);
            // Both bars and the top text must use the variant matching the icons. Order makes the
            // comparison ignore key order.
            Assert.Equal(new[] { "l_toptext_" + variant, "l_bar_pan_" + variant, "l_bar_vol_" + variant }.Order(), enabled.Order());
        }

        [Fact]
        public void BlankFaderText_LeavesTextAndBackgroundDisabled()
        {
            var items = Show(new Dial_FaderConfigurationItem { TitleColor = "#FFFFFF", TitleBackgroundColor = "#000000" },
                new Dial_FaderStateItem { fadertext_left_upper = "Bass", fadertext_left_lower = " " });

            // The filled-in upper text is shown with its background colour.
            Assert.Equal("Bass", (string)items["l_fadertext_left_side_upper_row"]["value"]);
            Assert.Equal("#000000", (string)items["l_fadertext_left_side_upper_row_background"]["background"]);
            // The blank lower text disables both the text and its background.
            Assert.False((bool)items["l_fadertext_left_side_lower_row"]["enabled"]);
            Assert.False((bool)items["l_fadertext_left_side_lower_row_background"]["enabled"]);
        }

        [Fact]
        public void Thumbnail_Is32By16()
        {
            // Decodes the base64 thumbnail to check its size.
            var thumbnail = TestData.Decode(Dial_Fader.GetThumbnail("ctx", "0", new Dial_FaderConfigurationItem { HandleImage = handle }, new Dial_FaderStateItem()));

            Assert.Equal((32, 16), (thumbnail.Width, thumbnail.Height));
        }
    }
}
