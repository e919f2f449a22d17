/*
 * Holds the design of a fader shown on one key or on two keys, one above the other.
 */
using DisplayController.Data;
using SkiaSharp;

namespace DisplayController.Button
{
	public record Button_Fader_ConfigurationItem
	{
		public string BackgroundImage { get; set; }
		public string HandleBarImage { get; set; }
		public string HandleImage { get; set; }
		/// <summary>
		/// Handle length along the track in percent of 288, set by Button_Fader.
		/// </summary>
		public int HandlePercent { get; set; }
		/// <summary>
		/// The handle's visual centre in px from its top; 0 is the middle of the image.
		/// </summary>
		public int HandleImageVisualCenter { get; set; }
		public bool Show_Handle_Shadow { get; set; }
		public SKImageFilter HandleShadow { get; set; }
		public string Handle_Color { get; set; }
		public bool Handle_Colorize { get; set; }
		public Padding PaddingTop { get; set; } = new();
		public Padding PaddingBottom { get; set; } = new();
		public string Padding_Color { get; set; }
		public bool Padding_Colorize { get; set; }
		public bool IsVertical { get; set; } = true;
		public bool IsSingle { get; set; } = true;
		public bool IsUpper { get; set; }
		/// <summary>
		/// TOP, BOTTOM, or else centred; IconPositionX and IconPositionY move it from there.
		/// </summary>
		public string IconPosition { get; set; }
		public int IconPositionX { get; set; }
		public int IconPositionY { get; set; }
		public int IconSize { get; set; }
		public string OffIconPath { get; set; }
		public string OnIconPath { get; set; }
		public string TextColor { get; set; } = "#FFFFFF";
		public string TextColorOnVU { get; set; }
		public string TextFont { get; set; }
		public int TextSize { get; set; } = 20;
		public float TextScale { get; set; } = 1;
		public string VUImage { get; set; }
		public string VUImage_Front { get; set; }
	}

	public record Button_Fader_StateItem
	{
		public string ValueText { get; set; }
		public int Value { get; set; }
		public float PositionPercent { get; set; }
		public int VUValue { get; set; }
		public float VUPercent { get; set; }
		public bool SEState { get; set; }
	}
}
