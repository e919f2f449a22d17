/*
 * Loads the images of the displays, keeping one shared bitmap per file, and scales or cuts them.
 */
using BarRaider.SdTools;
using SkiaSharp;
using StreamDeckLogger;
using System.Collections.Concurrent;

namespace ImageCacheController2
{
    public static class ImageController
    {
        private static readonly ConcurrentDictionary<string, SKBitmap> cache = new();

        /// <summary>
        /// A new bitmap the caller disposes; null for a blank or missing file.
        /// </summary>
        public static SKBitmap GetImage(string contextId, string buttonPosition, string path, bool reload = false)
        {
            return GetImageShared(contextId, buttonPosition, path, reload)?.Copy();
        }

        /// <summary>
        /// One cached bitmap per path, which callers must not dispose; a relative path is under the
        /// plugin folder; reload reads the file again.
        /// </summary>
        public static SKBitmap GetImageShared(string contextId, string buttonPosition, string path, bool reload)
        {
            var fullPath = string.IsNullOrWhiteSpace(path) ? null : Path.Combine(Tools.PluginPath, path);
            if (fullPath == null || !File.Exists(fullPath))
            {
                MyLogger.Log(TracingLevel.DEBUG, $"ImageController:GetImageShared [{contextId} {buttonPosition}] no image at ({path})");
                return null;
            }
            if (!reload && cache.TryGetValue(fullPath, out var cached)) return cached;
            var bitmap = SKBitmap.Decode(fullPath);
            if (bitmap == null)
            {
                MyLogger.Log(TracingLevel.DEBUG, $"ImageController:GetImageShared [{contextId} {buttonPosition}] unreadable image ({path})");
                return null;
            }
            cache[fullPath] = bitmap;
            return bitmap;
        }

        /// <summary>
        /// The image scaled to width × height, as a base64 PNG with the data prefix.
        /// </summary>
        public static string ScaleDownImage(SKBitmap image, int width, int height)
        {
            using (var scaled = image.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
            {
                return Tools.ImageToBase64(scaled, true);
            }
        }

        public static SKBitmap GetUpperHalf(SKBitmap image)
        {
            var half = new SKBitmap(image.Width, image.Height / 2);
            using (var canvas = new SKCanvas(half))
            {
                canvas.DrawBitmap(image, 0, 0);
            }
            return half;
        }
    }
}
