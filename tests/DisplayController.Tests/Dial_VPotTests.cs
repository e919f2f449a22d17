/*
 * Tests the Dial_VPot display through a RecordingConnection that keeps every call the display
 * makes. Each test builds a configuration around a 144 by 144 rotary image, calls Show with the
 * ts_vpot.json layout, and reads the last setFeedback payload by layout item name. The tests check
 * that the layout and items go out once and afterwards only what changed. They also check that
 * full and half knobs fill their own items and disable the others, that titles share one font
 * size, and that the thumbnail is 16 by 16.
 */
using DisplayController.Button;
using DisplayController.Dial;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace DisplayController.Tests
{
    public class Dial_VPotTests
    {
        /// <summary>
        /// The rotary image is a white line running from the centre (72,72) straight up to the top
        /// edge.
        /// </summary>
        private static readonly string rotary = TestData.Png(144, 144, SKColors.Transparent, canvas => TestData.Line(canvas, 72, 72, 72, 0, SKColors.White));
        private readonly RecordingConnection connection = new();
        private readonly Dial_VPot vpot;

        public Dial_VPotTests() => vpot = new Dial_VPot(connection, "0");

        /// <summary>
        /// Only IsFullVPot varies between the configurations the tests use; the design, angle and
        /// image stay the same.
        /// </summary>
        private static Dial_VPotConfigurationItem Configuration(bool full) => new() { IsFullVPot = full, VPotDesign = new Button_VPot_ConfigurationItem { MaxAngle = 135, RotaryImage = rotary } };

        /// <summary>
        /// Passes false for both flags, so the display decides for itself what to resend. If no
        /// setFeedback was recorded, Last throws.
        /// </summary>
        private Dictionary<string, JObject> Show(Dial_VPotConfigurationItem configuration, Dial_VPotStateItem state)
        {
            vpot.Show(configuration, state, false, false, null, TestData.Layout("ts_vpot.json"));
            return connection.LastFeedback();
        }

        [Fact]
        public void Show_SendsLayoutOnceThenOnlyTheTurnedKnob()
        {
            var state = new Dial_VPotStateItem { PositionPercent = 50, ValueText = "C" };

            var items = Show(Configuration(false), state);
            Assert.EndsWith("ts_vpot.json", connection.Of<string>("setFeedbackLayout").Single());
            Assert.Equal("C", (string)items["l_toptext_full_width"]["value"]);

            connection.Clear();
            // The state is an equal copy rather than the same instance, so an empty event list
            // shows that an unchanged state sends nothing.
            vpot.Show(Configuration(false), state with { }, false, false, null, TestData.Layout("ts_vpot.json"));
            Assert.Empty(connection.Events);

            // A change to PositionPercent alone resends only the half-size knob, not the text.
            items = Show(Configuration(false), state with { PositionPercent = 80 });
            Assert.Equal(new[] { "l_vpot_half_size" }, items.Keys);

            // With the third argument true, the unchanged text item is sent again as well.
            vpot.Show(Configuration(false), state with { PositionPercent = 80 }, true, false, null, TestData.Layout("ts_vpot.json"));
            Assert.Contains("l_toptext_full_width", connection.LastFeedback().Keys);
        }

        [Fact]
        public void FullAndHalfKnob_FillTheirOwnItems()
        {
            var state = new Dial_VPotStateItem { ValueText = "42" };
            var full = Show(Configuration(true), state);
            Assert.Equal(144, TestData.Decode(full["l_vpot_full_size"]).Height);
            Assert.Equal("42", (string)full["l_text_beside_full_vpot"]["value"]);
            Assert.False((bool)full["l_vpot_half_size"]["enabled"]);

            var half = Show(Configuration(false) with { RightIcon_Show = true }, state);
            // The half knob image is 144 wide by 72 high. With the right icon shown, the value
            // text moves to the item meant for that case.
            Assert.Equal((144, 72), (TestData.Decode(half["l_vpot_half_size"]).Width, TestData.Decode(half["l_vpot_half_size"]).Height));
            Assert.Equal("42", (string)half["l_toptext_right_icon_present"]["value"]);
            Assert.False((bool)half["l_vpot_full_size"]["enabled"]);
            Assert.False((bool)half["l_text_beside_full_vpot"]["enabled"]);
        }

        [Fact]
        public void Titles_ShareTheSmallestSize_BlankStaysDisabled()
        {
            // The lower title is a single space, so it counts as blank. The long middle title
            // pulls the shared size below 20, and the short upper title takes that size too.
            var items = Show(Configuration(true), new Dial_VPotStateItem { title_upper = "A", title_middle = "A much longer title", title_lower = " " });

            var upper = (int)items["l_text_on_full_vpot_upper"]["font"]["size"];
            Assert.Equal(upper, (int)items["l_text_on_full_vpot_middle"]["font"]["size"]);
            Assert.True(upper < 20);
            Assert.False((bool)items["l_text_on_full_vpot_lower"]["enabled"]);
        }

        [Fact]
        public void Thumbnail_Is16By16()
        {
            var thumbnail = TestData.Decode(Dial_VPot.GetThumbnail("ctx", "0", Configuration(true), new Dial_VPotStateItem()));

            Assert.Equal((16, 16), (thumbnail.Width, thumbnail.Height));
        }
    }
}
