/*
 * Holds the settings for one padding area of a fader, such as size, background, text styling and
 * text position. The position string can also be read or set as a SkiaSharp text alignment.
 */
using BarRaider.SdTools;
using SkiaSharp;
using System;

namespace DisplayController.Data
{
	/// <summary>
	/// As a record, two instances with equal property values compare equal with ==.
	/// </summary>
	public record Padding
	{
		public int Size { get; set; } = 0;
		public string BackgroundColor { get; set; }
		public string TextFont { get; set; }
		public string TextColor { get; set; }
		public int TextMinSize { get; set; } = 0;
		public int TextMaxSize { get; set; } = 0;
		public string TextPosition { get; set; }
		public bool ReserveSpace { get; set; } = false;
		public SKFontStyle FontStyle { get; set; } = SKFontStyle.Normal;
		public SKTextAlign HorizontalAlignment
		{
			get
			{
				// ToUpper makes the match case-insensitive, so "left" gives Left; a null or
				// unknown position such as "middle" falls back to Center.
				var position = this.TextPosition?.ToUpper();

				return position switch
				{
					"CENTER" => SKTextAlign.Center,
					"LEFT" => SKTextAlign.Left,
					"RIGHT" => SKTextAlign.Right,
					_ => SKTextAlign.Center,
				};
			}

			set
			{
				// Writes the upper-case name, so reading the getter back returns the same
				// alignment.
				this.TextPosition = value switch
				{
					SKTextAlign.Center => "CENTER",
					SKTextAlign.Left => "LEFT",
					SKTextAlign.Right => "RIGHT",
					_ => "CENTER",
				};
			}
		}
	}
}
