/*
 * Tests the key fader by showing it through an ImageThrottler onto a RecordingConnection, then
 * decoding the PNGs recorded as setImage events to check their size and pixel colours. xUnit
 * builds a new instance for each test, so each test gets a fresh connection and throttler. The
 * tests cover skipping an unchanged show, forcing a redraw, a changed handle image, the split of a
 * two-key fader into halves, and the order in which the throttler sends.
 */
using DisplayController.Button;
using SkiaSharp;
using Throttler;
using Xunit;

namespace DisplayController.Tests
{
    public class Button_FaderTests
    {
        /// <summary>
        /// A white handle image, so a white pixel shows where the handle was drawn.
        /// </summary>
        private static readonly string handle = TestData.Png(16, 4, SKColors.White);
        private readonly RecordingConnection connection = new();
        private readonly ImageThrottler throttler;

        public Button_FaderTests() => throttler = new ImageThrottler(connection);

        private static Button_Fader_ConfigurationItem Configuration() => new() { HandleImage = handle, TextColor = "#FF0000" };

        [Fact]
        public void Show_SendsOneImage_EqualSecondShowNone()
        {
            var fader = new Button_Fader("ctx", "0");
            var state = new Button_Fader_StateItem { PositionPercent = 30, ValueText = "-6" };

            fader.Show(Configuration(), state, throttler);
            // The `with { }` copy equals the first state, so this second show must send nothing.
            // Single fails if it sends.
            fader.Show(Configuration(), state with { }, throttler);

            var image = TestData.Decode(connection.Of<string>("setImage").Single());
            Assert.Equal((144, 144), (image.Width, image.Height));
            // 30 % of the 144-px key is 43.2 px, so the handle's white shows 43 px up from the
            // bottom.
            Assert.Equal(SKColors.White, image.GetPixel(10, 144 - 43));
        }

        [Fact]
        public void Force_RedrawsWithoutVisibleDifference()
        {
            var fader = new Button_Fader("ctx", "0");
            fader.Show(Configuration(), new Button_Fader_StateItem(), throttler);
            // Drops the first image so that only the forced show is counted.
            connection.Clear();

            // Configuration and state equal the last ones, so only force can make this send.
            fader.Show(Configuration(), new Button_Fader_StateItem(), throttler, force: true);

            Assert.Single(connection.Of<string>("setImage"));
        }

        [Fact]
        public void NewHandleImage_IsDrawn()
        {
            var fader = new Button_Fader("ctx", "0");
            fader.Show(Configuration(), new Button_Fader_StateItem { PositionPercent = 50 }, throttler);

            // Only HandleImage differs, so the new image path alone has to trigger the redraw.
            fader.Show(Configuration() with { HandleImage = TestData.Png(16, 8, SKColors.Yellow) }, new Button_Fader_StateItem { PositionPercent = 50 }, throttler);

            var images = connection.Of<string>("setImage").Select(TestData.Decode).ToList();
            Assert.Equal(2, images.Count);
            Assert.Equal(SKColors.Yellow, images[1].GetPixel(72, 72 + 30));
            // The same point is yellow after the change and transparent before it, which proves
            // the second image used the new handle.
            Assert.Equal(0, images[0].GetPixel(72, 72 + 30).Alpha);
        }

        [Fact]
        public void UpperAndLowerKey_DrawTheirOwnHalf()
        {
            var state = new Button_Fader_StateItem { PositionPercent = 30, VUPercent = 60 };
            var configuration = Configuration() with { IsSingle = false, VUImage = TestData.Png(2, 2, SKColors.Green) };

            new Button_Fader("ctx", "0").Show(configuration with { IsUpper = true }, state, throttler);
            // The lower key gets its own throttler. Sharing one would hold its image back for the
            // Interval after the upper key's send.
            new Button_Fader("ctx", "1").Show(configuration, state, new ImageThrottler(connection));

            // Send order puts the upper key first and the lower key second.
            var images = connection.Of<string>("setImage").Select(TestData.Decode).ToList();
            // 288 px track: the handle at 30 % is 86 px up, in the lower key; the VU lights 173 px, 29 px into the upper key.
            Assert.Equal(SKColors.White, images[1].GetPixel(72, 144 - 86));
            Assert.Equal(SKColors.Green, images[0].GetPixel(72, 144 - 20));
            // The VU lights only 29 px into the upper key, so a point 20 px up is green and a
            // point 40 px up is empty.
            Assert.Equal(0, images[0].GetPixel(72, 144 - 40).Alpha);
        }

        [Fact]
        public void Throttler_SendsTheSecondQuickImageLast()
        {
            using var first = new SKBitmap(4, 4);
            using var second = new SKBitmap(8, 8);

            // lastSent starts at MinValue, so the first image goes out at once. The second comes
            // within Interval, so it waits and Flush sends it afterwards, keeping call order.
            throttler.SetImage(first);
            throttler.SetImage(second);

            var sent = connection.Of<string>("setImage").Select(TestData.Decode).Select(image => image.Width);
            Assert.Equal(new[] { 4, 8 }, sent);
        }
    }
}
