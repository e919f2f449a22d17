/*
 * Tests the dial bar's Show against the ts_bar.json layout, reading the items of the last recorded
 * setFeedback through LastFeedback. The tests check several things: the layout is sent once,
 * unchanged shows send nothing, and only changed items follow. They also check the two force
 * flags, resending a changed custom variable, choosing the on or off icon image, picking the
 * top-text variant that matches the icons shown, and the Dial_Tools diff and trim helpers.
 */
using DisplayController.Dial;
using DisplayController.Dial.LayoutItems;
using DisplayController.Dial.LayoutItems.Properties;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace DisplayController.Tests
{
    public class Dial_BarTests
    {
        /// <summary>
        /// The layout is read once and shared by every test.
        /// </summary>
        private static readonly List<LayoutObject> layout = TestData.Layout("ts_bar.json");
        /// <summary>
        /// Different colours make the sent base64 show which image was chosen.
        /// </summary>
        private static readonly string on = TestData.Png(8, 8, SKColors.Green);
        private static readonly string off = TestData.Png(8, 8, SKColors.Red);
        private readonly RecordingConnection connection = new();
        private readonly Dial_Bar bar;

        public Dial_BarTests() => bar = new Dial_Bar(connection, "0");

        private static Dial_BarConfigurationItem Icons(bool left, bool right) => new()
        {
            LeftIcon_Show = left, LeftIcon_OnPath = on, LeftIcon_OffPath = off,
            RightIcon_Show = right, RightIcon_OnPath = on, RightIcon_OffPath = off,
        };

        private Dictionary<string, JObject> Show(Dial_BarConfigurationItem configuration, Dial_BarStateItem state)
        {
            // With both flags false, Show sends only what changed.
            bar.Show(configuration, state, false, false, null, layout);
            return connection.LastFeedback();
        }

        [Fact]
        public void Show_SendsLayoutOnceThenOnlyChangedItems()
        {
            var configuration = new Dial_BarConfigurationItem { ValueColor = "#FFFFFF", TitleColor = "#FFFFFF" };
            var state = new Dial_BarStateItem { MainBar_Show = true, MainBarPercent = 40, VolBar_Show = true, SubBarPercent = 70, ValueText = "-3 dB", title = "Vox" };

            var items = Show(configuration, state);
            // The layout goes out as a path ending in the layout file name.
            Assert.EndsWith("ts_bar.json", connection.Of<string>("setFeedbackLayout").Single());
            Assert.Equal(40, (int)items["l_bar_main_vol"]["value"]);
            Assert.Equal(70, (int)items["l_bar_secondary_vol"]["value"]);
            Assert.Equal("Vox", (string)items["l_toptext_full_width"]["value"]);
            Assert.Equal("-3 dB", (string)items["l_row2text_below_toptext"]["value"]);

            connection.Clear();
            bar.Show(configuration, state with { }, false, false, null, layout);
            // An equal state sends nothing at all, not even the layout.
            Assert.Empty(connection.Events);

            items = Show(configuration, state with { MainBarPercent = 55 });
            // Only the moved main bar is resent, in a single setFeedback.
            Assert.Equal(new[] { "l_bar_main_vol" }, items.Keys);
            Assert.Equal(55, (int)items["l_bar_main_vol"]["value"]);
            Assert.Single(connection.Of<Dictionary<string, object>>("setFeedback"));

            // The first flag resends unchanged items such as the value text.
            bar.Show(configuration, state with { MainBarPercent = 55 }, true, false, null, layout);
            Assert.Contains("l_row2text_below_toptext", connection.LastFeedback().Keys);
            // The second flag sends the layout again. Since the connection was cleared, this is
            // the only layout event recorded.
            bar.Show(configuration, state with { MainBarPercent = 55 }, false, true, null, layout);
            Assert.Single(connection.Of<string>("setFeedbackLayout"));
        }

        [Fact]
        public void CustomVariable_WithAnotherValue_IsResent()
        {
            // Builds a one-item layout override that sets the value text's colour.
            static List<LayoutObject> Custom(string color) => new() { new LayoutObject { Key = "l_row2text_below_toptext", LayoutProperties = new() { new layoutProperty { Key = "color", Value = color } } } };
            var configuration = new Dial_BarConfigurationItem();
            Assert.Equal("#FF0000", (string)Show(configuration, new Dial_BarStateItem { CustomVariables = Custom("#FF0000") })["l_row2text_below_toptext"]["color"]);

            // The key is the same as before but its value differs, so the diff must resend it.
            var items = Show(configuration, new Dial_BarStateItem { CustomVariables = Custom("#00FF00") });

            Assert.Equal("#00FF00", (string)items["l_row2text_below_toptext"]["color"]);
        }

        [Fact]
        public void Icons_ChooseOnOrOffImage()
        {
            var items = Show(Icons(true, true), new Dial_BarStateItem { LeftIcon_StateIsOn = true });

            Assert.Equal(TestData.Base64(on), (string)items["l_state_icon_left"]["value"]);
            // The right icon's state is left false, so it gets the off image.
            Assert.Equal(TestData.Base64(off), (string)items["l_state_icon_right"]["value"]);
        }

        [Theory]
        [InlineData(false, false, "l_toptext_full_width")]
        [InlineData(true, false, "l_toptext_left_icon_present")]
        [InlineData(false, true, "l_toptext_right_icon_present")]
        [InlineData(true, true, "l_toptext_both_icons_present")]
        public void Title_UsesTheVariantForTheIconsShown(bool left, bool right, string variant)
        {
            var items = Show(Icons(left, right), new Dial_BarStateItem { title = "Title" });
            var variants = items.Keys.Where(key => key.StartsWith("l_toptext_"));

            // Exactly one l_toptext_ variant is enabled for each icon combination.
            Assert.Equal(new[] { variant }, variants.Where(key => (bool)items[key]["enabled"]));
            Assert.Equal("Title", (string)items[variant]["value"]);

            // After the title goes blank, only the variant that was enabled changes, to disabled,
            // so it is the only top-text item sent.
            items = Show(Icons(left, right), new Dial_BarStateItem { title = " " });
            Assert.Equal(new[] { variant }, items.Keys.Where(key => key.StartsWith("l_toptext_")));
            Assert.False((bool)items[variant]["enabled"]);
        }

        [Fact]
        public void DialTools_DiffAndTrimToLayout()
        {
            var last = new Dictionary<string, object> { ["a"] = new JObject { ["x"] = 1 }, ["b"] = new JObject { ["x"] = 2 } };
            var result = new Dictionary<string, object> { ["a"] = new JObject { ["x"] = 1 }, ["b"] = new JObject { ["x"] = 3 }, ["c"] = Dial_Tools.DisabledJson };

            // a is equal, b has a new value and c is new, so b and c are reported.
            Assert.True(Dial_Tools.GetChangedJsonItems("ctx", result, last, out var changed));
            Assert.Equal(new[] { "b", "c" }, changed.Keys);
            // Comparing a result with itself finds no change.
            Assert.False(Dial_Tools.GetChangedJsonItems("ctx", last, last, out _));

            // A null layout keeps all three items.
            Dial_Tools.RemoveItemsNotInLayout(result, null);
            Assert.Equal(3, result.Count);
            // A layout naming only b trims the result to b.
            Dial_Tools.RemoveItemsNotInLayout(result, new List<LayoutObject> { new() { Key = "b" } });
            Assert.Equal(new[] { "b" }, result.Keys);

            // A null layout leaves the last result empty.
            Dial_Tools.PopulateLastResultFromLayout(last, null);
            Assert.Empty(last);
        }
    }
}
