/*
 * Builds the touch-strip feedback for one dial fader and sends only the items that differ from
 * what the device already shows. Show compares the incoming configuration and state with the
 * copies from the last call and returns early when nothing changed and no reload or force is asked
 * for. Otherwise it stores copies, loads the layout when needed, and calls ShowProperties.
 * ShowProperties has PrepareLayoutProperties start every built-in item as disabled, lets the Add*
 * helpers overwrite only what the current configuration and state enable, then appends custom
 * objects. The result is trimmed to the layout, diffed against LastResult, sent through the
 * connection and kept as the new LastResult.
 */
using BarRaider.SdTools;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using StreamDeckLogger;
using System;
using System.Collections.Generic;
using System.Linq;
using DisplayController.Dial;
using DisplayController.Dial.LayoutItems;
using DisplayController.Dial2;

namespace DisplayController.Dial
{
    public class Dial_Fader : Dial_DisplayObject
    {
        /// <summary>
        /// Default layout file in the plugin folder, used by Show whenever the caller passes a
        /// blank customLayout.
        /// </summary>
        private string layout = System.IO.Path.Combine(Tools.PluginPath, "Layouts", "ts_fader.json");

        /// <summary>
        /// Current configuration and state, read by every Add* helper; the _lastused pair holds the
        /// values of the last completed Show and is only used to decide whether a new Show can be
        /// skipped.
        /// </summary>
        Dial_FaderConfigurationItem FaderConfiguration = new Dial_FaderConfigurationItem();
        Dial_FaderConfigurationItem FaderConfiguration_lastused = new Dial_FaderConfigurationItem();

        Dial_FaderStateItem FaderState = new Dial_FaderStateItem();
        Dial_FaderStateItem FaderState_lastused = new Dial_FaderStateItem();


        /// <summary>
        /// These names are the keys of the feedback dictionary and of the layout items; keys the
        /// loaded layout does not contain are removed in ShowProperties before diffing.
        /// </summary>
        private const string layoutName_fader = "l_fader";
        private const string layoutName_leftStateIcon = "l_state_icon_left";
        private const string layoutName_rightStateIcon = "l_state_icon_right";

        /// <summary>
        /// Each bar and the top text have four layout variants for the four icon combinations;
        /// exactly one variant is filled per Show and the other three stay disabled.
        /// </summary>
        private const string layoutName_barPanFullWidth = "l_bar_pan_full_width";
        private const string layoutName_barPanLeftIconPresent = "l_bar_pan_left_icon_present";
        private const string layoutName_barPanRightIconPresent = "l_bar_pan_right_icon_present";
        private const string layoutName_barPanBothIconsPresent = "l_bar_pan_both_icons_present";

        private const string layoutName_barVolFullWidth = "l_bar_vol_full_width";
        private const string layoutName_barVolLeftIconPresent = "l_bar_vol_left_icon_present";
        private const string layoutName_barVolRightIconPresent = "l_bar_vol_right_icon_present";
        private const string layoutName_barVolBothIconsPresent = "l_bar_vol_both_icons_present";

        private const string layoutName_topTextFullWidth = "l_toptext_full_width";
        private const string layoutName_topTextLeftIconPresent = "l_toptext_left_icon_present";
        private const string layoutName_topTextRightIconPresent = "l_toptext_right_icon_present";
        private const string layoutName_topTextBothIconsPresent = "l_toptext_both_icons_present";

        /// <summary>
        /// Four text slots drawn over the fader image; each has a matching background item below
        /// that is enabled together with its text.
        /// </summary>
        private const string layoutName_faderTextLeftUpper = "l_fadertext_left_side_upper_row";
        private const string layoutName_faderTextLeftLower = "l_fadertext_left_side_lower_row";

        private const string layoutName_faderTextRightUpper = "l_fadertext_right_side_upper_row";
        private const string layoutName_faderTextRightLower = "l_fadertext_right_side_lower_row";

        private const string layoutName_faderTextLeftUpperBg = "l_fadertext_left_side_upper_row_background";
        private const string layoutName_faderTextLeftLowerBg = "l_fadertext_left_side_lower_row_background";

        private const string layoutName_faderTextRightUpperBg = "l_fadertext_right_side_upper_row_background";
        private const string layoutName_faderTextRightLowerBg = "l_fadertext_right_side_lower_row_background";


        private List<string> defaultTextObjects = new List<string>() { 
            layoutName_topTextFullWidth,
            layoutName_topTextBothIconsPresent,
            layoutName_topTextLeftIconPresent,
            layoutName_topTextRightIconPresent,

            layoutName_faderTextLeftUpper,
            layoutName_faderTextLeftLower,
            layoutName_faderTextRightUpper,
            layoutName_faderTextRightLower
        };

        /// <summary>
        /// Only stores the connection and position; no layout is loaded and nothing is sent until
        /// the first Show.
        /// </summary>
        public Dial_Fader(ISDConnection connection, string buttonPosition)
        {
            Connection = connection;
            ButtonPosition = buttonPosition;
            MyLogger.Log(TracingLevel.DEBUG, $"Dial_Fader:Constructor [{Connection.ContextId} Initialized");
        }

        /// <summary>
        /// Renders the same horizontal fader image used on the dial and scales it to 32 by 16
        /// pixels; the full-size image is disposed once ScaleDownImage has produced the returned
        /// string.
        /// </summary>
        public static string GetThumbnail(string contextId, string buttonPosition, Dial_FaderConfigurationItem faderConfiguration, Dial_FaderStateItem faderState)
        {
            using (var resultImage = Dial_Fader_ImageController.GetHorizontalImage(contextId, buttonPosition, faderConfiguration, faderState))
            {

                return ImageCacheController2.ImageController.ScaleDownImage(resultImage, 32, 16);
            }
        }


        /// <summary>
        /// Entry point for each redraw. The order is fixed: skip check, copy into current fields,
        /// optional layout load, build and send, then record the last used values.
        /// </summary>
        public void Show(Dial_FaderConfigurationItem faderConfiguration, Dial_FaderStateItem faderState, bool force, bool resetLayout, string customLayout, List<LayoutObject> layoutObjects = null)
        {
            var layoutToUse = string.IsNullOrWhiteSpace(customLayout) ? layout : customLayout;

            // Only used for the log line: the default layout is logged by its file name, a custom
            // layout by the string as given.
            var fileName = string.IsNullOrWhiteSpace(customLayout) ? System.IO.Path.GetFileName(layoutToUse) : layoutToUse;

            // Skips all work when configuration and state equal the last shown ones, the same
            // layout is loaded, and neither force nor resetLayout is set; a second call with
            // identical values therefore sends nothing.
            if (faderConfiguration == FaderConfiguration_lastused && IsStateUnchanged(faderState, FaderState_lastused) && layoutToUse == loaded_layout && !force && !resetLayout)
            {
                return;
            }

            // with { } makes a shallow copy, so later changes to the caller's object do not alter
            // what the Add* helpers read during this Show.
            FaderConfiguration = faderConfiguration with { };
            FaderState = faderState with { };

            // A layout is (re)loaded on the first Show, when resetLayout is set, or when the
            // chosen layout differs from the loaded one.
            if (!this.layout_is_loaded || resetLayout || layoutToUse != loaded_layout)
            {

                if (MyLogger.ShouldILog) { MyLogger.Log(TracingLevel.DEBUG, $"Dial_Fader:Show [{Connection.ContextId} loading layout = ({fileName})"); }

                SendLayoutToStreamDeck(layoutToUse);
                force = true;

                // Rebuilds LastResult from layoutObjects after the new layout is sent; force is set
                // above, so ShowProperties still resends every item of the new layout.
                Dial_Tools.PopulateLastResultFromLayout(this.LastResult, layoutObjects);
            }

             
            this.ShowProperties(force, layoutObjects);

            // Stored only after ShowProperties returns; if building or sending throws, the last
            // used values stay old and the next identical call is not skipped.
            FaderConfiguration_lastused = faderConfiguration with { };
            FaderState_lastused = faderState with { };

        }

        /// <summary>
        /// Returns true only when the records compare equal, both CustomVariables collections have
        /// the same count, every new key exists in the old collection, and for each key the
        /// LayoutProperties have the same count and the same value per key. For example, new {a:
        /// [x=1]} against old {a: [x=2]} fails the last check, so Show redraws.
        /// </summary>
        private bool IsStateUnchanged(Dial_FaderStateItem state_new, Dial_FaderStateItem state_lastused)
        {
            if (state_new != state_lastused) { return false; };

            if (state_new.CustomVariables.Count != state_lastused.CustomVariables.Count) { return false; };

            // Every new key must be found among the old keys; with equal counts this means the key
            // sets match as long as keys are unique, since FirstOrDefault uses the first match for
            // a repeated key.
            var allKeysFound =
                state_new.CustomVariables.Count == state_lastused.CustomVariables.Count &&
                state_new.CustomVariables.All(newItem =>
                {
                    var lastUsedItem = state_lastused.CustomVariables.FirstOrDefault(lastItem => lastItem.Key == newItem.Key);
                    return lastUsedItem != null; // Ensure the key exists in both collections
                });

            if (!allKeysFound) { return false; }

            // Then, compare LayoutProperties for each matching key
            var allPropertiesMatch =
                state_new.CustomVariables.All(newItem =>
                {
                    var lastUsedItem = state_lastused.CustomVariables.FirstOrDefault(lastItem => lastItem.Key == newItem.Key);
                    if (lastUsedItem == null)
                    {
                        return false; // Key must exist in the old collection
                    }

                    // Compare LayoutProperties: length and content
                    var newLayoutProperties = newItem.LayoutProperties;
                    var lastUsedCustomLayoutProperties = lastUsedItem.LayoutProperties;

                    // A null LayoutProperties on either side counts as a change, so a state
                    // carrying one is never skipped.
                    return newLayoutProperties != null &&
                           lastUsedCustomLayoutProperties != null &&
                           newLayoutProperties.Count() == lastUsedCustomLayoutProperties.Count() &&
                           newLayoutProperties.All(newProp =>
                           {
                               var lastUsedProp = lastUsedCustomLayoutProperties.FirstOrDefault(lastItem => lastItem.Key == newProp.Key);
                               return lastUsedProp != null && lastUsedProp.Value == newProp.Value;
                           });
                });

            return allPropertiesMatch;
        }
        /// <summary>
        /// Copies LastResult into a new dictionary and the four configuration and state fields with
        /// with { }, so diffing in the clone does not change the original's baseline; the
        /// dictionary values themselves are not copied.
        /// </summary>
        public override object Clone()
        {
            return new Dial_Fader(Connection, ButtonPosition)
            {
                LastResult = LastResult.ToDictionary(entry => entry.Key, entry => entry.Value),
                FaderConfiguration = FaderConfiguration with { },
                FaderConfiguration_lastused = FaderConfiguration_lastused with { },
                FaderState = FaderState with { },
                FaderState_lastused = FaderState_lastused with { }
            };
        }


        /// <summary>
        /// Builds the full item set, drops built-in items the layout lacks, and sends only the
        /// entries GetChangedJsonItems reports as changed.
        /// </summary>
        private void ShowProperties(bool force, List<LayoutObject> layoutProperties)
        {

            var result = PrepareLayoutProperties(layoutProperties);

            // remove all non-custom items that are not present in the layout.
            Dial_Tools.RemoveItemsNotInLayout(result, layoutProperties);

            // Emptying LastResult makes every item count as changed, so force resends them all.
            if (force) LastResult = new Dictionary<string, object>();

            if (Dial_Tools.GetChangedJsonItems(Connection.ContextId, result, LastResult, out var changedItems))
            {
                // Nothing is sent when the diff finds no change; the null-conditional call also
                // skips sending when Connection is null.
                Connection?.SetFeedbackAsync(changedItems);
            }

            // LastResult is replaced by a copy of the full result even when nothing was sent, so
            // the next diff compares against this Show's values.
            LastResult = new Dictionary<string, object>(result);
        }

        /// <summary>
        /// Order matters: defaults first so every item has a disabled value, then the helpers
        /// overwrite what should be visible, and custom objects are added last with the current
        /// CustomVariables.
        /// </summary>
        private Dictionary<string, object> PrepareLayoutProperties(List<LayoutObject> layoutProperties)
        {
            var result = InitializeDefaultProperties();

            AddDisabledSelectors(result);

            AddFaderImage(result);

            AddIcons(result);

            AddTopText(result, layoutProperties);

            AddTextOnFader(result, layoutProperties);

            AddBars(result);

            LayoutTools.AddCustomObjects(Connection.ContextId, result, layoutProperties, FaderState.CustomVariables, LayoutObjectsToResetAtNextShow);

            // The reset list is cleared after use, so a requested reset applies to one Show only.
            LayoutObjectsToResetAtNextShow.Clear();

            return result;
        }

        /// <summary>
        /// Every built-in item starts disabled. An item that a helper does not fill, such as an
        /// icon that is switched off, keeps this value and is turned off on the device when it
        /// differs from LastResult.
        /// </summary>
        private Dictionary<string, object> InitializeDefaultProperties()
        {
            return new Dictionary<string, object>
            {
                { layoutName_fader, Dial_Tools.DisabledJson },

                { layoutName_leftStateIcon, Dial_Tools.DisabledJson},
                { layoutName_rightStateIcon, Dial_Tools.DisabledJson},

                { layoutName_topTextBothIconsPresent, Dial_Tools.DisabledJson},
                { layoutName_topTextFullWidth, Dial_Tools.DisabledJson},
                { layoutName_topTextLeftIconPresent, Dial_Tools.DisabledJson},
                { layoutName_topTextRightIconPresent, Dial_Tools.DisabledJson},

                { layoutName_barPanFullWidth, Dial_Tools.DisabledJson},
                { layoutName_barPanLeftIconPresent, Dial_Tools.DisabledJson},
                { layoutName_barPanRightIconPresent, Dial_Tools.DisabledJson},
                { layoutName_barPanBothIconsPresent, Dial_Tools.DisabledJson},

                { layoutName_barVolFullWidth, Dial_Tools.DisabledJson},
                { layoutName_barVolLeftIconPresent, Dial_Tools.DisabledJson},
                { layoutName_barVolRightIconPresent, Dial_Tools.DisabledJson},
                { layoutName_barVolBothIconsPresent, Dial_Tools.DisabledJson},

                { layoutName_faderTextLeftUpper, Dial_Tools.DisabledJson},
                { layoutName_faderTextLeftUpperBg, Dial_Tools.DisabledJson},
                { layoutName_faderTextLeftLower, Dial_Tools.DisabledJson},
                { layoutName_faderTextLeftLowerBg, Dial_Tools.DisabledJson},

                { layoutName_faderTextRightUpper, Dial_Tools.DisabledJson},
                { layoutName_faderTextRightUpperBg, Dial_Tools.DisabledJson},
                { layoutName_faderTextRightLower, Dial_Tools.DisabledJson},
                { layoutName_faderTextRightLowerBg, Dial_Tools.DisabledJson},
            };
        }

        /// <summary>
        /// Uses Dictionary.Add, which throws on a duplicate key, so selector item names must never
        /// match any fader item name already in result.
        /// </summary>
        private void AddDisabledSelectors(Dictionary<string, object> result)
        {
            // Get all "selector" objects and set status to disabled
            var disabledSelectors = Dial_Selector.GetDisabledSelector();

            foreach (KeyValuePair<string, object> entry in disabledSelectors)
            {
                result.Add(entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// The fader image is rendered and encoded on every Show that is not skipped, and the
        /// encoded image replaces the disabled l_fader entry; the image is disposed after encoding.
        /// </summary>
        private void AddFaderImage(Dictionary<string, object> result)
        {
            if (MyLogger.ShouldILogLevel3) { MyLogger.Log(MyLogger.MyTracingLevel.DEBUG, $"Dial_Fader:AddFaderImage [{Connection.ContextId} {ButtonPosition} start]"); }
            using (var faderImage = Dial_Fader_ImageController.GetHorizontalImage(Connection.ContextId, ButtonPosition, FaderConfiguration, this.FaderState))
            {
                string base64 = Tools.ImageToBase64(faderImage, true);
                if (MyLogger.ShouldILogLevel3) { MyLogger.Log(MyLogger.MyTracingLevel.DEBUG, $"Dial_Fader:AddFaderImage [{Connection.ContextId} {ButtonPosition} base64 done]"); }

                result[layoutName_fader] = Dial_Tools.GetImageJson(base64);
            }
            if (MyLogger.ShouldILogLevel3) { MyLogger.Log(MyLogger.MyTracingLevel.DEBUG, $"Dial_Fader:AddFaderImage [{Connection.ContextId} {ButtonPosition} end]"); }
        }

        /// <summary>
        /// Each icon is shown only when its _Show flag is set; the on or off path is chosen from
        /// the state, and the loaded image is disposed after encoding.
        /// </summary>
        private void AddIcons(Dictionary<string, object> result)
        {
            if (MyLogger.ShouldILogLevel3) { MyLogger.Log(MyLogger.MyTracingLevel.DEBUG, $"Dial_Fader:AddIcons [{Connection.ContextId} {ButtonPosition} start]"); }

            if (FaderConfiguration.LeftIcon_Show)
            {
                using (var icon_left = ImageCacheController2.ImageController.GetImage(Connection.ContextId, ButtonPosition, 
                    this.FaderState.LeftIcon_StateIsOn? FaderConfiguration.LeftIcon_OnPath:FaderConfiguration.LeftIcon_OffPath))
                {
                    result[layoutName_leftStateIcon] = Dial_Tools.GetImageJson(Tools.ImageToBase64(icon_left, true));
                }
            }

            if (FaderConfiguration.RightIcon_Show)
            {
                using (var icon_right = ImageCacheController2.ImageController.GetImage(Connection.ContextId, ButtonPosition, 
                    this.FaderState.RightIcon_StateIsOn ? FaderConfiguration.RightIcon_OnPath : FaderConfiguration.RightIcon_OffPath))
                {
                    result[layoutName_rightStateIcon] = Dial_Tools.GetImageJson(Tools.ImageToBase64(icon_right, true));
                }
            }
            if (MyLogger.ShouldILogLevel3) { MyLogger.Log(MyLogger.MyTracingLevel.DEBUG, $"Dial_Fader:AddIcons [{Connection.ContextId} {ButtonPosition} end]"); }
        }

        /// <summary>
        /// Picks the top text variant from the icon flags and narrows the text width for each icon:
        /// 200 with no icons, 155 with one icon, 110 with both (200 minus 90).
        /// </summary>
        private void AddTopText(Dictionary<string, object> result, List<LayoutObject> layoutProperties)
        {
            if (MyLogger.ShouldILogLevel3) { MyLogger.Log(MyLogger.MyTracingLevel.DEBUG, $"Dial_Fader:AddTopText [{Connection.ContextId} {ButtonPosition} start]"); }

            // Font name passed to the size fitting depends on the platform.
            var fontname = Tools.IsWindows ? "Segoe UI" : "SF Pro";


            var activeObjectName = layoutName_topTextFullWidth;
            var textWidth = 200;

            if (FaderConfiguration.LeftIcon_Show && FaderConfiguration.RightIcon_Show)
            {
                activeObjectName = layoutName_topTextBothIconsPresent;
                textWidth -= 90;
            }
            else if (FaderConfiguration.LeftIcon_Show)
            {
                activeObjectName = layoutName_topTextLeftIconPresent;
                textWidth -= 45;
            }
            else if (FaderConfiguration.RightIcon_Show)
            {
                activeObjectName = layoutName_topTextRightIconPresent;
                textWidth -= 45;
            }

            // The text rectangle comes from the chosen layout item, with the width computed above.
            var textRect = Dial_Tools.GetTextRect(activeObjectName, layoutProperties, width: textWidth);

            // determine required fontsize 
            var luminance = Dial_Tools.GetLuminance(this.FaderConfiguration.ValueColor);
            // Only the first line of ValueText is shown; if SplitLines yields no lines, the whole
            // ValueText is used instead.
            var fontInput = Tools.SplitLines(this.FaderState.ValueText);
            var firstLine = fontInput.Length > 0 ? fontInput[0] : this.FaderState.ValueText;
            // The font size is fitted to the first line and the rectangle, with size arguments 25
            // and 12 and the luminance of ValueColor.
            var requiredFontsize = Tools.GetAdjustedFontSizeForDial(this.Connection.ContextId, firstLine, textRect, 25, 12, luminance, fontname);

            // set Foreground text params
            result[activeObjectName] = Dial_Tools.GetTextJson(firstLine, this.FaderConfiguration.ValueColor, Dial_Tools.GetLuminance(this.FaderConfiguration.ValueColor), requiredFontsize);


            if (MyLogger.ShouldILogLevel3) { MyLogger.Log(MyLogger.MyTracingLevel.DEBUG, $"Dial_Fader:AddTopText [{Connection.ContextId} {ButtonPosition} end]"); }

        }
        /// <summary>
        /// Fills up to four text slots on the fader, each 100 wide, all in TitleColor over
        /// TitleBackgroundColor. A slot whose text is null, empty or whitespace keeps both its text
        /// and background item disabled.
        /// </summary>
        private void AddTextOnFader(Dictionary<string, object> result, List<LayoutObject> layoutProperties)
        {
            if (MyLogger.ShouldILogLevel3) { MyLogger.Log(MyLogger.MyTracingLevel.DEBUG, $"Dial_Fader:AddTextOnFader [{Connection.ContextId} {ButtonPosition} start]"); }

            var fontname = Tools.IsWindows ? "Segoe UI" : "SF Pro";
            // Starting font size for the fader texts, passed to the fitting together with 12, as
            // in AddTopText.
            var defaultFontsize = 22;

            double? backgroundLuminance = Dial_Tools.GetLuminance(this.FaderConfiguration.TitleColor);


            // The left upper slot passes the luminance computed once above; the other three slots
            // compute it again from the same TitleColor.
            if (!string.IsNullOrWhiteSpace(this.FaderState.fadertext_left_upper))
            {
                var textRect = Dial_Tools.GetTextRect(layoutName_faderTextLeftUpper, layoutProperties, width: 100);
                var requiredFontsize = Tools.GetAdjustedFontSizeForDial(Connection.ContextId, this.FaderState.fadertext_left_upper, textRect, defaultFontsize, 12, backgroundLuminance, fontname);
                result[layoutName_faderTextLeftUpper] = Dial_Tools.GetTextJson(this.FaderState.fadertext_left_upper, this.FaderConfiguration.TitleColor, backgroundLuminance, requiredFontsize);
                result[layoutName_faderTextLeftUpperBg] = Dial_Tools.GetTextBackgroundJson(this.FaderConfiguration.TitleBackgroundColor);
            }
            if (!string.IsNullOrWhiteSpace(this.FaderState.fadertext_left_lower))
            {
                var textRect = Dial_Tools.GetTextRect(layoutName_faderTextLeftLower, layoutProperties, width: 100);
                var requiredFontsize = Tools.GetAdjustedFontSizeForDial(Connection.ContextId, this.FaderState.fadertext_left_lower, textRect, defaultFontsize, 12, backgroundLuminance, fontname);
                result[layoutName_faderTextLeftLower] = Dial_Tools.GetTextJson(this.FaderState.fadertext_left_lower, this.FaderConfiguration.TitleColor, Dial_Tools.GetLuminance(this.FaderConfiguration.TitleColor), requiredFontsize);
                result[layoutName_faderTextLeftLowerBg] = Dial_Tools.GetTextBackgroundJson(this.FaderConfiguration.TitleBackgroundColor);
            }


            if (!string.IsNullOrWhiteSpace(this.FaderState.fadertext_right_upper))
            {
                var textRect = Dial_Tools.GetTextRect(layoutName_faderTextRightUpper, layoutProperties, width: 100);
                var requiredFontsize = Tools.GetAdjustedFontSizeForDial(Connection.ContextId, this.FaderState.fadertext_right_upper, textRect, defaultFontsize, 12, backgroundLuminance, fontname);

                result[layoutName_faderTextRightUpper] = Dial_Tools.GetTextJson(this.FaderState.fadertext_right_upper, this.FaderConfiguration.TitleColor, Dial_Tools.GetLuminance(this.FaderConfiguration.TitleColor), requiredFontsize);
                result[layoutName_faderTextRightUpperBg] = Dial_Tools.GetTextBackgroundJson(this.FaderConfiguration.TitleBackgroundColor);
            }
            if (!string.IsNullOrWhiteSpace(this.FaderState.fadertext_right_lower))
            {
                var textRect = Dial_Tools.GetTextRect(layoutName_faderTextRightLower, layoutProperties, width: 100);
                var requiredFontsize = Tools.GetAdjustedFontSizeForDial(Connection.ContextId, this.FaderState.fadertext_right_lower, textRect, defaultFontsize, 12, backgroundLuminance, fontname);

                result[layoutName_faderTextRightLower] = Dial_Tools.GetTextJson(this.FaderState.fadertext_right_lower, this.FaderConfiguration.TitleColor, Dial_Tools.GetLuminance(this.FaderConfiguration.TitleColor), requiredFontsize);
                result[layoutName_faderTextRightLowerBg] = Dial_Tools.GetTextBackgroundJson(this.FaderConfiguration.TitleBackgroundColor);
            }

            if (MyLogger.ShouldILogLevel3) { MyLogger.Log(MyLogger.MyTracingLevel.DEBUG, $"Dial_Fader:AddTextOnFader [{Connection.ContextId} {ButtonPosition} end]"); }

        }
        /// <summary>
        /// Both bars show the same BarPercent rounded to a whole number; Math.Round uses banker's
        /// rounding, so 42.5 becomes "42" and 43.5 becomes "44". The bar variant is chosen by icon
        /// flags in the same way as the top text.
        /// </summary>
        private void AddBars(Dictionary<string, object> result)
        {
            if (MyLogger.ShouldILogLevel3) { MyLogger.Log(MyLogger.MyTracingLevel.DEBUG, $"Dial_Fader:AddBars [{Connection.ContextId} {ButtonPosition} start]"); }

            if (FaderState.PanBar_Show)
            {
                var barPanJson = Dial_Tools.GetBarJson(Convert.ToInt32(Math.Round(FaderState.BarPercent)).ToString());

                if (FaderConfiguration.LeftIcon_Show && FaderConfiguration.RightIcon_Show) result[layoutName_barPanBothIconsPresent] = barPanJson;
                else if (FaderConfiguration.LeftIcon_Show) result[layoutName_barPanLeftIconPresent] = barPanJson;
                else if (FaderConfiguration.RightIcon_Show) result[layoutName_barPanRightIconPresent] = barPanJson;
                else result[layoutName_barPanFullWidth] = barPanJson;
            }
            // The pan and volume flags are checked separately, so both bars are filled when both
            // flags are set.
            if (FaderState.VolBar_Show)
            {
                var barVolJson = Dial_Tools.GetBarJson(Convert.ToInt32(Math.Round(FaderState.BarPercent)).ToString());

                if (FaderConfiguration.LeftIcon_Show && FaderConfiguration.RightIcon_Show) result[layoutName_barVolBothIconsPresent] = barVolJson;
                else if (FaderConfiguration.LeftIcon_Show) result[layoutName_barVolLeftIconPresent] = barVolJson;
                else if (FaderConfiguration.RightIcon_Show) result[layoutName_barVolRightIconPresent] = barVolJson;
                else result[layoutName_barVolFullWidth] = barVolJson;
            }
            if (MyLogger.ShouldILogLevel3) { MyLogger.Log(MyLogger.MyTracingLevel.DEBUG, $"Dial_Fader:AddBars [{Connection.ContextId} {ButtonPosition} end]"); }
        }
    }
}
