/*
 * Describes a VU meter dial: its background, foreground and needle images, the needle pivot and
 * shadow, and the angle range the needle sweeps.
 */
using SkiaSharp;

namespace DisplayController.Data
{
	/// <summary>
	/// the class containing all info about a volume 
	/// </summary>
	public class VUItem
	{
		/// <summary>
		/// The prefered name to use in the config file, if not default
		/// </summary>
		public string Name { get; set; } = null;
		public string BackgroundImage { get; set; }
		public string ForgroundImage { get; set; }
		public string NeedleImage { get; set; }
		public int NeedleShadow_DialOffsetX { get; set; } = 0;
		public SKImageFilter NeedleShadow { get; set; } = null!;
		public SKPointI Needle_Pivotpoint { get; set; }
		public bool IsBuiltIn { get; set; }
		public int MinAngle { get; set; } = 0;
		public int MaxAngle { get; set; } = 0;
		public VUItem Clone()
		{
			// MemberwiseClone copies shallowly, so the clone shares the same NeedleShadow filter
			// object.
			return (VUItem)this.MemberwiseClone();
		}
	}
}
