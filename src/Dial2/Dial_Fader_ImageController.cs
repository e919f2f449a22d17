/*
 * Draws the dial fader with the key fader's drawing, laid horizontally at the size of the l_fader
 * item of ts_fader.json.
 */
using BarRaider.SdTools;
using DisplayController.Button;
using DisplayController.Dial;
using DisplayController.Dial.LayoutItems;
using SkiaSharp;

namespace DisplayController.Dial2
{
    /// <summary>
    /// Builds the dial fader's horizontal image by handing the dial configuration and position to
    /// the key fader's drawing code.
    /// </summary>
    public static class Dial_Fader_ImageController
    {
        /// <summary>
        /// Lazy reads ts_fader.json and takes the l_fader rect only on the first use of Value.
        /// Every later call reuses that rect, so edits to the file after that first draw do not
        /// change the size.
        /// </summary>
        private static readonly Lazy<SKRect> faderRect = new(() => Dial_Tools.GetTextRect("l_fader", LayoutTools.ReadLayout(Path.Combine(Tools.PluginPath, "Layouts", "ts_fader.json"))));

        public static SKBitmap GetHorizontalImage(string contextId, string buttonPosition, Dial_FaderConfigurationItem configuration, Dial_FaderStateItem state)
        {
            // Only the four image settings and the visual centre are carried over. IsVertical
            // false makes the key drawing lay the track horizontally, and every other key setting
            // keeps its default.
            var design = new Button_Fader_ConfigurationItem
            {
                IsVertical = false,
                BackgroundImage = configuration.BackgroundImage,
                HandleBarImage = configuration.HandleBarImage,
                HandleImage = configuration.HandleImage,
                HandleImageVisualCenter = configuration.HandleImageVisualCenter
            };
            // Only PositionPercent reaches the key state. The rect's width and height are cast to
            // int, which cuts off any fraction, so 200.7 becomes 200.
            return Button_Fader_ImageController.Draw(contextId, buttonPosition, design, new Button_Fader_StateItem { PositionPercent = state.PositionPercent }, (int)faderRect.Value.Width, (int)faderRect.Value.Height);
        }
    }
}
