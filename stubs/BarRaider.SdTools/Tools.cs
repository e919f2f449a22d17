/*
 * Stand-in for the StreamDeck-Tools library: the helper members this project calls.
 */
using SkiaSharp;

namespace BarRaider.SdTools
{
    public static class Tools
    {
        public static string PluginPath => AppContext.BaseDirectory;

        public static bool IsWindows => OperatingSystem.IsWindows();

        public static string[] SplitLines(string text)
        {
            return text?.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None) ?? Array.Empty<string>();
        }

        public static string ImageToBase64(SKBitmap image, bool addHeaderPrefix)
        {
            if (image == null) return null;
            using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
            {
                var base64 = Convert.ToBase64String(data.ToArray());
                return addHeaderPrefix ? "data:image/png;base64," + base64 : base64;
            }
        }

        /// <summary>
        /// The largest size from maxFontSize down to minFontSize at which the text fits the rect's
        /// width; minFontSize when none fits.
        /// </summary>
        public static int GetAdjustedFontSizeForDial(string contextId, string text, SKRect rect, int maxFontSize, int minFontSize, double? luminance = null, string fontName = null)
        {
            if (string.IsNullOrEmpty(text)) return maxFontSize;
            using (var typeface = SKTypeface.FromFamilyName(fontName))
            {
                for (int size = maxFontSize; size > minFontSize; size--)
                {
                    using (var font = new SKFont(typeface, size))
                    {
                        if (font.MeasureText(text) <= rect.Width) return size;
                    }
                }
            }
            return Math.Min(maxFontSize, minFontSize);
        }
    }
}
