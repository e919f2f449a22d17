/*
 * Holds one fader button's settings and decides how two setups compare. HasSameSettingsAs and
 * HasSettingsToSave both check a shared core set of fields (command, MIDI ports, device, design,
 * speed, range, colours, VU scale). Both then branch on IsControlledByScript. Script mode looks at
 * the driven value and, for the Upper role, the upper text, icon and VU value. Manual mode looks
 * at control, channel and VU-meter routing. CopySettings follows the same split and clears the
 * source's upper-role overrides once it has taken them.
 */
using BarRaider.SdTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DisplayController.Button {
	public class Button_Fader_SynchronizerItem {
		public string ID { get; set; }
		public int Row { get; set; }
		public int Column { get; set; }
		public string SelectedCommand { get; set; }
		public int Control { get; set; }
		public int Channel { get; set; }
		/// <summary>
		/// Not read by any comparison, copy or ToString here, so changing the callback never counts
		/// as a settings difference.
		/// </summary>
		public Button_Fader_Synchronizer.ItemChanged ItemChangedCallback { get; set; }
		public string Action { get; set; }
		public string DeviceID { get; set; }
		public string SelectedDesign { get; set; }
		public int Speed { get; set; }
		public int PaddingBottom { get; set; }
		public int PaddingTop { get; set; }
		public bool IsSingleHorizontal { get; set; }
		public int MinValue { get; set; }
		public int MaxValue { get; set; }
		public bool ShowVUMeter { get; set; }

		public string SelectedCommand_VU { get; set; }

		public int SelectedMidiControl_VU { get; set; }

		public int SelectedMidiChannel_VU { get; set; }

		public string SelectedMiddleC_VU { get; set; }
		public string SelectedVUScale { get; set; }
		public int VUValue { get; set; }
		public bool Handle_Colorize { get; set; }
		public bool Background_Colorize { get; set; }
		public string Handle_Color { get; set; }
		public string Background_Color { get; set; }
		public bool Handle_Shadow { get; set; }

		public string MidiIn { get; set; }
		public string MidiOut { get; set; }
		/// <summary>
		/// Defaults to Single, so only items explicitly set to Upper reach the upper-specific
		/// branches in the compare and copy methods.
		/// </summary>
		public eButtonRole ButtonRole { get; set; } = eButtonRole.Single;

		//SCRIPT
		public bool IsControlledByScript { get; set; }
		public int Value { get; set; }
		public string TextUpper { get; set; }
		public string ValueDisplayUpper { get; set; }
		public string IconUpper { get; set; }
		public int IconSize { get; set; }
		public int IconPositionX { get; set; }
		public int IconPositionY { get; set; }
		/// <summary>
		/// Nullable so an incoming item can leave these unset. HasSameSettingsAs skips each check
		/// when the other item's value is null, and CopySettings sets them back to null on the
		/// source after taking them.
		/// </summary>
		public int? IconUpperSize { get; set; }
		public int? IconUpperPositionX { get; set; }
		public int? IconUpperPositionY { get; set; }
		public string SpeedVariable { get; set; }

		/// <summary>
		/// Returns false for a null argument and on the first differing field. ID, Row, Column,
		/// padding, IsSingleHorizontal and IconSize/IconPosition are never compared, so items
		/// differing only there count as the same.
		/// </summary>
		public bool HasSameSettingsAs(Button_Fader_SynchronizerItem otherItem) {
			if (otherItem == null) return false;
			if (SelectedCommand != otherItem.SelectedCommand) return false;
			if (MidiIn != otherItem.MidiIn) return false;
			if (MidiOut != otherItem.MidiOut) return false;
			if (DeviceID != otherItem.DeviceID) return false;
			if (SelectedDesign != otherItem.SelectedDesign) return false;
			if (Speed != otherItem.Speed) return false;
			if (SpeedVariable != otherItem.SpeedVariable) return false;
			if (MinValue != otherItem.MinValue) return false;
			if (MaxValue != otherItem.MaxValue) return false;
			if (Handle_Colorize != otherItem.Handle_Colorize) return false;
			if (Handle_Color != otherItem.Handle_Color) return false;
			if (Background_Colorize != otherItem.Background_Colorize) return false;
			if (Background_Color != otherItem.Background_Color) return false;
			if (Handle_Shadow != otherItem.Handle_Shadow) return false;

			if (SelectedVUScale != otherItem.SelectedVUScale) return false;

			//only in scriptmode
			if (IsControlledByScript) {
				if (Value != otherItem.Value) return false;

				if (ButtonRole == eButtonRole.Upper) {
					if (TextUpper != otherItem.TextUpper) return false;
					if (IconUpper != otherItem.IconUpper) return false;

					if (ValueDisplayUpper != otherItem.ValueDisplayUpper) return false;

					if (VUValue != otherItem.VUValue) return false;

					// A null on the other side means no override. For example, other IconUpperSize
					// null and this one 40 skips the check and keeps the result true.
					if (otherItem.IconUpperSize != null && IconUpperSize != otherItem.IconUpperSize) return false;
					if (otherItem.IconUpperPositionX != null && IconUpperPositionX != otherItem.IconUpperPositionX) return false;
					if (otherItem.IconUpperPositionY != null && IconUpperPositionY != otherItem.IconUpperPositionY) return false;
				}

			}
			//only in manual mode
			else {
				// Control only matters for the commands HasControl accepts; for any other command
				// a differing Control is ignored.
				if (HasControl(SelectedCommand))
					if (Control != otherItem.Control) return false;
				if (Channel != otherItem.Channel) return false;

				if (ShowVUMeter != otherItem.ShowVUMeter) return false;

				if (SelectedCommand_VU != otherItem.SelectedCommand_VU) return false;
				if (SelectedMidiControl_VU != otherItem.SelectedMidiControl_VU) return false;
				if (SelectedMidiChannel_VU != otherItem.SelectedMidiChannel_VU) return false;
				// The test is on SelectedCommand, so the middle-C setting is compared only when
				// the main command is exactly "Note".
				if (IsNote(SelectedCommand))
					if (SelectedMiddleC_VU != otherItem.SelectedMiddleC_VU) return false;
			}
			return true;
		}

		//like HasSameSettingsAs but some variables are not size-impacting and thus should not trigger an update
		public bool HasSettingsToSave(Button_Fader_SynchronizerItem otherItem) {
			if (otherItem == null) return false;
			if (SelectedCommand != otherItem.SelectedCommand) return true;
			if (MidiIn != otherItem.MidiIn) return true;
			if (MidiOut != otherItem.MidiOut) return true;
			if (DeviceID != otherItem.DeviceID) return true;
			if (SelectedDesign != otherItem.SelectedDesign) return true;
			if (Speed != otherItem.Speed) return true;
			if (SpeedVariable != otherItem.SpeedVariable) return true;
			if (MinValue != otherItem.MinValue) return true;
			if (MaxValue != otherItem.MaxValue) return true;
			if (Handle_Colorize != otherItem.Handle_Colorize) return true;
			if (Handle_Color != otherItem.Handle_Color) return true;
			if (Background_Colorize != otherItem.Background_Colorize) return true;
			if (Background_Color != otherItem.Background_Color) return true;
			if (Handle_Shadow != otherItem.Handle_Shadow) return true;

			if (SelectedVUScale != otherItem.SelectedVUScale) return true;

			//only in upper
			if (IsControlledByScript) {
				// In script mode only ValueDisplayUpper can trigger a save. A change to Value,
				// TextUpper, IconUpper, VUValue or the icon overrides alone returns false.
				if (ButtonRole == eButtonRole.Upper) {
					if (ValueDisplayUpper != otherItem.ValueDisplayUpper) return true;
				}

			}
			//only in manual mode
			else {
				if (HasControl(SelectedCommand))
					if (Control != otherItem.Control) return true;
				if (Channel != otherItem.Channel) return true;

				if (ShowVUMeter != otherItem.ShowVUMeter) return true;


				if (SelectedCommand_VU != otherItem.SelectedCommand_VU) return true;
				if (SelectedMidiControl_VU != otherItem.SelectedMidiControl_VU) return true;
				if (SelectedMidiChannel_VU != otherItem.SelectedMidiChannel_VU) return true;
				if (IsNote(SelectedCommand))
					if (SelectedMiddleC_VU != otherItem.SelectedMiddleC_VU) return true;
			}
			return false;
		}

		/// <summary>
		/// Copies onto this item from otherItem and also modifies otherItem. ID, Row, Column,
		/// SelectedCommand, MidiIn, MidiOut, DeviceID, Control and Channel are never copied, so the
		/// target keeps its own identity and routing.
		/// </summary>
		public void CopySettings(Button_Fader_SynchronizerItem otherItem) {
			if (otherItem == null) return;

			//always present
			SelectedDesign = otherItem.SelectedDesign;
			Speed = otherItem.Speed;
			SpeedVariable = otherItem.SpeedVariable;
			MinValue = otherItem.MinValue;
			MaxValue = otherItem.MaxValue;
			Handle_Colorize = otherItem.Handle_Colorize;
			Handle_Color = otherItem.Handle_Color;
			Background_Colorize = otherItem.Background_Colorize;
			Background_Color = otherItem.Background_Color;
			Handle_Shadow = otherItem.Handle_Shadow;

			SelectedVUScale = otherItem.SelectedVUScale;

			//only in scriptmode
			if (IsControlledByScript) {
				Value = otherItem.Value;

				if (ButtonRole == eButtonRole.Upper) {
					TextUpper = otherItem.TextUpper;
					IconUpper = otherItem.IconUpper;
					VUValue = otherItem.VUValue;

					IconUpperSize = otherItem.IconUpperSize;
					IconUpperPositionX = otherItem.IconUpperPositionX;
					IconUpperPositionY = otherItem.IconUpperPositionY;

					ValueDisplayUpper = otherItem.ValueDisplayUpper;

					//reset
					otherItem.IconUpperSize = null;
					otherItem.IconUpperPositionX = null;
					otherItem.IconUpperPositionY = null;
					otherItem.ValueDisplayUpper = null;
				}
			}
			//only in manual mode
			else {
				// Manual mode copies the VU-meter routing, including SelectedMiddleC_VU whatever
				// the command, but not Control or Channel.
				ShowVUMeter = otherItem.ShowVUMeter;

				SelectedCommand_VU = otherItem.SelectedCommand_VU;
				SelectedMidiControl_VU = otherItem.SelectedMidiControl_VU;
				SelectedMidiChannel_VU = otherItem.SelectedMidiChannel_VU;
				SelectedMiddleC_VU = otherItem.SelectedMiddleC_VU;

			}
		}

		public bool HasControl(string command) {
			// Builds a new list on each call and matches exactly and case-sensitively, so "cc" or
			// null returns false.
			return (new List<string> { "CC", "NRPN", "Note" }).Contains(command);
		}
		public bool IsNote(string command) {
			return command == "Note";
		}


		public override string ToString() {
			// Leaves out the colour, script and upper-role text and icon fields, so two items with
			// the same string can still differ in HasSameSettingsAs.
			return $"{ID} Device({DeviceID}) Row({Row}) Column({Column}) SelectedCommand({SelectedCommand}) Channel({Channel}) Control({Control}) Value({Value}) PaddingBottom({PaddingBottom}) PaddingTop({PaddingTop}) IsSingleHorizontal({IsSingleHorizontal}) Speed({Speed}) MinValue({MinValue}) MaxValue({MaxValue}) ShowVUMeter({ShowVUMeter}) SelectedCommand_VU({SelectedCommand_VU}) Channel_VU({SelectedMidiChannel_VU}) Control_VU({SelectedMidiControl_VU}) SelectedMiddleC_VU({SelectedMiddleC_VU})  VUValue({VUValue}) MidiIn({MidiIn})  MidiOut({MidiOut}) SelectedDesign({SelectedDesign})";
		}

		public enum eButtonRole {
			Single = 0,
			Lower = 1,
			Upper = 2
		}
	}

}
