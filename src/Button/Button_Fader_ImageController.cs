/*
 * Draws a fader: background, paddings, handle bar, lit VU, handle, icon and value text. A key shows
 * the whole fader, or one half of a fader across two keys; the dial fader uses the same drawing.
 */
using BarRaider.SdTools;
using DisplayController.Data;
using ImageCacheController2;
using SkiaSharp;

namespace DisplayController.Button
{
	public static class Button_Fader_ImageController
	{
		private const int KeySize = 144;

		/// <summary>
		/// The handle image's length along the track in px; 0 without an image.
		/// </summary>
		public static int GetHandleSize(string contextId, string buttonPosition, string handleImage, bool colorize, string color)
		{
			return ImageController.GetImageShared(contextId, buttonPosition, handleImage, false)?.Height ?? 0;
		}

		/// <summary>
		/// A new 144 × 144 key image: the whole fader, or for two keys the upper or lower half.
		/// </summary>
		public static SKBitmap GetButtonFaderImage(string contextId, string buttonPosition, Button_Fader_ConfigurationItem configuration, Button_Fader_StateItem state)
		{
			var length = configuration.IsSingle ? KeySize : 2 * KeySize;
			var full = Draw(contextId, buttonPosition, configuration, state, configuration.IsVertical ? KeySize : length, configuration.IsVertical ? length : KeySize);
			if (configuration.IsSingle) return full;
			using (full)
			{
				// The upper key holds the far half: the top of a vertical fader, the right of a horizontal one.
				var offset = configuration.IsUpper == configuration.IsVertical ? 0 : -KeySize;
				var key = new SKBitmap(KeySize, KeySize);
				using (var canvas = new SKCanvas(key))
				{
					canvas.DrawBitmap(full, configuration.IsVertical ? 0 : offset, configuration.IsVertical ? offset : 0);
				}
				return key;
			}
		}

		/// <summary>
		/// The whole fader at width × height. The track is drawn bottom to top, and turned a quarter
		/// clockwise to run left to right when the fader is not vertical.
		/// </summary>
		internal static SKBitmap Draw(string contextId, string buttonPosition, Button_Fader_ConfigurationItem configuration, Button_Fader_StateItem state, int width, int height)
		{
			var result = new SKBitmap(width, height);
			using var canvas = new SKCanvas(result);
			canvas.Clear(SKColors.Transparent);
			DrawImage(canvas, contextId, buttonPosition, configuration.BackgroundImage, SKRect.Create(0, 0, width, height));

			var thickness = configuration.IsVertical ? width : height;
			var length = configuration.IsVertical ? height : width;
			var top = configuration.PaddingTop.Size;
			var bottom = length - configuration.PaddingBottom.Size;
			var track = SKRect.Create(0, top, thickness, bottom - top);
			var litTop = bottom - track.Height * state.VUPercent / 100;
			using (var trackImage = new SKBitmap(thickness, length))
			{
				using (var trackCanvas = new SKCanvas(trackImage))
				{
					trackCanvas.Clear(SKColors.Transparent);
					FillPadding(trackCanvas, configuration, configuration.PaddingTop, SKRect.Create(0, 0, thickness, top));
					FillPadding(trackCanvas, configuration, configuration.PaddingBottom, SKRect.Create(0, bottom, thickness, length - bottom));
					DrawImage(trackCanvas, contextId, buttonPosition, configuration.HandleBarImage, track);
					if (state.VUPercent > 0)
					{
						trackCanvas.Save();
						trackCanvas.ClipRect(new SKRect(0, litTop, thickness, bottom));
						DrawImage(trackCanvas, contextId, buttonPosition, configuration.VUImage, track);
						trackCanvas.Restore();
					}
					DrawImage(trackCanvas, contextId, buttonPosition, configuration.VUImage_Front, track);
					DrawHandle(trackCanvas, contextId, buttonPosition, configuration, bottom - track.Height * state.PositionPercent / 100, thickness);
				}
				canvas.Save();
				if (!configuration.IsVertical)
				{
					canvas.Translate(width, 0);
					canvas.RotateDegrees(90);
				}
				canvas.DrawBitmap(trackImage, 0, 0);
				canvas.Restore();
			}

			var iconPath = state.SEState ? configuration.OnIconPath : configuration.OffIconPath;
			if (configuration.IconSize > 0)
			{
				var size = configuration.IconSize;
				var y = configuration.IconPosition?.ToUpper() switch
				{
					"TOP" => configuration.IconPositionY,
					"BOTTOM" => height - size - configuration.IconPositionY,
					_ => (height - size) / 2 + configuration.IconPositionY,
				};
				DrawImage(canvas, contextId, buttonPosition, iconPath, SKRect.Create((width - size) / 2 + configuration.IconPositionX, y, size, size));
			}

			if (!string.IsNullOrWhiteSpace(state.ValueText))
			{
				var lit = configuration.IsVertical ? new SKRect(0, litTop, width, bottom) : new SKRect(width - bottom, 0, width - litTop, height);
				DrawText(canvas, contextId, configuration, state.ValueText, width, height, configuration.TextColor);
				if (state.VUPercent > 0 && !string.IsNullOrEmpty(configuration.TextColorOnVU))
				{
					canvas.Save();
					canvas.ClipRect(lit);
					DrawText(canvas, contextId, configuration, state.ValueText, width, height, configuration.TextColorOnVU);
					canvas.Restore();
				}
			}
			return result;
		}

		private static void FillPadding(SKCanvas canvas, Button_Fader_ConfigurationItem configuration, Padding padding, SKRect rect)
		{
			var color = configuration.Padding_Colorize ? configuration.Padding_Color : padding.BackgroundColor;
			if (rect.Height <= 0 || !SKColor.TryParse(color, out var parsed)) return;
			using var paint = new SKPaint { Color = parsed };
			canvas.DrawRect(rect, paint);
		}

		/// <summary>
		/// The handle fills the track's thickness, its visual centre on the position.
		/// </summary>
		private static void DrawHandle(SKCanvas canvas, string contextId, string buttonPosition, Button_Fader_ConfigurationItem configuration, float position, int thickness)
		{
			var handle = ImageController.GetImageShared(contextId, buttonPosition, configuration.HandleImage, false);
			if (handle == null) return;
			var scale = (float)thickness / handle.Width;
			var center = configuration.HandleImageVisualCenter > 0 ? configuration.HandleImageVisualCenter : handle.Height / 2f;
			using var paint = new SKPaint { IsAntialias = true };
			if (configuration.Handle_Colorize && SKColor.TryParse(configuration.Handle_Color, out var color)) paint.ColorFilter = SKColorFilter.CreateBlendMode(color, SKBlendMode.Modulate);
			if (configuration.Show_Handle_Shadow) paint.ImageFilter = configuration.HandleShadow;
			canvas.DrawBitmap(handle, SKRect.Create(0, position - center * scale, thickness, handle.Height * scale), paint);
		}

		/// <summary>
		/// The value text goes into the first padding (bottom, then top) that reserves space, with
		/// that padding's text settings; else it is centred.
		/// </summary>
		private static void DrawText(SKCanvas canvas, string contextId, Button_Fader_ConfigurationItem configuration, string text, int width, int height, string color)
		{
			var padding = new[] { configuration.PaddingBottom, configuration.PaddingTop }.FirstOrDefault(p => p.ReserveSpace && p.Size > 0);
			var rect = SKRect.Create(0, 0, width, height);
			var fontName = configuration.TextFont;
			float size = configuration.TextSize * configuration.TextScale;
			var align = SKTextAlign.Center;
			var style = SKFontStyle.Normal;
			if (padding != null)
			{
				var isBottom = padding == configuration.PaddingBottom;
				rect = configuration.IsVertical ? SKRect.Create(0, isBottom ? height - padding.Size : 0, width, padding.Size) : SKRect.Create(isBottom ? 0 : width - padding.Size, 0, padding.Size, height);
				fontName = padding.TextFont ?? fontName;
				color = padding.TextColor ?? color;
				if (padding.TextMaxSize > 0) size = Tools.GetAdjustedFontSizeForDial(contextId, text, rect, padding.TextMaxSize, padding.TextMinSize, fontName: fontName);
				align = padding.HorizontalAlignment;
				style = padding.FontStyle;
			}
			if (!SKColor.TryParse(color, out var parsed)) parsed = SKColors.White;
			using var typeface = SKTypeface.FromFamilyName(fontName, style);
			using var font = new SKFont(typeface, size);
			using var paint = new SKPaint { Color = parsed, IsAntialias = true };
			var x = align == SKTextAlign.Left ? rect.Left + 2 : align == SKTextAlign.Right ? rect.Right - 2 : rect.MidX;
			canvas.DrawText(text, x, rect.MidY - (font.Metrics.Ascent + font.Metrics.Descent) / 2, align, font, paint);
		}

		private static void DrawImage(SKCanvas canvas, string contextId, string buttonPosition, string path, SKRect rect)
		{
			var image = ImageController.GetImageShared(contextId, buttonPosition, path, false);
			if (image != null) canvas.DrawBitmap(image, rect);
		}
	}
}
