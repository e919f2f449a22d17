/*
 * Draws an analog needle meter, with optional on/off icons at left and right, for one dial's touch
 * strip. The fader, VPot and bar entry points copy only their icon settings into a meter
 * configuration and state, then call Show. Show skips repeated calls, loads the layout when
 * needed, builds image JSON for each layout key and sends only the items that changed.
 * CreateVuImage builds the meter from a background, a needle rotated by a percentage, and an
 * optional frame. The current and last-used records, LastResult and the base class's layout flag
 * carry state from one Show call to the next.
 */
using Newtonsoft.Json.Linq;
using SkiaSharp;
using BarRaider.SdTools;
using DisplayController.Dial.LayoutItems;

namespace DisplayController.Dial
{
    public class Dial_VU : Dial_DisplayObject
    {
        //Layout
        private string layout = Path.Combine(Tools.PluginPath, @"Layouts", "ts_2icons.json");

        /// <summary>
        /// Holds the settings being drawn; PrepareLayoutProperties reads this copy, not the
        /// arguments passed to Show.
        /// </summary>
        private Dial_VUConfigurationItem VUConfiguration = new Dial_VUConfigurationItem(); 
        /// <summary>
        /// Set only at the end of a completed Show, so the early-return check compares against the
        /// last call that was actually processed.
        /// </summary>
        private Dial_VUConfigurationItem VUConfiguration_lastused = new Dial_VUConfigurationItem();

        /// <summary>
        /// Its Percent drives the needle angle, and its icon flags choose between the on and off
        /// icon paths.
        /// </summary>
        private Dial_VUStateItem VUState = new Dial_VUStateItem(); 
        private Dial_VUStateItem VUState_lastused = new Dial_VUStateItem();

        /// <summary>
        /// The connection's ContextId and the button position key every image-cache lookup and log
        /// line for this dial.
        /// </summary>
        public Dial_VU(ISDConnection connection, string buttonPosition)
        {
            this.Connection = connection;
            this.ButtonPosition = buttonPosition;

            StreamDeckLogger.MyLogger.Log(TracingLevel.DEBUG, $"Dial_VU:Constructor [{this.Connection.ContextId} Initialized");
        }

        /// <summary>
        /// Copies only the six icon fields, so background, needle, angles, pivots and Percent keep
        /// their record defaults (null, 0 and -1).
        /// </summary>
        public void ShowForFader(Dial_FaderConfigurationItem configuration, Dial_FaderStateItem state, bool forceupdate, bool resetLayout)
        {
            Dial_VUConfigurationItem iconsConfiguration = new Dial_VUConfigurationItem()
            {
                LeftIcon_Show= configuration.LeftIcon_Show,
                LeftIcon_OffPath= configuration.LeftIcon_OffPath,
                LeftIcon_OnPath= configuration.LeftIcon_OnPath,
                RightIcon_Show= configuration.RightIcon_Show,
                RightIcon_OffPath= configuration.RightIcon_OffPath,
                RightIcon_OnPath= configuration.RightIcon_OnPath
            };

            Dial_VUStateItem iconsState = new Dial_VUStateItem()
            {
                LeftIcon_StateIsOn = state.LeftIcon_StateIsOn,
                RightIcon_StateIsOn = state.RightIcon_StateIsOn
            };

            this.Show(iconsConfiguration, iconsState, forceupdate, resetLayout);
        }
        /// <summary>
        /// Record `with { }` makes a shallow copy, and LastResult gets a new dictionary holding the
        /// same values, so the clone's change detection starts from the same history.
        /// </summary>
        public override object Clone()
        {
            return new Dial_VU(this.Connection, this.ButtonPosition)
            {
                VUState = this.VUState with { },
                LastResult = this.LastResult.ToDictionary(entry => entry.Key, entry => entry.Value),
                VUConfiguration = this.VUConfiguration with { },
                VUConfiguration_lastused = this.VUConfiguration_lastused with { },
                VUState_lastused = this.VUState_lastused with { }
            };
        }

        /// <summary>
        /// Maps VPot icon settings the same way as ShowForFader and leaves all meter fields at
        /// their defaults.
        /// </summary>
        public void ShowForVPot(Dial_VPotConfigurationItem configuration, Dial_VPotStateItem state, bool forceupdate, bool resetLayout)
        {
            Dial_VUConfigurationItem iconsConfiguration = new Dial_VUConfigurationItem()
            {
                LeftIcon_Show = configuration.LeftIcon_Show,
                LeftIcon_OffPath = configuration.LeftIcon_OffPath,
                LeftIcon_OnPath = configuration.LeftIcon_OnPath,
                RightIcon_Show = configuration.RightIcon_Show,
                RightIcon_OffPath = configuration.RightIcon_OffPath,
                RightIcon_OnPath = configuration.RightIcon_OnPath
            };

            Dial_VUStateItem iconsState = new Dial_VUStateItem()
            {
                LeftIcon_StateIsOn = state.LeftIcon_StateIsOn,
                RightIcon_StateIsOn = state.RightIcon_StateIsOn
            };

            this.Show(iconsConfiguration, iconsState, forceupdate, resetLayout);
        }

        /// <summary>
        /// Same icon-only mapping for the bar display type.
        /// </summary>
        public void ShowForBar(Dial_BarConfigurationItem barConfiguration, Dial_BarStateItem barState, bool forceupdate, bool resetLayout)
        {
            Dial_VUConfigurationItem iconsConfiguration = new Dial_VUConfigurationItem()
            {
                LeftIcon_Show = barConfiguration.LeftIcon_Show,
                LeftIcon_OffPath = barConfiguration.LeftIcon_OffPath,
                LeftIcon_OnPath = barConfiguration.LeftIcon_OnPath,
                RightIcon_Show = barConfiguration.RightIcon_Show,
                RightIcon_OffPath = barConfiguration.RightIcon_OffPath,
                RightIcon_OnPath = barConfiguration.RightIcon_OnPath
            };

            Dial_VUStateItem iconsState = new Dial_VUStateItem()
            {
                LeftIcon_StateIsOn= barState.LeftIcon_StateIsOn,
                RightIcon_StateIsOn= barState.RightIcon_StateIsOn
            };

            this.Show(iconsConfiguration, iconsState, forceupdate, resetLayout);
        }
        public void Show(Dial_VUConfigurationItem iconsConfiguration, Dial_VUStateItem iconsState, bool forceupdate, bool resetLayout) 
        {
            // Records compare property by property, so a new but equal configuration still returns
            // early unless forceupdate or resetLayout is set.
            if (iconsConfiguration == VUConfiguration_lastused && 
                iconsState == VUState_lastused &&
                forceupdate == false && resetLayout == false) return;

            this.VUConfiguration = iconsConfiguration with { }; //Don't re-use the same object, since we need to make a difference between last used configgeration and the new one!
            this.VUState = iconsState with { };

            // The layout is sent before any feedback, so the keys set later exist on the device.
            if (base.layout_is_loaded == false || resetLayout)
            {
                StreamDeckLogger.MyLogger.Log(TracingLevel.DEBUG, $"Dial_VU:Show [{this.Connection.ContextId} loading layout = ({Path.GetFileName(this.layout)})");
                SendLayoutToStreamDeck(this.layout);
                // A sent layout shows its items empty, so every item is sent again.
                LastResult = new Dictionary<string, object>();
            }

            Dictionary<string, object> layoutProperties = PrepareLayoutProperties();

            // Emptying LastResult makes every key count as changed, so the full set is sent.
            if (forceupdate) LastResult = new Dictionary<string, object>();
            // Only the entries that differ from LastResult are sent; with no connection nothing is
            // sent, yet LastResult is still updated below.
            if (Dial_Tools.GetChangedJsonItems(Connection?.ContextId, layoutProperties, LastResult, out Dictionary<string, object> changedItems))
            {
                Connection?.SetFeedbackAsync(changedItems);
            }
            // Recorded whether or not anything was sent, so the next call compares against the
            // values just built.
            LastResult = new Dictionary<string, object>(layoutProperties);

            this.VUConfiguration_lastused = iconsConfiguration with { };
            this.VUState_lastused = iconsState with { };
        }

        /// <summary>
        /// l_fullview starts disabled and is then replaced by the meter image; an icon key is
        /// present only when that icon's Show flag is set.
        /// </summary>
        private Dictionary<string, dynamic> PrepareLayoutProperties()
        {
            Dictionary<string, dynamic> layoutProperties = new Dictionary<string, dynamic>()
            {
                //Reset Touchstrip
                { "l_fullview", Dial_Tools.DisabledJson }
            };

            // Renders at a fixed 200 by 100 pixels; the using block disposes the bitmap once it
            // has been encoded. Without a meter image l_fullview stays disabled.
            using (SKBitmap vuImage = CreateVuImage(this.Connection.ContextId, this.ButtonPosition, this.VUConfiguration.BackgroundImage, this.VUConfiguration.ForgroundImage, this.VUConfiguration.NeedleImage, this.VUState.Percent, 200, 100, this.VUConfiguration.MinAngle, this.VUConfiguration.MaxAngle, this.VUConfiguration.PivotX, this.VUConfiguration.PivotY, this.VUConfiguration.NeedleShadow))
            {
                if (vuImage != null) layoutProperties["l_fullview"] = Dial_Tools.GetImageJson(BarRaider.SdTools.Tools.ImageToBase64(vuImage, true));
            }

            if (VUConfiguration.LeftIcon_Show)
            {
                // The state flag chooses the on or off path, and this bitmap is disposed after
                // encoding, unlike the shared images used in CreateVuImage.
                using (SKBitmap iconLeftIcon = ImageCacheController2.ImageController.GetImage(this.Connection.ContextId, this.ButtonPosition, VUState.LeftIcon_StateIsOn ? VUConfiguration.LeftIcon_OnPath : VUConfiguration.LeftIcon_OffPath, false))
                {
                    layoutProperties["stateiconleft"] = Dial_Tools.GetImageJson(BarRaider.SdTools.Tools.ImageToBase64(iconLeftIcon, true));
                }
            }

            if (VUConfiguration.RightIcon_Show)
            {
                using (SKBitmap iconRightIcon = ImageCacheController2.ImageController.GetImage(this.Connection.ContextId, this.ButtonPosition, VUState.RightIcon_StateIsOn ? VUConfiguration.RightIcon_OnPath : VUConfiguration.RightIcon_OffPath, false))
                {
                    layoutProperties["stateiconright"] = Dial_Tools.GetImageJson(BarRaider.SdTools.Tools.ImageToBase64(iconRightIcon, true));
                }
            }

            return layoutProperties;
        }

        /// <summary>
        /// Shared by every call: antialiasing plus linear filtering with linear mipmaps for smooth
        /// scaling and rotation.
        /// </summary>
        private static readonly SKPaint s_HQPaint = new SKPaint { IsAntialias = true };
        private static readonly SKSamplingOptions s_SamplingHQ = new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear);

        /// <summary>
        /// Returns null when a background or needle path is blank, when a size is not positive,
        /// when either image cannot be loaded, or when any exception occurs. The frame is optional.
        /// The caller owns and disposes the returned bitmap.
        /// </summary>
        public static SKBitmap? CreateVuImage(
            string contextID,
            string buttonPosition,
            string backgroundPath,
            string foregroundPath,
            string pointerPath,
            int value,                  // 0–100
            int targetWidth,
            int targetHeight,
            float minAngle = -50f,
            float maxAngle = +50f,
            float? pivotX = 100f,       // null means center X
            float? pivotY = 100f,       // null means center Y
            SKImageFilter? needleShadow = null
        )
        {
            try
            {
                if (string.IsNullOrWhiteSpace(backgroundPath)) return null;
                if (string.IsNullOrWhiteSpace(pointerPath)) return null;
                if (targetWidth <= 0 || targetHeight <= 0) return null;
                // Clamping maps the state's default Percent of -1 to 0, the minimum angle.
                value = Math.Clamp(value, 0, 100);

                var bg = ImageCacheController2.ImageController.GetImageShared(contextID, buttonPosition, backgroundPath, false);
                var pt = ImageCacheController2.ImageController.GetImageShared(contextID, buttonPosition, pointerPath, false);
                var fg = ImageCacheController2.ImageController.GetImageShared(contextID, buttonPosition, foregroundPath, false);

                // A missing frame image is allowed; only background and needle are required.
                if (bg is null || pt is null) return null;

                var result = new SKBitmap(targetWidth, targetHeight);
                using var canvas = new SKCanvas(result);
                canvas.Clear(SKColors.Transparent);

                // Draw background scaled to target
                using (var bgImage = SKImage.FromBitmap(bg))
                {
                    // The background is stretched to the full target rectangle, whatever its own
                    // aspect ratio.
                    canvas.DrawImage(
                        bgImage,
                        SKRect.Create(0, 0, targetWidth, targetHeight),
                        s_SamplingHQ,
                        s_HQPaint
                    );
                }

                // Compute angle
                float t = value / 100f;
                // Linear interpolation: value 75 with min -50 and max 50 gives t = 0.75 and angle
                // = -50 + 100 * 0.75 = 25 degrees; positive angles turn clockwise on the y-down
                // canvas.
                float angle = minAngle + (maxAngle - minAngle) * t;

                // Pivot point defaults to center
                float px = pivotX ?? targetWidth / 2f;
                // Configuration pivots are ints and never null here, so the centre default applies
                // only to callers that pass null; the configuration's default of 0 puts the pivot
                // at the top-left corner.
                float py = pivotY ?? targetHeight / 2f;

                // Rotate pointer
                using (var ptImage = SKImage.FromBitmap(pt))
                {
                    // Translate, rotate, translate back turns the canvas about (px, py) instead of
                    // the origin; Save lets Restore undo this before the frame is drawn.
                    canvas.Save();
                    canvas.Translate(px, py);
                    canvas.RotateDegrees(angle);
                    canvas.Translate(-px, -py);

                    // Use a shadow if provided
                    if (needleShadow != null)
                    {
                        // A separate paint carries the caller's shadow filter, leaving the shared
                        // paint unchanged, and is disposed after the draw.
                        using var paint = new SKPaint { IsAntialias = true, ImageFilter = needleShadow };
                        canvas.DrawImage(
                            ptImage,
                            SKRect.Create(0, 0, targetWidth, targetHeight),
                            s_SamplingHQ,
                            paint
                        );
                    }
                    else
                    {
                        // The needle image is also mapped to the whole canvas, so its pixels share
                        // coordinates with the pivot point.
                        canvas.DrawImage(
                            ptImage,
                            SKRect.Create(0, 0, targetWidth, targetHeight),
                            s_SamplingHQ,
                            s_HQPaint
                        );
                    }

                    // Restoring here keeps the frame below unrotated.
                    canvas.Restore();

                    // The frame is drawn last, over the needle and background, at full target
                    // size.
                    if (fg != null)
                    {
                        using (var fgImage = SKImage.FromBitmap(fg))
                        {
                            // Draw the foreground frame exactly on top
                            canvas.DrawImage(
                                fgImage,
                                SKRect.Create(0, 0, targetWidth, targetHeight),
                                s_SamplingHQ,
                                s_HQPaint
                            );
                        }
                    }

                    // Leaving the scope disposes the canvas and temporary images, but not the
                    // result bitmap.
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any drawing or loading failure is logged with context and button position, then
                // turned into a null image.
                StreamDeckLogger.MyLogger.Log(StreamDeckLogger.MyLogger.MyTracingLevel.ERROR, $"ImageController:CreateVuNeedleImage [{contextID} {buttonPosition}] Exception: {ex}");
                return null;
            }
        }

    }

    /// <summary>
    /// Settings for the meter images and the two icons; Show relies on record value equality to
    /// detect changes.
    /// </summary>
    public record Dial_VUConfigurationItem
    {
        public string? Name { get; set; }
        //Background
        public string? BackgroundImage { get; set; }

        //Foreground
        public string? ForgroundImage { get; set; }

        //Needle
        public string? NeedleImage { get; set; }
        /// <summary>
        /// Compared by reference in record equality, so only the same filter instance counts as
        /// unchanged.
        /// </summary>
        public SKImageFilter? NeedleShadow { get; set; }

        public bool IsBuiltIn { get; set; } = false;

        /// <summary>
        /// Angles in degrees for 0 and 100 percent, converted to float when passed to
        /// CreateVuImage.
        /// </summary>
        public int MinAngle { get; set; }
        public int MaxAngle { get; set; }

        /// <summary>
        /// Pivot in pixels of the 200 by 100 render canvas.
        /// </summary>
        public int PivotX { get; set; }
        public int PivotY { get; set; }

        //Left Icon
        public bool LeftIcon_Show { get; set; } = false;
        public string? LeftIcon_OnPath { get; set; }
        public string? LeftIcon_OffPath { get; set; }

        //Right Icon
        public bool RightIcon_Show { get; set; } = false;
        public string? RightIcon_OnPath { get; set; }
        public string? RightIcon_OffPath { get; set; }
    }

    /// <summary>
    /// Per-update values for the meter; record equality against the last-used copy decides whether
    /// Show redraws.
    /// </summary>
    public record Dial_VUStateItem
    {
        public float PositionPercent { get; set; } = 0;

        public int Value { get; set; } = -1;
        public int Percent { get; set; } = -1;

        //Left Icon
        public bool LeftIcon_StateIsOn { get; set; } = true;

        //Right Icon
        public bool RightIcon_StateIsOn { get; set; } = true;

        /// <summary>
        /// Record equality and `with { }` both keep the same list instance, so a different list
        /// makes states unequal even with equal contents.
        /// </summary>
        public List<LayoutObject> CustomVariables { get; set; } = new List<LayoutObject>(); // To hold image replacements

        public bool IsCustomLayout { get; set; } = false;
    }
}
