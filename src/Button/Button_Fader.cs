/*
 * Redraws one fader button only when new settings would change what it shows. Show returns early
 * when both inputs equal the last used pair, unless it is forced. Otherwise MakesADifference
 * compares the inputs with the stored current copies, and Show then stores copies of the inputs. If
 * something differs or it is forced, Show builds a bitmap through Button_Fader_ImageController and
 * passes it to the image throttler. Every Show that gets past the first check ends by refreshing
 * the last used copies.
 */
using BarRaider.SdTools;
using DisplayController.Data;
using Newtonsoft.Json.Linq;
using StreamDeckLogger;
using System.Collections.Generic;
using System.Linq;
using Throttler;

namespace DisplayController.Button
{
	public class Button_Fader
	{
		private string ContextId = string.Empty;
		/// <summary>
		/// These are the current copies. MakesADifference compares incoming values against them and
		/// writes HandlePercent onto this configuration before Show replaces it.
		/// </summary>
		private Button_Fader_ConfigurationItem FaderConfiguration = new();
		/// <summary>
		/// Holds the inputs of the last Show that passed the early-return check; that check uses
		/// them next time.
		/// </summary>
		private Button_Fader_ConfigurationItem FaderConfiguration_lastused = new();
		private Button_Fader_StateItem FaderState = new();
		private Button_Fader_StateItem FaderState_lastused = new();
		private string ButtonPosition = string.Empty;
		private Dictionary<string, object> LastResult = new Dictionary<string, object>();

		public Button_Fader(string contextID, string buttonPosition)
		{
			ContextId = contextID;
			ButtonPosition = buttonPosition;
			if (MyLogger.ShouldILog) MyLogger.Log(TracingLevel.DEBUG, "Button_Fader:Instance [" + ContextId + " Initialized");
		}


		public void Show(Button_Fader_ConfigurationItem faderConfiguration, Button_Fader_StateItem faderState, ImageThrottler imageThrottler, bool force = false, bool forceDelay = false)
		{
			// Equal inputs without force skip everything. With force the key is always redrawn.
			if ((faderConfiguration == FaderConfiguration_lastused) && (faderState == FaderState_lastused) && (!force))
			{
				return;
			}
			//Check to see if any of the changes made an actual difference, because Fader make more changes when paging from one page to another. For example, seven faders can stay in place and 1 fader has a very small position change while paging.
			bool redrawNeeded = MakesADifference(faderConfiguration, faderState) || force;
			// Must stay after MakesADifference, which compares against the previous copies that
			// these lines overwrite. with { } takes top-level copies, so later changes to the
			// caller's records don't reach them.
			FaderConfiguration = faderConfiguration with { };
			FaderState = faderState with { };
			if (redrawNeeded)
			{
				var sw = System.Diagnostics.Stopwatch.StartNew();
				// The bitmap is disposed when the using block ends, right after SetImage returns;
				// with a null throttler it is built and then discarded.
				using (var bitmap = Button_Fader_ImageController.GetButtonFaderImage(ContextId, ButtonPosition, FaderConfiguration, FaderState))
				{
					if (StreamDeckLogger.MyLogger.ShouldILog) StreamDeckLogger.MyLogger.Log(TracingLevel.DEBUG, $"Button_Fader:Show [{ContextId} Image create time:{sw.Elapsed.TotalMilliseconds.ToString(System.Globalization.CultureInfo.CurrentCulture)} ms]");
					sw = System.Diagnostics.Stopwatch.StartNew();
					imageThrottler?.SetImage(bitmap, forceDelay);
				}
				sw.Stop();
				if (StreamDeckLogger.MyLogger.ShouldILog) StreamDeckLogger.MyLogger.Log(TracingLevel.DEBUG, $"Button_Fader:Show [{ContextId} Image throttle time:{sw.Elapsed.TotalMilliseconds.ToString(System.Globalization.CultureInfo.CurrentCulture)} ms]");

			}
			else
			{
				if (StreamDeckLogger.MyLogger.ShouldILog) StreamDeckLogger.MyLogger.Log(TracingLevel.DEBUG, "Button_Fader:Show [" + ContextId + " Image create time:0 (no visible difference)]");
			}
			// Stored even when no redraw happened, so an identical next call returns at the first
			// check.
			FaderConfiguration_lastused = faderConfiguration with { };
			FaderState_lastused = faderState with { };
		}

		/// <summary>
		/// Returns true when the incoming configuration or state differs from the stored copies in
		/// a way that can change the image. The handle checks run only when HandleImage has
		/// changed.
		/// </summary>
		private bool MakesADifference(Button_Fader_ConfigurationItem faderConfiguration, Button_Fader_StateItem faderState)
		{
			//Step one if the handlesize has changed, calculate new values:
			if (faderConfiguration.HandleImage != this.FaderConfiguration.HandleImage)
			{
				//Check the size for new files
				this.FaderConfiguration.HandlePercent = 0;
				// HandlePercent was just set to 0, so this branch always runs and measures the new
				// handle image.
				if (this.FaderConfiguration.HandlePercent == 0)
				{
					var handleImageSize = Button_Fader_ImageController.GetHandleSize(this.ContextId, this.ButtonPosition, faderConfiguration.HandleImage, faderConfiguration.Handle_Colorize, faderConfiguration.Handle_Color);
					// The handle size is scaled against 288, then 2 is added: a size of 72 gives
					// 100 * 72 / 288 + 2 = 27. A result of 1 or less falls back to 20.
					this.FaderConfiguration.HandlePercent = (100 * handleImageSize / 288) + 2;
					if (this.FaderConfiguration.HandlePercent <= 1) this.FaderConfiguration.HandlePercent = 20;
				}
				// The paddings come from the stored configuration, while IsVertical comes from the
				// incoming one. With integer sizes, a Size of 36 gives 3600 / 144 / 2 = 12.
				var paddingtopPercent = 100 * this.FaderConfiguration.PaddingTop.Size / 144 / 2;
				var paddingbottomPercent = 100 * this.FaderConfiguration.PaddingBottom.Size / 144 / 2;
				// This is the boundary between the two halves. Vertical faders shift it by the
				// paddings: top 12 and bottom 6 give 50 - 6 + 12 = 56. Horizontal faders keep 50.
				var barminmaxvalue = faderConfiguration.IsVertical ? 50f - paddingbottomPercent + paddingtopPercent : 50f;
				// The checks in this block can only return true early. When none of them fires,
				// the comparisons below test PositionPercent and VUPercent again.
				if (this.FaderConfiguration.IsSingle)
				{
					if (faderState.PositionPercent != this.FaderState.PositionPercent) return true;
					if (faderState.VUPercent != this.FaderState.VUPercent) return true;
				}
				else
				{
					if (this.FaderConfiguration.IsUpper)
					{
						if (faderState.PositionPercent != this.FaderState.PositionPercent)
						{
							// In the upper half, a move counts when position plus HandlePercent
							// passes the boundary, either before or after the move. With boundary
							// 50 and HandlePercent 27, moving from 20 to 21 gives 47 and 48, so
							// there is no early return.
							if (((faderState.PositionPercent + this.FaderConfiguration.HandlePercent) > barminmaxvalue) || ((this.FaderState.PositionPercent + this.FaderConfiguration.HandlePercent) > barminmaxvalue)) return true;
						}
						if (faderState.VUPercent != this.FaderState.VUPercent)
						{
							if ((faderState.VUPercent > barminmaxvalue) || (this.FaderState.VUPercent > barminmaxvalue)) return true;
						}
					}
					else
					{
						if (faderState.PositionPercent != this.FaderState.PositionPercent)
						{
							// The lower half mirrors this with position minus HandlePercent below
							// the boundary: moving from 80 to 81 gives 53 and 54 against 50, so
							// there is no early return.
							if (((faderState.PositionPercent - this.FaderConfiguration.HandlePercent) < barminmaxvalue) || ((this.FaderState.PositionPercent - this.FaderConfiguration.HandlePercent) < barminmaxvalue)) return true;
						}
						if (faderState.VUPercent != this.FaderState.VUPercent)
						{
							if ((faderState.VUPercent < barminmaxvalue) || (this.FaderState.VUPercent < barminmaxvalue)) return true;
						}
					}
				}
			}
			//Step 2 check all other childs
			if (faderConfiguration.BackgroundImage != this.FaderConfiguration.BackgroundImage) return true;
			if (faderConfiguration.HandleImage != this.FaderConfiguration.HandleImage) return true;
			// A property missing from this list never causes a redraw on its own.
			if (faderConfiguration.HandleBarImage != this.FaderConfiguration.HandleBarImage) return true;
			if (faderConfiguration.HandleImageVisualCenter != this.FaderConfiguration.HandleImageVisualCenter) return true;
			if (faderConfiguration.Show_Handle_Shadow != this.FaderConfiguration.Show_Handle_Shadow) return true;
			if (faderConfiguration.HandleShadow != this.FaderConfiguration.HandleShadow) return true;
			if (faderConfiguration.Handle_Color != this.FaderConfiguration.Handle_Color) return true;
			if (faderConfiguration.Handle_Colorize != this.FaderConfiguration.Handle_Colorize) return true;
			if (faderConfiguration.IconPosition != this.FaderConfiguration.IconPosition) return true;
			if (faderConfiguration.IconPositionX != this.FaderConfiguration.IconPositionX) return true;
			if (faderConfiguration.IconPositionY != this.FaderConfiguration.IconPositionY) return true;
			if (faderConfiguration.IconSize != this.FaderConfiguration.IconSize) return true;
			if (faderConfiguration.IsSingle != this.FaderConfiguration.IsSingle) return true;
			if (faderConfiguration.IsVertical != this.FaderConfiguration.IsVertical) return true;
			if (faderConfiguration.PaddingBottom != this.FaderConfiguration.PaddingBottom) return true;
			if (faderConfiguration.PaddingTop != this.FaderConfiguration.PaddingTop) return true;
			if (faderConfiguration.Padding_Color != this.FaderConfiguration.Padding_Color) return true;
			if (faderConfiguration.Padding_Colorize!= this.FaderConfiguration.Padding_Colorize) return true;
			if (faderConfiguration.TextColor != this.FaderConfiguration.TextColor) return true;
			if (faderConfiguration.TextColorOnVU != this.FaderConfiguration.TextColorOnVU) return true;
			if (faderConfiguration.TextFont != this.FaderConfiguration.TextFont) return true;
			if (faderConfiguration.TextScale != this.FaderConfiguration.TextScale) return true;
			if (faderConfiguration.TextSize != this.FaderConfiguration.TextSize) return true;
			if (faderConfiguration.VUImage_Front != this.FaderConfiguration.VUImage_Front) return true;
			if (faderConfiguration.VUImage != this.FaderConfiguration.VUImage) return true;
			if (faderConfiguration.OffIconPath != this.FaderConfiguration.OffIconPath) return true;
			if (faderConfiguration.OnIconPath != this.FaderConfiguration.OnIconPath) return true;
			if (this.FaderState.ValueText != faderState.ValueText) return true;
			if (this.FaderState.Value != faderState.Value) return true;
			if (this.FaderState.PositionPercent != faderState.PositionPercent) return true;
			if (this.FaderState.VUValue != faderState.VUValue) return true;
			if (this.FaderState.VUPercent != faderState.VUPercent) return true;
			if (this.FaderState.SEState != faderState.SEState) return true;
			return false;
		}

		/// <summary>
		/// Returns a new instance with the same context and position. The records are copied with
		/// with { }, and LastResult goes into a new dictionary that holds the same value
		/// references.
		/// </summary>
		public object Clone()
		{
			return new Button_Fader(this.ContextId, this.ButtonPosition)
			{
				LastResult = this.LastResult.ToDictionary(entry => entry.Key, entry => entry.Value),
				FaderConfiguration = this.FaderConfiguration with { },
				FaderConfiguration_lastused = this.FaderConfiguration_lastused with { },
				FaderState = this.FaderState with { },
				FaderState_lastused = this.FaderState_lastused with { },
			};
		}
	}
}
