/*
 * Turns the current bar configuration and state into a dictionary of layout item values and pushes
 * it to a dial's touch display. Show returns early when configuration, state and layout are
 * unchanged and no update or reset is asked, and sends the layout only when needed. It then builds
 * every item from a disabled default, lets bars, icons, value text, title and custom objects
 * overwrite their entries, and sends only entries that differ from LastResult. The *_lastused
 * copies and LastResult carry state between calls, so each instance keeps its own change history.
 */
using BarRaider.SdTools;
using DisplayController.Dial.LayoutItems;
using ImageCacheController2;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using StreamDeckLogger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DisplayController.Dial
{
    public class Dial_Bar : Dial_DisplayObject, ICloneable
    {
        #region layout and item names
        /// <summary>
        /// Item keys in the feedback dictionary; the four top-text names let the title move to a
        /// narrower item depending on which state icons are shown.
        /// </summary>
        private const string layoutName_barMainPan = "l_bar_main_pan";
        private const string layoutName_barMainVol = "l_bar_main_vol";
        private const string layoutName_barSecondaryPan = "l_bar_secondary_pan";
        private const string layoutName_barSecondaryVol = "l_bar_secondary_vol";
        private const string layoutName_leftStateIcon = "l_state_icon_left";
        private const string layoutName_rightStateIcon = "l_state_icon_right";

        private const string layoutName_topTextFullWidth = "l_toptext_full_width";
        private const string layoutName_topTextLeftIconPresent = "l_toptext_left_icon_present";
        private const string layoutName_topTextRightIconPresent = "l_toptext_right_icon_present";
        private const string layoutName_topTextBothIconsPresent = "l_toptext_both_icons_present";

        private const string layoutName_textRow2 = "l_row2text_below_toptext";

        #endregion

        /// <summary>
        /// Default layout file, used whenever Show gets a blank customLayout.
        /// </summary>
        private string layout = Path.Combine(Tools.PluginPath, "Layouts", "ts_bar.json");
        /// <summary>
        /// Current configuration read by AddIcons, AddRow2Text and AddTopText; the _lastused copy
        /// is only compared in Show to skip unchanged updates.
        /// </summary>
        private Dial_BarConfigurationItem BarConfiguration = new();
        private Dial_BarConfigurationItem BarConfiguration_lastused = new();

        /// <summary>
        /// Current state read by the builders; BarState_lastused is set only after a completed
        /// Show, so a call that returns early leaves it untouched.
        /// </summary>
        private Dial_BarStateItem BarState = new();
        private Dial_BarStateItem BarState_lastused = new();

        private List<string> defaultTextObjects = new() { layoutName_topTextFullWidth, layoutName_topTextLeftIconPresent, layoutName_topTextRightIconPresent, layoutName_topTextBothIconsPresent, layoutName_textRow2 };
        public Dial_Bar(ISDConnection connection, string buttonPosition)
        {
            Connection = connection;
            ButtonPosition = buttonPosition;
            MyLogger.Log(TracingLevel.DEBUG, $"Dial_Bar:Constructor [{Connection.ContextId} Initialized");
        }

        public void Show(Dial_BarConfigurationItem barConfiguration, Dial_BarStateItem barStateItem, bool force, bool resetLayout, string customLayout, List<LayoutObject> layoutObjects)
        {
            // A blank customLayout falls back to the default layout path.
            var currentLayout = string.IsNullOrWhiteSpace(customLayout) ? layout : customLayout;
            // The log shows only the default layout's file name but a custom layout as passed. The
            // early return below compares configuration by record equality and state through
            // IsStateUnchanged, and is skipped when force or resetLayout is set.
            var currentLayoutFileName = string.IsNullOrWhiteSpace(customLayout) ? Path.GetFileName(currentLayout) : currentLayout;

            //nothing changed & layout not changed & no forced update or reset? do nothing!
            if (barConfiguration == BarConfiguration_lastused && IsStateUnchanged(barStateItem, BarState_lastused) && currentLayout == loaded_layout && !force && !resetLayout)
                return;

            //save passed sate
            BarConfiguration = barConfiguration with { };
            // Stored before building because the Add* methods read these fields, not the
            // parameters.
            BarState = barStateItem with { };

            //layout changed? then send new layout
            if (!layout_is_loaded || resetLayout || currentLayout != loaded_layout)
            {
                MyLogger.Log(TracingLevel.DEBUG, $"Dial_Bar:Show [{Connection.ContextId} loading layout = ({currentLayoutFileName})");
                SendLayoutToStreamDeck(currentLayout);
                // After a new layout is sent, LastResult is refreshed from layoutObjects so the
                // diff in ShowProperties starts from the new layout.
                Dial_Tools.PopulateLastResultFromLayout(LastResult, layoutObjects);
            }

            //show!
            ShowProperties(force, layoutObjects);

            // Recorded only after ShowProperties, for the early-return check on the next call.
            BarConfiguration_lastused = barConfiguration with { };
            BarState_lastused = barStateItem with { };
        }

        /// <summary>
        /// Returns true only when the record fields match and both CustomVariables collections hold
        /// the same keys, each with the same LayoutProperties keys and values; any difference
        /// counts as changed.
        /// </summary>
        private bool IsStateUnchanged(Dial_BarStateItem state_new, Dial_BarStateItem state_lastused)
        {
            // Record equality is checked first; the CustomVariables checks below compare contents
            // item by item.
            if (state_new != state_lastused) return false;

            // Different counts mean a variable was added or removed.
            if (state_new.CustomVariables.Count != state_lastused.CustomVariables.Count) return false;

            // has the overall set of variables changed? if yes, refresh!
            bool sameKeySet = (state_new.CustomVariables.Count == state_lastused.CustomVariables.Count) && state_new.CustomVariables.All(newItem => state_lastused.CustomVariables.FirstOrDefault(lastItem => lastItem.Key == newItem.Key) != null);
            if (!sameKeySet) return false;

            // each individual variable changed? if yes, refresh!
            bool sameVariableValue = state_new.CustomVariables.All(newItem =>
            {
                // With duplicate keys, FirstOrDefault matches each new item to the first old item
                // with that key.
                var lastUsedItem = state_lastused.CustomVariables.FirstOrDefault(lastItem => lastItem.Key == newItem.Key);
                if (lastUsedItem == null)
                    return false;

                var newCustomLayoutProperties = newItem.LayoutProperties;
                var lastUsedCustomLayoutProperties = lastUsedItem.LayoutProperties;

                // Missing properties on either side, even on both, count as a change and force a
                // refresh.
                if (newCustomLayoutProperties == null || lastUsedCustomLayoutProperties == null)
                    return false;

                // Example: old {a=1, b=2} and new {a=1, b=3} have equal counts but b differs, so
                // this returns false.
                return newCustomLayoutProperties.Count() == lastUsedCustomLayoutProperties.Count() &&
                newCustomLayoutProperties.All(newProp =>
                {
                    var sameProp = lastUsedCustomLayoutProperties.FirstOrDefault(lastItem => lastItem.Key == newProp.Key);
                    return (sameProp != null && sameProp.Value == newProp.Value);
                });
            });

            return sameVariableValue;
        }

        /// <summary>
        /// The clone gets its own LastResult dictionary, so diffs and sends made through the clone
        /// don't alter this instance's change tracking; the state and configuration records are
        /// copied with with-expressions.
        /// </summary>
        public override object Clone()
        {
            return new Dial_Bar(Connection, ButtonPosition)
            {
                LastResult = LastResult.ToDictionary(entry => entry.Key,
                                               entry => entry.Value),
                layout = layout,

                BarConfiguration = BarConfiguration with { },
                BarConfiguration_lastused = BarConfiguration_lastused with { },

                BarState = BarState with { },
                BarState_lastused = BarState_lastused with { }
            };
        }

        /// <summary>
        /// Sends only entries that GetChangedJsonItems reports as different from LastResult, then
        /// replaces LastResult with a copy of the full new result so the next call diffs against
        /// what was just built.
        /// </summary>
        private void ShowProperties(bool force, List<LayoutObject> layoutProperties)
        {
            var result = PrepareLayoutProperties(layoutProperties);

            Dial_Tools.RemoveItemsNotInLayout(result, layoutProperties);

            // Emptying LastResult makes every item count as changed, so force resends them all.
            if (force) LastResult = new Dictionary<string, object>();
            // Nothing is sent when no item differs from LastResult.
            if (Dial_Tools.GetChangedJsonItems(Connection.ContextId, result, LastResult, out var changedJsonItems))
            {
                Connection?.SetFeedbackAsync(changedJsonItems);
            }

            //save state
            LastResult = new Dictionary<string, object>(result);
        }

        /// <summary>
        /// Order matters: every standard item starts disabled, each builder then overwrites only
        /// the items it enables, and custom objects are added last.
        /// </summary>
        private Dictionary<string, object> PrepareLayoutProperties(List<LayoutObject> layoutProperties)
        {
            Dictionary<string, object> result = InitializeDefaultProperties();

            // Add requires selector keys to differ from the bar item names; a duplicate key throws
            // ArgumentException.
            AddDisabledSelectors(result);
            AddMainBars(result);
            AddIcons(result);
            AddRow2Text(result, layoutProperties);
            AddTopText(result, layoutProperties);
            LayoutTools.AddCustomObjects(Connection.ContextId, result, layoutProperties, BarState.CustomVariables, LayoutObjectsToResetAtNextShow);
            // Cleared after use so the requested resets apply to one Show only.
            LayoutObjectsToResetAtNextShow.Clear();
            return result;
        }

        /// <summary>
        /// Every standard item starts disabled, so anything not re-enabled later, such as an unused
        /// top-text variant or a hidden icon, is sent disabled.
        /// </summary>
        private Dictionary<string, object> InitializeDefaultProperties()
        {
            return new Dictionary<string, object>
            {
                { layoutName_leftStateIcon, Dial_Tools.DisabledJson },
                { layoutName_rightStateIcon, Dial_Tools.DisabledJson },
                { layoutName_textRow2, Dial_Tools.DisabledJson },
                { layoutName_barSecondaryPan, Dial_Tools.DisabledJson },
                { layoutName_barSecondaryVol, Dial_Tools.DisabledJson },
                { layoutName_topTextFullWidth, Dial_Tools.DisabledJson },
                { layoutName_topTextLeftIconPresent, Dial_Tools.DisabledJson },
                { layoutName_topTextRightIconPresent, Dial_Tools.DisabledJson },
                { layoutName_topTextBothIconsPresent, Dial_Tools.DisabledJson },
                { layoutName_barMainVol, Dial_Tools.DisabledJson },
                { layoutName_barMainPan, Dial_Tools.DisabledJson }
            };
        }

        private void AddDisabledSelectors(Dictionary<string, object> result)
        {
            foreach (var kvp in Dial_Selector.GetDisabledSelector())
            {
                result.Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Percentages are rounded with Math.Round's default to-even rule, e.g. 42.5 becomes 42 and
        /// 43.5 becomes 44, then sent as text. The main and main-pan bars share MainBarPercent;
        /// both secondary bars share SubBarPercent.
        /// </summary>
        private void AddMainBars(Dictionary<string, object> result)
        {
            if (BarState.MainBar_Show)
            {
                result[layoutName_barMainVol] = Dial_Tools.GetBarJson(Convert.ToInt32(Math.Round(BarState.MainBarPercent)).ToString());
            }

            if (BarState.MainPanBar_Show)
            {
                result[layoutName_barMainPan] = Dial_Tools.GetBarJson(Convert.ToInt32(Math.Round(BarState.MainBarPercent)).ToString());
            }

            if (BarState.PanBar_Show)
            {
                result[layoutName_barSecondaryPan] = Dial_Tools.GetBarJson(Convert.ToInt32(Math.Round(BarState.SubBarPercent)).ToString());
            }

            if (BarState.VolBar_Show)
            {
                result[layoutName_barSecondaryVol] = Dial_Tools.GetBarJson(Convert.ToInt32(Math.Round(BarState.SubBarPercent)).ToString());
            }
        }

        /// <summary>
        /// Each shown icon uses its On path when its state is on, otherwise its Off path, and is
        /// encoded to base64; the bitmap is disposed once encoded. A hidden icon keeps its disabled
        /// default.
        /// </summary>
        private void AddIcons(Dictionary<string, object> result)
        {
            if (BarConfiguration.LeftIcon_Show)
            {
                var imageToProcess = BarState.LeftIcon_StateIsOn ? BarConfiguration.LeftIcon_OnPath : BarConfiguration.LeftIcon_OffPath;
                using (var bitmap = ImageController.GetImage(Connection.ContextId, this.ButtonPosition, imageToProcess, false))
                {
                    result[layoutName_leftStateIcon] = Dial_Tools.GetImageJson(Tools.ImageToBase64(bitmap, true));
                }
            }

            if (BarConfiguration.RightIcon_Show)
            {
                var imageToProcess = BarState.RightIcon_StateIsOn ? BarConfiguration.RightIcon_OnPath : BarConfiguration.RightIcon_OffPath;
                using (var bitmap = ImageController.GetImage(Connection.ContextId, this.ButtonPosition, imageToProcess, false))
                {
                    result[layoutName_rightStateIcon] = Dial_Tools.GetImageJson(Tools.ImageToBase64(bitmap, true));
                }
            }
        }

        /// <summary>
        /// Always sets the value row, even when ValueText is empty; the font size is adjusted
        /// against the row rect, limited to 115 by 22, using Segoe UI on Windows and SF Pro
        /// elsewhere.
        /// </summary>
        private void AddRow2Text(Dictionary<string, object> result, List<LayoutObject> layoutProperties)
        {
            var fontname = Tools.IsWindows ? "Segoe UI" : "SF Pro";
            var textrow2Rect = Dial_Tools.GetTextRect(layoutName_textRow2, layoutProperties, maxwidth: 115, maxheight: 22);
            var luminance2 = Dial_Tools.GetLuminance(BarConfiguration.ValueColor);
            var adjFontSize2 = Tools.GetAdjustedFontSizeForDial(Connection.ContextId, BarState.ValueText, textrow2Rect, 22, 10, luminance2, fontname);

            result[layoutName_textRow2] = Dial_Tools.GetTextJson(BarState.ValueText, BarConfiguration.ValueColor, luminance2, adjFontSize2);
        }

        private void AddTopText(Dictionary<string, object> result, List<LayoutObject> layoutProperties)
        {
            // A blank or whitespace title leaves all four top-text variants disabled.
            if (!string.IsNullOrWhiteSpace(BarState.title))
            {
                var fontname = Tools.IsWindows ? "Segoe UI" : "SF Pro";
                var luminance1 = Dial_Tools.GetLuminance(BarConfiguration.TitleColor);

                string toptextLayoutname = layoutName_topTextFullWidth;
                // Width available to the title: 200 with no icons, 155 with one icon (200 - 45),
                // 110 with both (200 - 90); the matching layout variant is picked at the same
                // time.
                int textWidth = 200;
                if (BarConfiguration.LeftIcon_Show && BarConfiguration.RightIcon_Show)
                {
                    toptextLayoutname = layoutName_topTextBothIconsPresent;
                    textWidth = textWidth - 90;
                }
                else if (BarConfiguration.LeftIcon_Show)
                {
                    toptextLayoutname = layoutName_topTextLeftIconPresent;
                    textWidth = textWidth - 45;
                }
                else if (BarConfiguration.RightIcon_Show)
                {
                    toptextLayoutname = layoutName_topTextRightIconPresent;
                    textWidth = textWidth - 45;
                }

                var toptextRect = Dial_Tools.GetTextRect(toptextLayoutname, layoutProperties, maxwidth: textWidth, maxheight: 25);
                var adjFontSize = Tools.GetAdjustedFontSizeForDial(Connection.ContextId, BarState.title, toptextRect, 25, 10, luminance1, fontname);

                result[toptextLayoutname] = Dial_Tools.GetTextJson(BarState.title, BarConfiguration.TitleColor, luminance1, adjFontSize);
            }
        }
    }
}
