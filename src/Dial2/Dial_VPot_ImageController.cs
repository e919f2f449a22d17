/*
 * Draws the dial VPot's square knob with the key VPot's drawing, from the same design and position.
 */
using DisplayController.Button;
using DisplayController.Dial;
using SkiaSharp;

namespace DisplayController.Dial2
{
    public static class Dial_VPot_ImageController
    {
        public static SKBitmap GetImage(string contextId, string buttonPosition, Dial_VPotConfigurationItem configuration, Dial_VPotStateItem state)
        {
            return Button_VPot_ImageController.GetImage(contextId, buttonPosition, configuration.VPotDesign ?? new Button_VPot_ConfigurationItem(), new Button_VPot_StateItem { PositionPercent = state.PositionPercent, isCW = state.isCW });
        }
    }
}
