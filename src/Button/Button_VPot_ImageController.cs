/*
 * Draws a VPot knob: background, the ring along the arc its type gives, the turned knob and the
 * direction images. Angles run clockwise from 12 o'clock.
 */
using DisplayController.Data;
using ImageCacheController2;
using SkiaSharp;

namespace DisplayController.Button
{
	public static class Button_VPot_ImageController
	{
		private const int Size = 144;

		/// <summary>
		/// Each call returns a new bitmap for the caller to dispose. Later layers are drawn over
		/// earlier ones: the background, then the ring, then the knob, then the direction images.
		/// </summary>
		public static SKBitmap GetImage(string contextId, string buttonPosition, Button_VPot_ConfigurationItem configuration, Button_VPot_StateItem state)
		{
			var result = new SKBitmap(Size, Size);
			using var canvas = new SKCanvas(result);
			canvas.Clear(SKColors.Transparent);
			var rect = SKRect.Create(0, 0, Size, Size);
			DrawImage(canvas, contextId, buttonPosition, configuration.BackgroundImage, rect, 0);

			// The position maps linearly onto the arc. With DegreesPerPercent 3 and MaxAngle 150,
			// 0% gives -150, 50% gives 0 and 100% gives 150.
			var angle = state.PositionPercent * configuration.DegreesPerPercent - configuration.MaxAngle;
			(float start, float end)? arc = configuration.PotType switch
			{
				VPotItem.eType.Pan => (Math.Min(0, angle), Math.Max(0, angle)),
				VPotItem.eType.Volume => (-configuration.MaxAngle, angle),
				VPotItem.eType.Single => (angle, angle),
				VPotItem.eType.Spread => (-Math.Abs(angle), Math.Abs(angle)),
				_ => null,
			};
			// Any other pot type has no arc and draws no ring.
			if (arc is var (start, end))
			{
				// A narrow arc is widened about its middle. A Single pot at 30 with MinWidth 10
				// becomes 25 to 35.
				if (end - start < configuration.MinWidth)
				{
					var middle = (start + end) / 2;
					(start, end) = (middle - configuration.MinWidth / 2, middle + configuration.MinWidth / 2);
				}
				using var wedge = new SKPath();
				wedge.MoveTo(Size / 2f, Size / 2f);
				// The oval spans three key sizes, so the wedge from the centre reaches past every
				// corner. The -90 turns 12 o'clock into Skia's zero angle at 3 o'clock.
				wedge.ArcTo(SKRect.Create(-Size, -Size, 3 * Size, 3 * Size), start - 90, end - start, false);
				wedge.Close();
				canvas.Save();
				// At a sweep of 360 or more the ring is drawn unclipped.
				if (end - start < 360) canvas.ClipPath(wedge, antialias: true);
				DrawImage(canvas, contextId, buttonPosition, configuration.RingImage, rect, 0);
				canvas.Restore();
			}

			// The knob and the rotating images turn by the angle; the fixed images do not.
			DrawImage(canvas, contextId, buttonPosition, configuration.RotaryImage, rect, angle);
			if (configuration.showFixedDirection) DrawImage(canvas, contextId, buttonPosition, state.isCW ? configuration.FixedImageCW : configuration.FixedImageCCW, rect, 0);
			if (configuration.showRotatingDirection) DrawImage(canvas, contextId, buttonPosition, state.isCW ? configuration.RotatingImageCW : configuration.RotatingImageCCW, rect, angle);
			return result;
		}

		private static void DrawImage(SKCanvas canvas, string contextId, string buttonPosition, string path, SKRect rect, float angle)
		{
			var image = ImageController.GetImageShared(contextId, buttonPosition, path, false);
			if (image == null) return;
			using var paint = new SKPaint { IsAntialias = true };
			canvas.Save();
			// The rotation is about the rect's centre, and the Save and Restore keep it from
			// reaching later layers.
			canvas.RotateDegrees(angle, rect.MidX, rect.MidY);
			canvas.DrawBitmap(image, rect, paint);
			canvas.Restore();
		}
	}
}
