/*
 * Tests the Dial_VU display and its static image builder, using a RecordingConnection to capture
 * what is sent. Show is checked for sending the ts_2icons.json layout and three items once,
 * sending nothing for an equal state, and resending everything when forced or reset. CreateVuImage
 * is checked for turning the needle to opposite sides of its pivot at 0 and 100 percent, and for
 * returning null without usable inputs. ShowForBar is checked for sending the on icons.
 */
using DisplayController.Dial;
using SkiaSharp;
using Xunit;

namespace DisplayController.Tests
{
    public class Dial_VUTests
    {
        private static readonly string background = TestData.Png(200, 100, SKColors.Blue);
        /// <summary>
        /// The needle is a red line on a transparent image, standing upright from the pivot
        /// (100,100) up to y 10.
        /// </summary>
        private static readonly string needle = TestData.Png(200, 100, SKColors.Transparent, canvas => TestData.Line(canvas, 100, 100, 100, 10, SKColors.Red));
        private static readonly string on = TestData.Png(8, 8, SKColors.Green);
        private static readonly string off = TestData.Png(8, 8, SKColors.Gray);
        private readonly RecordingConnection connection = new();
        private readonly Dial_VU vu;

        public Dial_VUTests() => vu = new Dial_VU(connection, "0");

        [Fact]
        public void Show_SendsLayoutAndItemsOnce_ForceAndResetResendAll()
        {
            var configuration = new Dial_VUConfigurationItem
            {
                BackgroundImage = background, NeedleImage = needle, MinAngle = -50, MaxAngle = 50, PivotX = 100, PivotY = 100,
                LeftIcon_Show = true, LeftIcon_OnPath = on, LeftIcon_OffPath = off, RightIcon_Show = true, RightIcon_OnPath = on, RightIcon_OffPath = off,
            };
            var state = new Dial_VUStateItem { Percent = 20 };
            // Expected keys in their sent order, so a missing or extra item fails the check.
            var all = new[] { "l_fullview", "stateiconleft", "stateiconright" };

            vu.Show(configuration, state, false, false);
            Assert.EndsWith("ts_2icons.json", connection.Of<string>("setFeedbackLayout").Single());
            var items = connection.LastFeedback();
            Assert.Equal(all, items.Keys);
            Assert.Equal((200, 100), (TestData.Decode(items["l_fullview"]).Width, TestData.Decode(items["l_fullview"]).Height));

            connection.Clear();
            vu.Show(configuration, state with { }, false, false);
            Assert.Empty(connection.Events);

            // The third argument forces a resend of every item, even though the state has not
            // changed.
            vu.Show(configuration, state, true, false);
            Assert.Equal(all, connection.LastFeedback().Keys);

            connection.Clear();
            // The fourth argument also resends the layout, so exactly one setFeedbackLayout
            // appears after Clear.
            vu.Show(configuration, state, false, true);
            Assert.Single(connection.Of<string>("setFeedbackLayout"));
            Assert.Equal(all, connection.LastFeedback().Keys);
        }

        [Fact]
        public void CreateVuImage_TurnsTheNeedleAcrossThePivot()
        {
            // Counts strongly red pixels in rows 0 to 89 and splits them into those left of x 95
            // and those right of x 105. The upright band in between is ignored. With angles of -50
            // to 50, 0 percent should leave red only on the left and 100 percent only on the
            // right.
            static (int Left, int Right) RedPixels(int percent)
            {
                using var image = Dial_VU.CreateVuImage("ctx", "0", background, null, needle, percent, 200, 100, -50, 50, 100, 100);
                var red = Enumerable.Range(0, 200).SelectMany(x => Enumerable.Range(0, 90).Where(y => image.GetPixel(x, y).Red > 150).Select(_ => x)).ToList();
                return (red.Count(x => x < 95), red.Count(x => x > 105));
            }

            var low = RedPixels(0);
            var high = RedPixels(100);

            Assert.True(low.Left > 0 && low.Right == 0);
            Assert.True(high.Right > 0 && high.Left == 0);
        }

        [Fact]
        public void CreateVuImage_WithoutBackgroundNeedleOrSize_IsNull()
        {
            // A whitespace background path, an empty needle path and a zero width each make the
            // builder return null.
            Assert.Null(Dial_VU.CreateVuImage("ctx", "0", " ", null, needle, 50, 200, 100));
            Assert.Null(Dial_VU.CreateVuImage("ctx", "0", background, null, "", 50, 200, 100));
            Assert.Null(Dial_VU.CreateVuImage("ctx", "0", background, null, needle, 50, 0, 100));
        }

        [Fact]
        public void ShowForBar_SendsTheOnIcons()
        {
            vu.ShowForBar(new Dial_BarConfigurationItem { LeftIcon_Show = true, LeftIcon_OnPath = on, LeftIcon_OffPath = off, RightIcon_Show = true, RightIcon_OnPath = on, RightIcon_OffPath = off },
                new Dial_BarStateItem { LeftIcon_StateIsOn = true, RightIcon_StateIsOn = true }, false, false);

            var items = connection.LastFeedback();
            Assert.Equal(TestData.Base64(on), (string)items["stateiconleft"]["value"]);
            Assert.Equal(TestData.Base64(on), (string)items["stateiconright"]["value"]);
            // In bar mode the VU picture item is sent disabled.
            Assert.False((bool)items["l_fullview"]["enabled"]);
        }
    }
}
