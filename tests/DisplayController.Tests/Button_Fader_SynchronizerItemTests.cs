/*
 * Tests the fader synchronizer item's HasSameSettingsAs, HasSettingsToSave and CopySettings. The
 * Item helper builds items that differ only in the fields a test sets, so each assertion isolates
 * one field. The cases cover script-controlled upper keys, upper overrides left null, fields that
 * count only for some commands, and how copying empties the source's upper overrides.
 */
using DisplayController.Button;
using Xunit;
using Role = DisplayController.Button.Button_Fader_SynchronizerItem.eButtonRole;

namespace DisplayController.Tests
{
    public class Button_Fader_SynchronizerItemTests
    {
        /// <summary>
        /// Fixed ports and device make two items start alike. The defaults are a single role, CC,
        /// and no script.
        /// </summary>
        private static Button_Fader_SynchronizerItem Item(bool script = false, Role role = Role.Single, string command = "CC") => new()
        {
            SelectedCommand = command, MidiIn = "in", MidiOut = "out", DeviceID = "dev", IsControlledByScript = script, ButtonRole = role,
        };

        [Fact]
        public void CopySettings_MakesTheItemsShareTheirSettings()
        {
            var source = Item();
            source.SelectedDesign = "Classic";
            source.MaxValue = 127;
            source.ShowVUMeter = true;
            source.SelectedCommand_VU = "Note";
            var target = Item();
            // Checks that the source's changes really make the items differ first, so the later
            // True proves the copy did the work.
            Assert.False(target.HasSameSettingsAs(source));

            target.CopySettings(source);

            Assert.True(target.HasSameSettingsAs(source));
            // Once the settings are copied, there is nothing left to save.
            Assert.False(target.HasSettingsToSave(source));
        }

        [Fact]
        public void ScriptUpper_ComparesUpperValuesButSavesOnlyTheValueDisplay()
        {
            var item = Item(true, Role.Upper);
            var other = Item(true, Role.Upper);
            other.TextUpper = "Vox";
            Assert.False(item.HasSameSettingsAs(other));
            // TextUpper counts as a difference but not as something to save.
            Assert.False(item.HasSettingsToSave(other));

            other.TextUpper = null;
            other.ValueDisplayUpper = "-3 dB";
            Assert.False(item.HasSameSettingsAs(other));
            // ValueDisplayUpper counts both as a difference and as something to save.
            Assert.True(item.HasSettingsToSave(other));
        }

        [Fact]
        public void NullIconUpperOverride_IsSkipped()
        {
            var item = Item(true, Role.Upper);
            item.IconUpperSize = 40;
            var other = Item(true, Role.Upper);
            // The other item's IconUpperSize is null, which is skipped, so 40 against null still
            // compares equal.
            Assert.True(item.HasSameSettingsAs(other));

            other.IconUpperSize = 30;
            // Two set values, 40 and 30, do differ.
            Assert.False(item.HasSameSettingsAs(other));
        }

        [Theory]
        [InlineData("CC", false)]
        [InlineData("PitchBend", true)]
        public void Control_CountsOnlyForCommandsWithAControl(string command, bool same)
        {
            var item = Item(command: command);
            var other = Item(command: command);
            other.Control = 7;
            // Control 7 makes CC items differ but is ignored for PitchBend.
            Assert.Equal(same, item.HasSameSettingsAs(other));
            // In both cases HasSettingsToSave gives the opposite of HasSameSettingsAs.
            Assert.Equal(!same, item.HasSettingsToSave(other));
        }

        [Theory]
        [InlineData("Note", false)]
        [InlineData("CC", true)]
        public void MiddleC_CountsOnlyForNotes(string command, bool same)
        {
            var item = Item(command: command);
            var other = Item(command: command);
            other.SelectedMiddleC_VU = "C3";
            // The VU middle C counts only when the command is Note.
            Assert.Equal(same, item.HasSameSettingsAs(other));
        }

        [Fact]
        public void CopySettings_ClearsTheSourcesUpperOverrides()
        {
            var source = Item(true, Role.Upper);
            source.IconUpperSize = 30;
            source.IconUpperPositionX = 5;
            source.ValueDisplayUpper = "0 dB";
            var target = Item(true, Role.Upper);

            target.CopySettings(source);

            // The target takes the source's upper overrides.
            Assert.Equal((30, 5, "0 dB"), (target.IconUpperSize, target.IconUpperPositionX, target.ValueDisplayUpper));
            // The copy leaves the source's upper overrides null.
            Assert.Null(source.IconUpperSize);
            Assert.Null(source.IconUpperPositionX);
            Assert.Null(source.ValueDisplayUpper);
        }
    }
}
