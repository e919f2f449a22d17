/*
 * Keeps one rotary-knob button's last-drawn configuration and state so Show redraws only what
 * changed. Each Show call compares the incoming configuration and state with the copies kept from
 * the previous call. When a drawing-relevant field differs, it rebuilds the bitmap through
 * Button_VPot_ImageController and hands it to the image throttler. It sends the value text to the
 * title throttler only when that text changes. A forced Show resends both. Incoming objects are
 * stored as copies made with `with`, not as the caller's instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Throttler;
using BarRaider.SdTools;
using StreamDeckLogger;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace DisplayController.Button {
	/// <summary>
	/// VPot
	/// </summary>
	public class Button_VPot {

		// parameters
		private string ContextId = string.Empty;

		// configuration
		private Button_VPot_ConfigurationItem VPotConfiguration = new Button_VPot_ConfigurationItem();
		/// <summary>
		/// Compared only in the early-return check of Show. The per-field difference checks use
		/// VPotConfiguration and VPotState instead, which hold the same values once a Show call
		/// completes.
		/// </summary>
		private Button_VPot_ConfigurationItem VPotConfiguration_lastused = new Button_VPot_ConfigurationItem();

		// run
		private Button_VPot_StateItem VPotState = new Button_VPot_StateItem();
		private Button_VPot_StateItem VPotState_lastused = new Button_VPot_StateItem();
		private string ButtonPosition = string.Empty;

		/// <summary>
		/// Read only by Clone, which copies it into a new dictionary.
		/// </summary>
		private Dictionary<string, object> LastResult = new Dictionary<string, object>();

		#region Constructor
		public Button_VPot(string contextId, string buttonPosition) {
			ContextId = contextId;
			ButtonPosition = buttonPosition;

			MyLogger.Log(TracingLevel.DEBUG, $"Button_VPot:Constructor [{ContextId} Initialized");
		}

		/// <summary>
		/// Show same image each update except if settings or state has changed
		/// </summary>
		public void Show(Button_VPot_ConfigurationItem vPotConfiguration, Button_VPot_StateItem vPotState, ImageThrottler imageThrottler, TitleThrottler titleThrottler, bool force = false) {

			// The configuration is a record, so == compares property values; an equal but
			// separately built configuration still counts as unchanged. Passing force skips this
			// shortcut and resends image and title.
			if (vPotConfiguration == VPotConfiguration_lastused && vPotState == VPotState_lastused && !force) return;

			//IMPORTANT:
			//checking which part of the image has changed and only redraw this part to avoid unnecessary workload.
			bool imageUpdateNeeded = MakesAnImageDifference(vPotConfiguration, vPotState) || force;
			bool valueTextUpdateNeeded = MakesATextDifference(vPotConfiguration, vPotState) || force;

			VPotConfiguration = vPotConfiguration with { };
			VPotState = vPotState with { };

			#region image drawing
			// Get the vpot image for this specific config
			if (imageUpdateNeeded) {

				Stopwatch stopwatch = Stopwatch.StartNew();

				// The bitmap is disposed as soon as the using block ends, right after SetImage
				// returns.
				using (SkiaSharp.SKBitmap result = Button_VPot_ImageController.GetImage(ContextId, ButtonPosition, VPotConfiguration, VPotState)) {

					if (MyLogger.ShouldILog) MyLogger.Log(TracingLevel.DEBUG, $"Button_VPot:Show [{ContextId} Image create time:{stopwatch.Elapsed.TotalMilliseconds.ToString(System.Globalization.CultureInfo.CurrentCulture)} ms]");

					// Draw the image on the Stream Deck.
					// END OF WORKLOAD
					// after this point we are done and everything else ist bookkeeping.

					stopwatch = Stopwatch.StartNew();
					imageThrottler?.SetImage(result);

				}
				stopwatch.Stop();

				if (MyLogger.ShouldILog) MyLogger.Log(TracingLevel.DEBUG, $"Button_VPot:Show [{ContextId} Image throttle time:{stopwatch.Elapsed.TotalMilliseconds.ToString(System.Globalization.CultureInfo.CurrentCulture)} ms]");

				// END OF WORKLOAD
			}
			else {
				if (MyLogger.ShouldILog) MyLogger.Log(TracingLevel.DEBUG, $"Button_VPot:Show [{ContextId} Image create time:0 (no visible difference)]");
			}
			#endregion


			// not change of image but title only
			if (valueTextUpdateNeeded) {
				// Only ValueText goes to the title. The image and title are updated independently,
				// so a text-only change costs no redraw.
				titleThrottler.SetTitle(VPotState.ValueText);
			}

			// Stored as separate copies so the early-return check in the next call compares
			// against values the caller cannot reach.
			VPotConfiguration_lastused = VPotConfiguration with { };
			VPotState_lastused = VPotState with { };
		}

		/// <summary>
		/// ValueText is not checked here, and neither is any field absent from this list. A change
		/// only there leaves the old image in place.
		/// </summary>
		private bool MakesAnImageDifference(Button_VPot_ConfigurationItem vPotConfiguration, Button_VPot_StateItem vPotState) {
			if (vPotConfiguration.Span != VPotConfiguration.Span) return true;
			if (vPotConfiguration.MinWidth != VPotConfiguration.MinWidth) return true;
			if (!(vPotConfiguration.showFixedDirection == VPotConfiguration.showFixedDirection)) return true;
			if (vPotConfiguration.showRotatingDirection != VPotConfiguration.showRotatingDirection) return true;
			if (vPotConfiguration.BackgroundImage != VPotConfiguration.BackgroundImage) return true;
			if (vPotConfiguration.FixedImageCCW != VPotConfiguration.FixedImageCCW) return true;
			if (vPotConfiguration.FixedImageCW != VPotConfiguration.FixedImageCW) return true;
			if (vPotConfiguration.MaxAngle != VPotConfiguration.MaxAngle) return true;
			if (vPotConfiguration.PotType != VPotConfiguration.PotType) return true;
			if (vPotConfiguration.RingImage != VPotConfiguration.RingImage) return true;
			if (vPotConfiguration.RotaryImage != VPotConfiguration.RotaryImage) return true;
			if (vPotConfiguration.RotatingImageCCW != VPotConfiguration.RotatingImageCCW) return true;
			if (vPotConfiguration.RotatingImageCW != VPotConfiguration.RotatingImageCW) return true;
			if (vPotState.isCW != VPotState.isCW) return true;
			if (vPotState.PositionPercent != VPotState.PositionPercent) return true;
			return false;
		}

		private bool MakesATextDifference(Button_VPot_ConfigurationItem vPotConfiguration, Button_VPot_StateItem vPotState) {
			if (vPotState.ValueText != VPotState.ValueText) return true;
			return false;
		}

		/// <summary>
		/// The dictionary is new, but its values are the same object references. The configuration
		/// and state are copied with `with`.
		/// </summary>
		public object Clone() {
			return new Button_VPot(ContextId, ButtonPosition) {
				LastResult = LastResult.ToDictionary(entry => entry.Key, entry => entry.Value),

				VPotConfiguration = this.VPotConfiguration with { },
				VPotConfiguration_lastused = this.VPotConfiguration_lastused with { },

				VPotState = this.VPotState with { },
				VPotState_lastused = this.VPotState_lastused with { }
			};
		}
		#endregion
	}

	public record Button_VPot_ConfigurationItem {
		public int MaxAngle { get; set; }
		public float MinWidth { get; set; }
		public string BackgroundImage { get; set; }
		public string RotaryImage { get; set; }
		public string RingImage { get; set; }
		public string FixedImageCW { get; set; }
		public string FixedImageCCW { get; set; }
		public string RotatingImageCW { get; set; }
		public string RotatingImageCCW { get; set; }
		/// <summary>
		/// Span is twice MaxAngle. For example, MaxAngle 135 gives Span 270, and DegreesPerPercent
		/// is then 2.7.
		/// </summary>
		public float Span { get { return Convert.ToSingle(MaxAngle * 2); } }
		public float DegreesPerPercent { get { return this.Span / 100; } }
		public Data.VPotItem.eType PotType { get; set; }
		public bool showRotatingDirection { get; set; }
		public bool showFixedDirection { get; set; }
	}
}
