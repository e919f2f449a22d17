/*
 * Describes a rotary pot: its images, its angle range, how many MIDI steps cover that range and
 * two step timings. Derived properties turn the angle range into degrees per MIDI step and degrees
 * per percent. IsEndless combines the angle with the CW and CCW send values.
 */
using BarRaider.SdTools;
using Midi;
using SkiaSharp;
using System;

namespace DisplayController.Data
{
	public class VPotItem
	{

		/// <summary>
		/// The prefered name to use in the config file, if not default
		/// </summary>
		public string Name { get; set; } = null;

		public int MaxAngle { get; set; } = 0;
		/// <summary>
		/// Number of steps spread over Span; the default 128 matches the values of a 7-bit MIDI
		/// controller.
		/// </summary>
		public int MidiSteps { get; set; } = 128;
		public float MinWidth { get; set; } = 0;
		public string BackgroundImage { get; set; }
		public string BackgroundImage_Dial { get; set; }
		public string RotaryImage { get; set; }
		public string RingImage { get; set; }
		public string FixedImageCW { get; set; }
		public string FixedImageCCW { get; set; }
		public string RotatingImageCW { get; set; }
		public string RotatingImageCCW { get; set; }
		public int SlowStepTime { get; set; } = 400;
		public int FastStepTime { get; set; } = 10;

		/// <summary>
		/// MaxAngle counts on each side of the centre, so the full sweep is twice as large:
		/// MaxAngle 150 gives a Span of 300 degrees.
		/// </summary>
		public float Span
		{
			get
			{
				return Convert.ToSingle(MaxAngle * 2);
			}
		}
		/// <summary>
		/// With MaxAngle 150 and 128 steps this gives 300 / 128 ≈ 2.34 degrees; a MidiSteps of 0
		/// yields infinity, or NaN when Span is also 0, because this is float division.
		/// </summary>
		public float DegreesPerMidiStep
		{
			get
			{
				return this.Span / this.MidiSteps;
			}
		}
		/// <summary>
		/// With MaxAngle 150 this gives 300 / 100 = 3 degrees per percent.
		/// </summary>
		public float DegreesPerPercent
		{
			get
			{
				return this.Span / 100;
			}
		}
		public eType PotType { get; set; } = eType.Pan;
		public bool IsBuiltIn { get; set; }
		public int? SendCW { get; set; } = null;
		public int? SendCCW { get; set; } = null;
		/// <summary>
		/// True only for a full 180-degree half-range, which is a 360-degree sweep, with both CW
		/// and CCW send values set.
		/// </summary>
		public bool IsEndless
		{
			get
			{
				return (this.MaxAngle == 180 && this.SendCW != null && this.SendCCW != null);
			}
		}

		public enum eType
		{
			Pan,
			Volume,
			Single,
			Spread,
			None
		}
		/// <summary>
		/// Copies each settable property one by one; a property added to the class must also be
		/// added here, or clones fall back to its default.
		/// </summary>
		public VPotItem Clone()
		{
			return new VPotItem()
			{
				BackgroundImage = this.BackgroundImage,
				IsBuiltIn = this.IsBuiltIn,
				MaxAngle = this.MaxAngle,
				MidiSteps = this.MidiSteps,
				MinWidth = this.MinWidth,
				Name = this.Name,
				PotType = this.PotType,
				RingImage = this.RingImage,
				RotaryImage = this.RotaryImage,
				FixedImageCW = this.FixedImageCW,
				FixedImageCCW = this.FixedImageCCW,
				RotatingImageCW = this.RotatingImageCW,
				RotatingImageCCW = this.RotatingImageCCW,
				SendCW = this.SendCW,
				SendCCW = this.SendCCW,
				SlowStepTime = this.SlowStepTime,
				FastStepTime = this.FastStepTime,
				BackgroundImage_Dial = this.BackgroundImage_Dial
			};
		}
	}
}
