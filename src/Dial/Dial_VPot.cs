/*
 * Draws a rotary control with its value text, state icons, three title lines and pan or volume
 * bars on one dial slot of the touch strip, and pushes only the items that changed. Show compares
 * the new configuration and state with copies kept from the last call and returns early when
 * nothing (the layout path too) differs, unless forced or reset. Otherwise it sends the layout file
 * if needed, and ShowProperties builds a full item dictionary in which every item starts disabled
 * and each Add step overwrites its own item. Dial_Tools then diffs that dictionary against
 * LastResult and sends only the difference. GetThumbnail draws the same knob image as a small
 * preview without touching instance state.
 */
using BarRaider.SdTools;
using DisplayController.Dial.LayoutItems;
using ImageCacheController2;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using StreamDeckLogger;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DisplayController.Dial
{
    public class Dial_VPot: Dial_DisplayObject
    {
        /// <summary>
        /// Default layout file in the plugin folder, used whenever Show gets a blank customLayout.
        /// </summary>
        private string layout = System.IO.Path.Combine(Tools.PluginPath, "Layouts", "ts_vpot.json");
        /// <summary>
        /// Copy of the configuration that the Add steps draw from; the _lastused copy is only the
        /// baseline for Show's early-return check.
        /// </summary>
        private Dial_VPotConfigurationItem VPotConfiguration= new Dial_VPotConfigurationItem() ;
        private Dial_VPotConfigurationItem VPotConfiguration_lastused = new Dial_VPotConfigurationItem() ;

        /// <summary>
        /// Working copy of the state, set by Show before drawing so that the Add steps and
        /// AddCustomObjects read the new values.
        /// </summary>
        private Dial_VPotStateItem VPotState = new() ;
        private Dial_VPotStateItem VPotState_lastused = new() ;
        
        
        /// <summary>
        /// Each of these keys must match an item key in the layout file, because
        /// RemoveItemsNotInLayout drops result entries whose key the layout lacks.
        /// </summary>
        private const string layoutName_vpot_half                    = "l_vpot_half_size";
        private const string layoutName_vpot_full                    = "l_vpot_full_size";
        private const string layoutName_leftStateIcon                = "l_state_icon_left";
        private const string layoutName_rightStateIcon               = "l_state_icon_right";
        private const string layoutName_bar_panfullwidth             = "l_bar_pan";
        private const string layoutName_bar_volfullwidth             = "l_bar_vol";

        private const string layoutName_topTextFullWidth             = "l_toptext_full_width";
        private const string layoutName_topTextLeftIconPresent       = "l_toptext_left_icon_present";
        private const string layoutName_topTextRightIconPresent      = "l_toptext_right_icon_present";
        private const string layoutName_topTextBothIconsPresent      = "l_toptext_both_icons_present";

        private const string layoutName_textOnHalfVpot_upper         = "l_text_on_half_vpot_upper";
        private const string layoutName_textOnHalfVpot_middle        = "l_text_on_half_vpot_middle";
        private const string layoutName_textOnHalfVpot_lower         = "l_text_on_half_vpot_lower";

        private const string layoutName_textOnFullVpot_upper         = "l_text_on_full_vpot_upper";
        private const string layoutName_textOnFullVpot_middle        = "l_text_on_full_vpot_middle";
        private const string layoutName_textOnFullVpot_lower         = "l_text_on_full_vpot_lower";

        private const string layoutName_leftText                     = "l_text_beside_full_vpot";

        private List<string> defaultTextObjects = new List<string>()
        {
            layoutName_topTextFullWidth,
            layoutName_topTextBothIconsPresent,
            layoutName_topTextLeftIconPresent,
            layoutName_topTextRightIconPresent,
            layoutName_textOnHalfVpot_upper,
            layoutName_textOnHalfVpot_middle,
            layoutName_textOnHalfVpot_lower,
            layoutName_leftText,
            layoutName_textOnFullVpot_upper,
            layoutName_textOnFullVpot_middle,
            layoutName_textOnFullVpot_lower
        };

        /// <summary>
        /// Only stores the connection and the slot position; nothing is drawn until the first Show
        /// call.
        /// </summary>
        public Dial_VPot(BarRaider.SdTools.ISDConnection connection, string buttonPosition)
        {
            this.Connection = connection;
            this.ButtonPosition = buttonPosition;
            StreamDeckLogger.MyLogger.Log(TracingLevel.DEBUG, "Dial_VPot:Constructor [" + this.Connection.ContextId + " Initialized");
        }

        public static string GetThumbnail(string contextId, string buttonPosition, Dial_VPotConfigurationItem vPotConfiguration, Dial_VPotStateItem vPotState)
        {
            // The bitmap is disposed by the using block once the scaled copy has been made, so the
            // returned string doesn't depend on it.
            using (SKBitmap image = Dial2.Dial_VPot_ImageController.GetImage(contextId, buttonPosition, vPotConfiguration, vPotState))
            {
                return ImageCacheController2.ImageController.ScaleDownImage(image, 16, 16);
            }
        }

        public void Show(Dial_VPotConfigurationItem vPotConfiguration, Dial_VPotStateItem vPotState, bool force, bool resetLayout, string? customLayout, List<LayoutObject> layoutObjects)
        {
            // A blank or whitespace customLayout falls back to the default file.
            string used_layout = string.IsNullOrWhiteSpace(customLayout) ? this.layout : customLayout;
            // A custom layout is logged exactly as passed, while the default is logged by its file
            // name only.
            string used_layout_filename = string.IsNullOrWhiteSpace(customLayout) ? System.IO.Path.GetFileName(used_layout) : used_layout;


            // All five conditions must hold to skip drawing, so a different layout path,
            // force=true or resetLayout=true always redraws even with identical values.
            if (vPotConfiguration == this.VPotConfiguration_lastused &&
                this.IsStateUnchanged(vPotState,this.VPotState_lastused) &&
                used_layout == base.loaded_layout && 
                !force && !resetLayout)
            {
                return;
            }

            // Copies are taken so that later changes to the caller's objects can't change what the
            // Add steps read during this call.
            this.VPotConfiguration = vPotConfiguration with {};
            this.VPotState = vPotState with {};


            // The layout is resent when none is loaded yet, when the caller asks for a reset, or
            // when the chosen path differs from the loaded one.
            if (!base.layout_is_loaded | resetLayout | used_layout != base.loaded_layout)
            {
                MyLogger.Log(TracingLevel.DEBUG, $"Dial_VPot:Show [{this.Connection.ContextId} loading layout = ({used_layout_filename})");
                this.SendLayoutToStreamDeck(used_layout);

                // LastResult is refilled from layoutObjects right after the layout is sent, so the
                // following diff in ShowProperties compares against the new layout rather than
                // against items sent before it.
                Dial_Tools.PopulateLastResultFromLayout(this.LastResult, layoutObjects);
            }

            // Runs on every call that gets past the early return, whether or not the layout was
            // resent.
            this.ShowProperties(force, layoutObjects);

            // The baseline is only updated after drawing, so if ShowProperties throws, the next
            // call with the same values still redraws.
            this.VPotConfiguration_lastused = vPotConfiguration with {};
            this.VPotState_lastused = vPotState with {};
        }

        /// <summary>
        /// Returns true only if the records compare equal and both states hold the same
        /// CustomVariables keys, each with the same set of layout property keys and equal values.
        /// The order of the lists doesn't matter because each item is looked up by key.
        /// </summary>
        private bool IsStateUnchanged(Dial_VPotStateItem state_new, Dial_VPotStateItem state_lastused)
        {

            // Check if the object is exactly the same
            if (state_new != state_lastused)
                return false;

            // Check if object have the same number of variables
            if (state_new.CustomVariables.Count != state_lastused.CustomVariables.Count)
                return false;


            // Check if tehobjects are the same
            bool CustomVariablesExist = state_new.CustomVariables.Count == state_lastused.CustomVariables.Count &&
                     state_new.CustomVariables.All(newItem =>
                     {
                         // FirstOrDefault finds the old variable with the same key, and with
                         // duplicate keys the first one wins.
                         var lastUsedItem = state_lastused.CustomVariables.FirstOrDefault(lastItem => lastItem.Key == newItem.Key);
                         return lastUsedItem != null;
                     });
            
            // Any new key missing from the old list means the custom objects have to be redrawn.
            if (!CustomVariablesExist) 
                return false;



            // Second pass over the same keys; it compares each variable's layout properties one by
            // one.
            bool CustomVariablesmatch = state_new.CustomVariables.All(newItem =>
            {
                var lastUsedItem = state_lastused.CustomVariables.FirstOrDefault(lastItem => lastItem.Key == newItem.Key);

                if (lastUsedItem == null)
                    return false;

                List<LayoutItems.Properties.layoutProperty> newCustomLayoutProperties = newItem.LayoutProperties;
                List<LayoutItems.Properties.layoutProperty> lastUsedCustomLayoutProperties = lastUsedItem.LayoutProperties;

                // A null property list on either side counts as changed. For example, old [(size,
                // 12)] against new [(size, 14)] gives false because the values differ.
                return newCustomLayoutProperties is not null && lastUsedCustomLayoutProperties is not null &&
                newCustomLayoutProperties.Count() == lastUsedCustomLayoutProperties.Count() &&
                newCustomLayoutProperties.All(newProp =>
                {var lastUsedProp = lastUsedCustomLayoutProperties.FirstOrDefault(lastItem => lastItem.Key == newProp.Key);return lastUsedProp is not null && lastUsedProp.Value == newProp.Value;
                });
        }); return CustomVariablesmatch;
            
        }
        
        /// <summary>
        /// The new instance gets its own LastResult dictionary and its own copies of the four
        /// records, so showing on the clone doesn't change this instance's diff baseline.
        /// </summary>
        public override object Clone()
        {
            return new Dial_VPot(this.Connection, this.ButtonPosition)
            {
                LastResult = LastResult.ToDictionary(entry => entry.Key, entry => entry.Value),
                VPotConfiguration = this.VPotConfiguration with { },
                VPotConfiguration_lastused = this.VPotConfiguration_lastused with { },
                VPotState = this.VPotState with { },
                VPotState_lastused = this.VPotState_lastused with { }
            };
        }

        /// <summary>
        /// Builds every item, drops those the layout lacks, sends only the changed ones, then keeps
        /// the whole result as the next baseline.
        /// </summary>
        private void ShowProperties(bool force, List<LayoutObject>? layoutProperties = null)
        {
            
            Dictionary<string, object>? result = this.PrepareLayoutProperties(layoutProperties);
            Dial_Tools.RemoveItemsNotInLayout(result, layoutProperties);

            // Emptying LastResult makes every item count as changed, so force resends them all.
            if (force) this.LastResult = new Dictionary<string, object>();
            Dictionary<string, object> changedItems;
            // SetFeedbackAsync is only called when GetChangedJsonItems reports at least one
            // changed item; with no change nothing is sent.
            if (Dial_Tools.GetChangedJsonItems(this.Connection.ContextId, result, this.LastResult, out changedItems))
            {
                this.Connection?.SetFeedbackAsync(changedItems);
            }
            
            // LastResult is replaced even when nothing was sent, and a new dictionary is made so
            // later edits to result can't alter it.
            this.LastResult = new Dictionary<string, Object>(result);
        }

        /// <summary>
        /// The order matters: InitializeDefaultProperties must come first, because the later steps
        /// overwrite its entries by key. Any item that no step fills stays disabled, and that is
        /// how an item shown before gets hidden.
        /// </summary>
        private Dictionary<string, object> PrepareLayoutProperties(List<LayoutObject> layoutProperties)
        {
            Dictionary<string, object> result = InitializeDefaultProperties();

            // Dictionary.Add throws on a duplicate key, so the selector keys must never equal any
            // key set by InitializeDefaultProperties.
            AddDisabledSelectors(result);

            AddVPotImage(result);
            AddIcons(result);

            AddTopOrLeftText(result, layoutProperties);
            AddTextOnVpot(result, layoutProperties);

            AddBars(result);

            // Custom objects are added last, so they can replace any built-in item of the same
            // key. The pending reset list is then cleared, so each reset applies to one Show only.
            LayoutTools.AddCustomObjects(this.Connection.ContextId, result, layoutProperties, this.VPotState.CustomVariables, this.LayoutObjectsToResetAtNextShow!);
            this.LayoutObjectsToResetAtNextShow.Clear();
            return result;
        }

        /// <summary>
        /// Every built-in item starts as disabled JSON, and only the steps whose conditions hold
        /// replace their entry.
        /// </summary>
        private Dictionary<string, object> InitializeDefaultProperties()
        {
            return new Dictionary<string, object>
            {
                //reset the objects
                { layoutName_vpot_half                      , Dial_Tools.DisabledJson },
                { layoutName_vpot_full                      , Dial_Tools.DisabledJson },
                { layoutName_leftStateIcon                  , Dial_Tools.DisabledJson },
                { layoutName_rightStateIcon                 , Dial_Tools.DisabledJson },
                { layoutName_bar_panfullwidth               , Dial_Tools.DisabledJson },
                { layoutName_bar_volfullwidth               , Dial_Tools.DisabledJson },
                { layoutName_topTextFullWidth               , Dial_Tools.DisabledJson },
                { layoutName_topTextLeftIconPresent         , Dial_Tools.DisabledJson },
                { layoutName_topTextRightIconPresent        , Dial_Tools.DisabledJson },
                { layoutName_topTextBothIconsPresent        , Dial_Tools.DisabledJson },
                { layoutName_textOnHalfVpot_upper           , Dial_Tools.DisabledJson },
                { layoutName_textOnHalfVpot_middle          , Dial_Tools.DisabledJson },
                { layoutName_textOnHalfVpot_lower           , Dial_Tools.DisabledJson },
                { layoutName_textOnFullVpot_upper           , Dial_Tools.DisabledJson },
                { layoutName_textOnFullVpot_middle          , Dial_Tools.DisabledJson },
                { layoutName_textOnFullVpot_lower           , Dial_Tools.DisabledJson },
                { layoutName_leftText                       , Dial_Tools.DisabledJson }
            };
        }

        private void AddDisabledSelectors(Dictionary<string, object> result)
        {
            foreach (var disabledItem in Dial_Selector.GetDisabledSelector())
            {
                result.Add(disabledItem.Key, disabledItem.Value);
            }
        }

        /// <summary>
        /// A full knob fills the full-size item. A half knob sends only the upper half of the same
        /// image to the half-size item, and the full-size item stays disabled.
        /// </summary>
        private void AddVPotImage(Dictionary<string, object> result)
        {
            using(SKBitmap vpotImage = Dial2.Dial_VPot_ImageController.GetImage(Connection.ContextId, ButtonPosition, this.VPotConfiguration, this.VPotState))
            {
                if (this.VPotConfiguration.IsFullVPot)
                {
                    result[layoutName_vpot_full] = Dial_Tools.GetImageJson(Tools.ImageToBase64(vpotImage, true));
                }
                else
                {
                    using (SKBitmap vpotImageUpperHalf = ImageCacheController2.ImageController.GetUpperHalf(vpotImage))
                    {
                        result[layoutName_vpot_half] = Dial_Tools.GetImageJson(Tools.ImageToBase64(vpotImageUpperHalf, true));
                    }
                }
            }
        }

        /// <summary>
        /// An icon that isn't shown keeps its disabled default. When it is shown, a state of true
        /// picks the on path and any other value picks the off path.
        /// </summary>
        private void AddIcons(Dictionary<string, object> result)
        {
            if (VPotConfiguration.LeftIcon_Show)
            {
                SKBitmap leftIcon = ImageController.GetImageShared(Connection.ContextId, ButtonPosition, (VPotState.LeftIcon_StateIsOn == true ? VPotConfiguration.LeftIcon_OnPath! : VPotConfiguration.LeftIcon_OffPath!), false);
                result[layoutName_leftStateIcon] = Dial_Tools.GetImageJson(Tools.ImageToBase64(leftIcon, true));
            }

            if (VPotConfiguration.RightIcon_Show)
            {
                SKBitmap rightIcon = ImageController.GetImageShared(Connection.ContextId, ButtonPosition, (VPotState.RightIcon_StateIsOn == true ? VPotConfiguration.RightIcon_OnPath! : VPotConfiguration.RightIcon_OffPath!), false);
                result[layoutName_rightStateIcon] = Dial_Tools.GetImageJson(Tools.ImageToBase64(rightIcon, true));
            }
        }



        /// <summary>
        /// Chooses one item for the value text. A full knob uses the side item with 70 px, and a
        /// half knob uses one of four top items with 200 px by default. With a single icon the
        /// width drops to 155 (200 − 45), and with both icons it stays 200.
        /// </summary>
        private void AddTopOrLeftText(Dictionary<string, object> result, List<LayoutObject>? layoutProperties)
        {
            // Set default font
            string fontname = (Tools.IsWindows) ? "Segoe UI" : "SF Pro";

            // Determine which text object to use based on VPot configuration
            string textObjectName = layoutName_leftText;  // Default textObject name when VPot is full
            int maxwidth = 200;
            if (!VPotConfiguration.IsFullVPot)
            {
                if (VPotConfiguration.LeftIcon_Show && VPotConfiguration.RightIcon_Show)
                    textObjectName = layoutName_topTextBothIconsPresent;
                else if (VPotConfiguration.LeftIcon_Show)
                { 
                    textObjectName = layoutName_topTextLeftIconPresent;
                    maxwidth = maxwidth - 45; // Leave room for the icon
                }
                else if (VPotConfiguration.RightIcon_Show)
                {
                    textObjectName = layoutName_topTextRightIconPresent;
                    maxwidth = maxwidth - 45; // Leave room for the icon
                }
                else
                    textObjectName = layoutName_topTextFullWidth;
            }
            else
            {
                maxwidth = 70; //Text needs to be further away then the + - buttons
            }

            // Extract layout properties for the determined text object
            SKRect textRect = Dial_Tools.GetTextRect(textObjectName, layoutProperties, maxwidth, 22);

            // Make sure the string fits
            int minFontSize = (this.VPotConfiguration.IsFullVPot) ? 20 : 23;
            // The minimum is capped at the text area's height. For example, a half knob with an
            // area 18 px high gets min(23, 18) = 18.
            minFontSize = Math.Min(minFontSize, (int)textRect.Height);

            // Check luminance for font color
            double? luminance = Dial_Tools.GetLuminance(this.VPotConfiguration.ValueColor);
            // The luminance of the value colour is passed to both the font sizing and the text
            // JSON, and it may be null.
            int fontsize = Tools.GetAdjustedFontSizeForDial(Connection.ContextId, this.VPotState.ValueText, textRect, minFontSize, 12, luminance, fontname);

            JObject OutputJsonObject = Dial_Tools.GetTextJson(this.VPotState.ValueText, this.VPotConfiguration.ValueColor, luminance, fontsize);

            // Add modified text to result
            result[textObjectName] = OutputJsonObject;
        }

        /// <summary>
        /// Only one of the two groups of three title items is filled; the other group keeps its
        /// disabled defaults.
        /// </summary>
        private void AddTextOnVpot(Dictionary<string, object> result, List<LayoutObject>? layoutProperties)
        {
            if (this.VPotConfiguration.IsFullVPot)
            {
                AddTextOnFullVpot(result, layoutProperties);
            }
            else
            {
                AddTextOnHalfVpot(result, layoutProperties);
            }
        }

        /// <summary>
        /// All three lines on a full knob are drawn at one shared size, the smallest needed by any
        /// of them.
        /// </summary>
        private void AddTextOnFullVpot(Dictionary<string, object> result, List<LayoutObject>? layoutProperties)
        {
            int minFontSize = GetMinimumFontSizeForFull(layoutProperties);

            AddTitle(result, layoutName_textOnFullVpot_upper, VPotState.title_upper, minFontSize);
            AddTitle(result, layoutName_textOnFullVpot_middle, VPotState.title_middle, minFontSize);
            AddTitle(result, layoutName_textOnFullVpot_lower, VPotState.title_lower, minFontSize);
        }

        /// <summary>
        /// Works like AddTextOnFullVpot, but with the half-knob items and the wider default area
        /// from GetMinimumFontSizeForHalf.
        /// </summary>
        private void AddTextOnHalfVpot(Dictionary<string, object> result, List<LayoutObject>? layoutProperties)
        {
            int minFontSize = GetMinimumFontSizeForHalf(layoutProperties);

            AddTitle(result, layoutName_textOnHalfVpot_upper, VPotState.title_upper, minFontSize);
            AddTitle(result, layoutName_textOnHalfVpot_middle, VPotState.title_middle, minFontSize);
            AddTitle(result, layoutName_textOnHalfVpot_lower, VPotState.title_lower, minFontSize);
        }

        /// <summary>
        /// Each title is sized in its own area, and the default width is 60 px for a full knob. For
        /// example, sizes 20, 16 and 18 give 16 for all three lines.
        /// </summary>
        private int GetMinimumFontSizeForFull(List<LayoutObject>? layoutProperties)
        {
            string fontname = (Tools.IsWindows) ? "Segoe UI" : "SF Pro";
            int top     = GetFontSize(VPotState.title_upper  , Dial_Tools.GetTextRect(layoutName_textOnFullVpot_upper   , layoutProperties, 60, 20), fontname);
            int middle  = GetFontSize(VPotState.title_middle , Dial_Tools.GetTextRect(layoutName_textOnFullVpot_middle  , layoutProperties, 60, 20), fontname);
            int bottom  = GetFontSize(VPotState.title_lower  , Dial_Tools.GetTextRect(layoutName_textOnFullVpot_lower   , layoutProperties, 60, 20), fontname);

            return Math.Min(Math.Min(top, middle), bottom);
        }

        /// <summary>
        /// Works like GetMinimumFontSizeForFull, but the default width is 76 px.
        /// </summary>
        private int GetMinimumFontSizeForHalf(List<LayoutObject>? layoutProperties)
        {
            string fontname = (Tools.IsWindows) ? "Segoe UI" : "SF Pro";
            int top     = GetFontSize(VPotState.title_upper  , Dial_Tools.GetTextRect(layoutName_textOnHalfVpot_upper   , layoutProperties, 76, 20), fontname);
            int middle  = GetFontSize(VPotState.title_middle , Dial_Tools.GetTextRect(layoutName_textOnHalfVpot_middle  , layoutProperties, 76, 20), fontname);
            int bottom  = GetFontSize(VPotState.title_lower  , Dial_Tools.GetTextRect(layoutName_textOnHalfVpot_lower   , layoutProperties, 76, 20), fontname);

            return Math.Min(Math.Min(top, middle), bottom);
        }

        private int GetFontSize(string text, SKRect rectangle,string fontName)
        {
            // The size is capped at 20 and at the area height, so an area 14 px high gives at most
            // 14.
            int minFontSize = Math.Min(20, (int)rectangle.Height);

            // A blank title returns just that cap, so an empty line never lowers the shared size
            // below it.
            return string.IsNullOrWhiteSpace(text) ? minFontSize : Tools.GetAdjustedFontSizeForDial(Connection.ContextId, text, rectangle, minFontSize, 12,fontName:fontName);
        }

        private void AddTitle(Dictionary<string, object> result, string key, string text, int fontsize)
        {
            // A blank title adds nothing, so its item keeps the disabled default and disappears
            // from the dial.
            if (!string.IsNullOrWhiteSpace(text))
            {
                result[key] = Dial_Tools.GetTextJson(text, this.VPotConfiguration.TitleColor, Dial_Tools.GetLuminance(this.VPotConfiguration.TitleColor), fontsize);
            }
        }

        /// <summary>
        /// Both bars read the same BarPercent, so when both flags are set they show the same value.
        /// </summary>
        private void AddBars(Dictionary<string, Object> result)
        {

            if(this.VPotState.PanBar_Show)
            {
                // The value is rounded before it is sent as a string. Math.Round rounds a midpoint
                // to the even number, so 48.5 gives 48 and 49.5 gives 50.
                result[layoutName_bar_panfullwidth] = Dial_Tools.GetBarJson(Convert.ToInt32(Math.Round(VPotState.BarPercent)).ToString());
            }

            if(this.VPotState.VolBar_Show)
            {
                result[layoutName_bar_volfullwidth] = Dial_Tools.GetBarJson(Convert.ToInt32(Math.Round(VPotState.BarPercent)).ToString());
            }

        }
    }
}
