/*
 * Drives each main-window job through a `MainForm` built from a list of paths, as at startup, and
 * reads its private controls by reflection. The jobs covered are listing mbox, Maildir and .eml
 * folders, previewing, repair levels, charsets, the settings dialog and the language switch.
 * `Rows` and `Preview` read the message list and the preview pages. `TestFiles.WhenOpen` arms a
 * timer before a click that opens a modal window, and the returned function is only called after
 * that window has been closed.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MBoxToPstConverter;
using Xunit;

namespace MBoxToPstConverter.Tests
{
    /// <summary>The jobs, each through the main window as Program starts it.</summary>
    public class MainFormTests
    {
        /// <summary>
        /// Returns one pair per list row: sub-item 0 is the sender text and sub-item 1 the subject,
        /// in list order.
        /// </summary>
        private static string[][] Rows(MainForm form)
        {
            ListView list = TestFiles.Field<ListView>(form, "_lstMessages");
            return list.Items.Cast<ListViewItem>().Select(i => new[] { i.SubItems[0].Text, i.SubItems[1].Text }).ToArray();
        }

        /// <summary>Selects a row and reads the three preview pages.</summary>
        private static string[] Preview(MainForm form, int row)
        {
            // The form is shown first so that the window exists when the row is selected; the
            // three pages are then read in the order headers, body, analysis.
            form.Show();
            TestFiles.Field<ListView>(form, "_lstMessages").Items[row].Selected = true;
            return new[] { "_txtHeaders", "_txtBody", "_txtAnalysis" }.Select(f => TestFiles.Field<TextBox>(form, f).Text).ToArray();
        }

        private static ToolStripItem AdvancedSettingsItem(MainForm form)
        {
            // The settings command is the first drop-down entry of the second ribbon item, so this
            // breaks if the ribbon is reordered.
            return ((ToolStripDropDownButton)TestFiles.Field<ToolStrip>(form, "_ribbon").Items[1]).DropDownItems[0];
        }

        private static void Open(MainForm form, string path)
        {
            // `OpenPath` is private, so it is invoked by reflection; the second test calls it on a
            // path that is already loaded and reads the new rows that follow the first ones.
            typeof(MainForm).GetMethod("OpenPath", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { path });
        }

        [Fact]
        public void MboxMessagesAreListed()
        {
            // The constructor is given the mbox path, so the rows exist as soon as it returns; the
            // first sender shows a display name, so only the address is checked with `Contains`.
            using (TempDir dir = new TempDir())
            using (MainForm form = new MainForm(new[] { dir.Write("in.mbox", "From a@x\nFrom: Ann <ann@x.org>\nSubject: First\n\none\nFrom b@x\nFrom: bob@x.org\nSubject: Second\n\ntwo\n") }))
            {
                string[][] rows = Rows(form);
                Assert.Equal(2, rows.Length);
                Assert.Contains("ann@x.org", rows[0][0]);
                Assert.Equal("First", rows[0][1]);
                Assert.Equal(new[] { "bob@x.org", "Second" }, rows[1]);
            }
        }

        [Fact]
        public void MaildirMessagesAreListed()
        {
            using (TempDir dir = new TempDir())
            {
                dir.Write("box/cur/1", "From: a@x.org\nSubject: Read\n\nr\n");
                dir.Write("box/new/2", "From: b@x.org\nSubject: Unread\n\nu\n");
                // Only the folder holding `cur` and `new` is passed; the message from `cur` is
                // listed before the one from `new`.
                using (MainForm form = new MainForm(new[] { Path.Combine(dir.Path, "box") }))
                {
                    Assert.Equal(new[] { "Read", "Unread" }, Rows(form).Select(r => r[1]));
                }
            }
        }

        [Fact]
        public void EmlFolderMessagesAreListedAndOneThatFailsIsLoggedAndShownInTheLogViewer()
        {
            using (TempDir dir = new TempDir())
            {
                dir.Write("a.eml", "From: a@x.org\nSubject: Eml one\n\nbody\n");
                dir.Write("b.eml", "From: b@x.org\nSubject: Eml two\n\nbody\n");
                // An empty .eml is the one that fails to load; its full path is kept so the log
                // can be searched for it.
                string broken = dir.Write("c.eml", "");
                dir.Write("notes.txt", "From: n@x.org\nSubject: Not mail\n\n");
                // The log session starts before the form is built, because the constructor already
                // reads the folder and logs the failure.
                AppLogger.StartNewLog();
                using (MainForm form = new MainForm(new[] { dir.Path }))
                {
                    // Only the two good .eml files appear: the empty one is dropped and notes.txt
                    // is not taken as mail despite its headers.
                    Assert.Equal(new[] { "Eml one", "Eml two" }, Rows(form).Select(r => r[1]));

                    // The second menu is used and its first entry opens the log viewer; the timer
                    // is armed before the click because the viewer may run its own loop.
                    ToolStripMenuItem view = (ToolStripMenuItem)TestFiles.Field<MenuStrip>(form, "_menu").Items[1];
                    var shown = TestFiles.WhenOpen<LogViewerForm, string>(v => TestFiles.Field<TextBox>(v, "_txtLog").Text);
                    view.DropDownItems[0].PerformClick();
                    Assert.Contains("[ERROR] [Reader]", shown());
                    Assert.Contains(broken, shown());
                }
            }
        }

        [Fact]
        public void BrokenMessageIsRepairedAtBasicAndLeftAloneAtNone()
        {
            using (TempDir dir = new TempDir())
            {
                // The body line follows the headers with no blank line and there is no Subject, so
                // the default Basic repair has something to do.
                string path = dir.Write("broken.mbox", "From a@x\nFrom: a@x.org\nNo blank line before this body\n");
                using (MainForm form = new MainForm(new[] { path }))
                {
                    // At Basic the list already shows the subject that repair added, and the
                    // analysis page names the level and the action taken.
                    Assert.Equal("(no subject)", Rows(form)[0][1]);
                    string[] preview = Preview(form, 0);
                    Assert.Contains("Subject: (no subject)", preview[0]);
                    Assert.Contains("No blank line before this body", preview[1]);
                    Assert.Contains("Basic", preview[2]);
                    Assert.Contains("Missing Subject added", preview[2]);

                    // The dialog callback sets None and clicks OK, so the form receives None when
                    // the modal call returns.
                    var level = TestFiles.WhenOpen<AdvancedSettingsForm, RepairLevel>(d =>
                    {
                        d.RepairBrokenMboxLevel = RepairLevel.None;
                        TestFiles.Field<Button>(d, "btnOk").PerformClick();
                        return d.RepairBrokenMboxLevel;
                    });
                    AdvancedSettingsItem(form).PerformClick();
                    Assert.Equal(RepairLevel.None, level());

                    // Reopening the same file at None adds a second row, index 1, that has an
                    // empty subject and no repair action in its analysis.
                    Open(form, path);
                    Assert.Equal("", Rows(form)[1][1]);
                    Assert.DoesNotContain("Missing", Preview(form, 1)[2]);
                }
            }
        }

        [Fact]
        public void LatinOneSubjectAndBodyAreDecodedInTheirDeclaredCharset()
        {
            // windows-1252 is Latin-1 with the euro sign added: that one byte (0x80) tells the
            // declared charset from MimeKit's own Latin-1 fallback for the raw 8-bit subject.
            using (TempDir dir = new TempDir())
            using (MainForm form = new MainForm(new[] { dir.Write("latin.mbox", "From a@x\nFrom: a@x.org\nSubject: Caf\u00e9 \u0080 5\nMIME-Version: 1.0\nContent-Type: text/plain; charset=windows-1252\nContent-Transfer-Encoding: 8bit\n\nD\u00e9j\u00e0 vu \u0080\n") }))
            {
                // The raw byte 0x80 in the subject must come back as the euro sign (U+20AC), which
                // shows the declared windows-1252 charset was used rather than Latin-1.
                Assert.Equal("Caf\u00e9 \u20ac 5", Rows(form)[0][1]);
                Assert.Contains("D\u00e9j\u00e0 vu \u20ac", Preview(form, 0)[1]);
            }
        }

        [Fact]
        public void AdvancedSettingsOpenInDemoModeWithThePstOptionsLocked()
        {
            // An empty path list opens the window with nothing loaded.
            using (MainForm form = new MainForm(new string[0]))
            {
                // The four values are: demo mode is on, the PST group is visible but disabled, and
                // the repair level defaults to Basic.
                var state = TestFiles.WhenOpen<AdvancedSettingsForm, bool[]>(d => new[]
                {
                    d.IsDemoMode,
                    TestFiles.Field<GroupBox>(d, "grpPst").Visible,
                    TestFiles.Field<GroupBox>(d, "grpPst").Enabled,
                    d.RepairBrokenMboxLevel == RepairLevel.Basic,
                });
                AdvancedSettingsItem(form).PerformClick();
                Assert.Equal(new[] { true, true, false, true }, state());
            }
        }

        [Fact]
        public void LanguageSwitchedToGermanTranslatesANewDialog()
        {
            // The catalogue is static and tests run one at a time, so the `finally` block sets
            // English back for the tests that follow.
            Lang.Initialize();
            try
            {
                using (MainForm form = new MainForm(new string[0]))
                {
                    // The third menu holds the languages, and each item's `Tag` is its code, so
                    // `Single` requires exactly one German entry.
                    ToolStripMenuItem language = (ToolStripMenuItem)TestFiles.Field<MenuStrip>(form, "_menu").Items[2];
                    ToolStripItem german = language.DropDownItems.Cast<ToolStripItem>().Single(i => (string)i.Tag == "de");
                    // The switch shows an `AppMessage`; its last control's text is read, and the
                    // message is closed so the click can return.
                    var message = TestFiles.WhenOpen<AppMessage, string>(m => m.Controls.Cast<Control>().Last().Text);
                    german.PerformClick();
                    Assert.NotNull(message());
                    Assert.True(((ToolStripMenuItem)german).Checked);
                }
                // A dialog created after the switch, outside the main form, already has German
                // captions, so the language holds process-wide.
                using (AdvancedSettingsForm dialog = new AdvancedSettingsForm())
                {
                    Assert.Equal("Erweiterte Einstellungen", dialog.Text);
                    Assert.Equal("OK", TestFiles.Field<Button>(dialog, "btnOk").Text);
                    Assert.Equal("Abbrechen", TestFiles.Field<Button>(dialog, "btnCancel").Text);
                }
            }
            finally
            {
                Lang.SetLanguage("en");
            }
        }
    }
}
