using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MBoxToPstConverter;
using Xunit;

namespace MBoxToPstConverter.Tests
{
    public class DialogTests
    {
        [Fact]
        public void SplitPstGivesAndTakesCustomSizes()
        {
            using (AdvancedSettingsForm dialog = new AdvancedSettingsForm())
            {
                // The prefix is matched regardless of case, and the getter gives it back
                // normalised.
                dialog.SplitPst = "custommb:250";
                Assert.Equal("CustomMB:250", dialog.SplitPst);
                TextBox size = TestFiles.Field<TextBox>(dialog, "txtCustomSplitMb");
                // A size under 100, or text that is not a number, reads back as "No Split".
                size.Text = "99";
                Assert.Equal("No Split", dialog.SplitPst);
                size.Text = "abc";
                Assert.Equal("No Split", dialog.SplitPst);
                // "5 GB" is one of the accepted choices. "7 GB" is not, and falls back to "No
                // Split".
                dialog.SplitPst = "5 GB";
                Assert.Equal("5 GB", dialog.SplitPst);
                dialog.SplitPst = "7 GB";
                Assert.Equal("No Split", dialog.SplitPst);
            }
        }

        [Fact]
        public void OkRefusesACustomSizeUnderOneHundredWithoutTheDemoLock()
        {
            using (AdvancedSettingsForm dialog = new AdvancedSettingsForm())
            {
                dialog.ConfigureForFormat(AdvancedSettingsForm.AdvancedFormatMode.Pst);
                dialog.SplitPst = "CustomMB:50";
                Button ok = TestFiles.Field<Button>(dialog, "btnOk");
                // PerformClick only raises Click on a visible button, so the dialog must be shown.
                dialog.Show();

                // Registered before the click, so the message box opened by OK is caught.
                var warning = TestFiles.WhenOpen<AppMessage, bool>(m => true);
                ok.PerformClick();
                Assert.True(warning());
                // Still visible means OK refused to close the dialog.
                Assert.True(dialog.Visible);

                // 100 is the smallest size OK accepts.
                TestFiles.Field<TextBox>(dialog, "txtCustomSplitMb").Text = "100";
                ok.PerformClick();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
        }

        [Fact]
        public void DemoLockDisablesPstIndexAndDuplicateOptions()
        {
            // Both states are checked. The General group stays enabled either way.
            foreach (bool demo in new[] { true, false })
            {
                using (AdvancedSettingsForm dialog = new AdvancedSettingsForm())
                {
                    dialog.IsDemoMode = demo;
                    dialog.ConfigureForFormat(AdvancedSettingsForm.AdvancedFormatMode.Pst);
                    // A control's Visible reads false while its form is hidden, so the notice
                    // needs a shown dialog.
                    dialog.Show();
                    Assert.Equal(!demo, TestFiles.Field<GroupBox>(dialog, "grpPst").Enabled);
                    Assert.Equal(!demo, TestFiles.Field<ComboBox>(dialog, "cmbSplitPst").Enabled);
                    Assert.Equal(!demo, TestFiles.Field<GroupBox>(dialog, "grpIndex").Enabled);
                    Assert.Equal(!demo, TestFiles.Field<CheckBox>(dialog, "chkRemoveDuplicates").Enabled);
                    Assert.Equal(demo, TestFiles.Field<Label>(dialog, "lblDemoNotice").Visible);
                    Assert.True(TestFiles.Field<GroupBox>(dialog, "grpGeneral").Enabled);
                    dialog.Close();
                }
            }
        }

        [Fact]
        public void RepairLevelFollowsTheCheckBoxAndTheComboBox()
        {
            using (AdvancedSettingsForm dialog = new AdvancedSettingsForm())
            {
                CheckBox repair = TestFiles.Field<CheckBox>(dialog, "chkRepairBrokenMbox");
                ComboBox level = TestFiles.Field<ComboBox>(dialog, "cmbRepairLevel");
                // A new dialog starts at Basic. Index 1 of the combo is Deep.
                Assert.Equal(RepairLevel.Basic, dialog.RepairBrokenMboxLevel);
                level.SelectedIndex = 1;
                Assert.Equal(RepairLevel.Deep, dialog.RepairBrokenMboxLevel);
                // Unticking gives None and disables the combo.
                repair.Checked = false;
                Assert.Equal(RepairLevel.None, dialog.RepairBrokenMboxLevel);
                Assert.False(level.Enabled);
                // Ticking again gives Basic, not the Deep picked earlier.
                repair.Checked = true;
                Assert.Equal(RepairLevel.Basic, dialog.RepairBrokenMboxLevel);
                // The setter also selects the matching combo entry.
                dialog.RepairBrokenMboxLevel = RepairLevel.Deep;
                Assert.Equal("Deep", level.SelectedItem);
            }
        }

        [Fact]
        public void ConfigureForFormatShowsThatFormatsGroupOnly()
        {
            using (AdvancedSettingsForm dialog = new AdvancedSettingsForm())
            {
                dialog.Show();
                string[] groups = { "grpPst", "grpMsg", "grpHtml", "grpNaming" };
                dialog.ConfigureForFormat(AdvancedSettingsForm.AdvancedFormatMode.Msg);
                // Msg shows its own group plus naming. Pst shows only its own group. Eml shows
                // naming only, and Html stays hidden for all three.
                Assert.Equal(new[] { false, true, false, true }, groups.Select(g => TestFiles.Field<GroupBox>(dialog, g).Visible));
                dialog.ConfigureForFormat(AdvancedSettingsForm.AdvancedFormatMode.Pst);
                Assert.Equal(new[] { true, false, false, false }, groups.Select(g => TestFiles.Field<GroupBox>(dialog, g).Visible));
                dialog.ConfigureForFormat(AdvancedSettingsForm.AdvancedFormatMode.Eml);
                Assert.Equal(new[] { false, false, false, true }, groups.Select(g => TestFiles.Field<GroupBox>(dialog, g).Visible));
                dialog.Close();
            }
        }

        [Fact]
        public void ApplyDialogAddsOneHeaderAndMovesUndockedControlsDown()
        {
            using (Form form = new Form())
            {
                form.Text = "Dialog";
                form.ClientSize = new Size(300, 100);
                Button button = new Button();
                button.Text = "Later";
                button.Location = new Point(10, 10);
                form.Controls.Add(button);
                Button pinned = new Button();
                pinned.Bounds = new Rectangle(10, 60, 75, 30);
                pinned.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                form.Controls.Add(pinned);

                // The second call must not add a second header.
                AppTheme.ApplyDialog(form);
                AppTheme.ApplyDialog(form);

                // The header is 40 pixels tall: 100 + 40 = 140.
                Assert.Equal(140, form.ClientSize.Height);
                Assert.Equal(50, button.Top);
                // The bottom-anchored button moves down by the same 40, from 60 to 100.
                Assert.Equal(100, pinned.Top);
                Control header = Assert.Single(form.Controls.Cast<Control>(), c => c is Panel);
                // The title is prefixed with three spaces, and SetHeaderTitle keeps that prefix.
                Assert.Equal("   Dialog", header.Controls[0].Text);
                AppTheme.SetHeaderTitle(form, "Renamed");
                Assert.Equal("   Renamed", header.Controls[0].Text);
            }
        }

        [Fact]
        public void ApplyDialogPutsTheHeaderAboveDockedBars()
        {
            using (Form form = new Form())
            {
                form.ClientSize = new Size(300, 200);
                Panel bar = new Panel();
                bar.Dock = DockStyle.Top;
                bar.Height = 30;
                bar.Controls.Add(new Button());
                form.Controls.Add(new TextBox { Multiline = true, Dock = DockStyle.Fill });
                form.Controls.Add(bar);

                AppTheme.ApplyDialog(form);
                // Layout is forced so docked positions are real before they are read. The header
                // must sit above the bar that was docked earlier.
                form.PerformLayout();

                Control header = form.Controls["appThemeHeader"];
                Assert.Equal(0, header.Top);
                Assert.Equal(header.Bottom, bar.Top);
            }
        }

        [Fact]
        public void MessageBoxButtonsAndTheirAnswers()
        {
            // Click indexes the footer buttons in the order shown. -1 presses none, and the result
            // is Cancel even for YesNo.
            var cases = new[]
            {
                new { Buttons = MessageBoxButtons.OK, Captions = "OK", Click = 0, Answer = DialogResult.OK },
                new { Buttons = MessageBoxButtons.YesNo, Captions = "Yes No", Click = 1, Answer = DialogResult.No },
                new { Buttons = MessageBoxButtons.YesNoCancel, Captions = "Yes No Cancel", Click = 0, Answer = DialogResult.Yes },
                new { Buttons = MessageBoxButtons.RetryCancel, Captions = "Retry Cancel", Click = 0, Answer = DialogResult.Retry },
                new { Buttons = MessageBoxButtons.OKCancel, Captions = "OK Cancel", Click = 1, Answer = DialogResult.Cancel },
                new { Buttons = MessageBoxButtons.YesNo, Captions = "Yes No", Click = -1, Answer = DialogResult.Cancel },
            };
            foreach (var c in cases)
            {
                var captions = TestFiles.WhenOpen<AppMessage, string>(m =>
                {
                    Control.ControlCollection buttons = TestFiles.Field<Panel>(m, "_pnlFooter").Controls;
                    string shown = string.Join(" ", buttons.Cast<Control>().Select(b => b.Text));
                    // Captions are read before the click closes the box.
                    if (c.Click >= 0) ((Button)buttons[c.Click]).PerformClick();
                    return shown;
                });
                Assert.Equal(c.Answer, AppMessage.Show("Text", "Caption", c.Buttons, MessageBoxIcon.Question));
                Assert.Equal(c.Captions, captions());
            }
        }
    }
}
