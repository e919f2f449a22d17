/*
 * Holds one text string for a fader and the point where it is placed.
 */
using BarRaider.SdTools;
using SkiaSharp;

namespace DisplayController.Data
{
	public class FaderTextItem
	{
		public string Text { get; set; }
		public SKPoint Position { get; set; }
	}
}
