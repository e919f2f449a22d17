/*
 * Tests the key VPot in two ways. Show must send the image only when the position changes and the
 * title only when the text changes, unless forced. The ring drawing must be masked by pot type,
 * angle and position. Pixel checks read the drawn 144×144 orange ring: orange means a shown part
 * and zero alpha means a masked part.
 */
using DisplayController.Button;
using DisplayController.Data;
using SkiaSharp;
using Throttler;
using Xunit;

namespace DisplayController.Tests
{
    public class Button_VPotTests
    {
        private static readonly string ring = TestData.Png(144, 144, SKColors.Orange);

        [Fact]
        public void Show_SendsImageAndTitleOnlyWhenTheirValuesChange()
        {
            var connection = new RecordingConnection();
            var vpot = new Button_VPot("ctx", "0");
            var configuration = new Button_VPot_ConfigurationItem { MaxAngle = 135, RingImage = ring, PotType = VPotItem.eType.Pan };
            var state = new Button_VPot_StateItem { PositionPercent = 75, ValueText = "R50" };
            // Each call uses new throttlers, so no send is held back by an earlier one's Interval.
            void Show(Button_VPot_StateItem newState, bool force = false) => vpot.Show(configuration, newState, new ImageThrottler(connection), new TitleThrottler(connection), force);
            (int, string) Sent()
            {
                // Counts the images and joins the titles, then clears so the next check sees only
                // its own Show.
                var sent = (connection.Of<string>("setImage").Count, string.Join(",", connection.Of<string>("setTitle")));
                connection.Clear();
                return sent;
            }

            Show(state);
            Assert.Equal((1, "R50"), Sent());
            Show(state with { ValueText = "R51" });
            // Only the text changed, so the title is sent with no image.
            Assert.Equal((0, "R51"), Sent());
            Show(state with { ValueText = "R51", PositionPercent = 80 });
            // Only the position changed, so an image is sent and the unchanged title is not.
            Assert.Equal((1, ""), Sent());
            Show(state with { ValueText = "R51", PositionPercent = 80 }, force: true);
            // Force sends both even though nothing changed.
            Assert.Equal((1, "R51"), Sent());
        }

        [Fact]
        public void Ring_PanShowsOnlyMinWidthAtCentre_VolumeCoversTheLeftHalf_FullRangeCoversAll()
        {
            SKBitmap Draw(VPotItem.eType type, int maxAngle = 135, int percent = 50) => Button_VPot_ImageController.GetImage("ctx", "0",
                new Button_VPot_ConfigurationItem { MaxAngle = maxAngle, MinWidth = 10, RingImage = ring, PotType = type }, new Button_VPot_StateItem { PositionPercent = percent });

            using var pan = Draw(VPotItem.eType.Pan);
            using var volume = Draw(VPotItem.eType.Volume);

            // Points on the ring: top, left and 20 degrees right of the top.
            Assert.Equal(SKColors.Orange, pan.GetPixel(72, 10));
            // A pan at 50 % shows only MinWidth around the top, so the left point is off.
            Assert.Equal(0, pan.GetPixel(10, 72).Alpha);
            // 20° right of the top on the 62-px radius is (72+62·sin20°, 72−62·cos20°), which is
            // about (93, 14).
            Assert.Equal(0, pan.GetPixel(93, 14).Alpha);
            // A volume pot at 50 % lights from the start on the left up to the top.
            Assert.Equal(SKColors.Orange, volume.GetPixel(10, 72));
            Assert.Equal(SKColors.Orange, volume.GetPixel(30, 30));
            Assert.Equal(0, volume.GetPixel(93, 14).Alpha);
            Assert.Equal(0, volume.GetPixel(134, 72).Alpha);

            // A 360-degree sweep at full volume: the ring shows all round.
            using var full = Draw(VPotItem.eType.Volume, 180, 100);
            // MaxAngle 180 gives a full 360° sweep, so at 100 % every sampled point is lit.
            foreach (var (x, y) in new[] { (72, 10), (10, 72), (134, 72), (80, 134) })
                Assert.Equal(SKColors.Orange, full.GetPixel(x, y));
        }
    }
}
