using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using MBoxToPstConverter;
using Xunit;

namespace MBoxToPstConverter.Tests
{
    public class LoggingTests
    {
        private static string NewSession()
        {
            // Session tokens have millisecond precision; a pause keeps two sessions apart.
            Thread.Sleep(20);
            AppLogger.StartNewLog();
            // A fresh marker per test keeps text from earlier sessions from matching.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Info, Warning and Debug are dropped. An exception is written as its type and message.
        /// </summary>
        [Fact]
        public void OnlyErrorAndFatalReachTheFile()
        {
            string marker = NewSession();
            AppLogger.Info(LogModule.Reader, "info " + marker);
            AppLogger.Warning(LogModule.Reader, "warning " + marker);
            AppLogger.Debug(LogModule.Reader, "debug " + marker);
            AppLogger.Error(LogModule.Reader, "error " + marker, null);
            AppLogger.Fatal(LogModule.UI, "fatal " + marker, new InvalidOperationException("inner"));

            string text = File.ReadAllText(AppLogger.LogPath);
            Assert.Contains("[ERROR] [Reader]", text);
            Assert.Contains("error " + marker, text);
            Assert.Contains("[FATAL] [UI]", text);
            Assert.Contains("System.InvalidOperationException: inner", text);
            Assert.DoesNotContain("info " + marker, text);
            Assert.DoesNotContain("warning " + marker, text);
            Assert.DoesNotContain("debug " + marker, text);
        }

        /// <summary>
        /// Only the current and the previous session survive a new session.
        /// </summary>
        [Fact]
        public void NewSessionKeepsThePreviousOneAndDeletesOlder()
        {
            string oldest = NewSession();
            AppLogger.Error("General", oldest, null);
            string previous = NewSession();
            AppLogger.Error("General", previous, null);
            string current = NewSession();
            AppLogger.Error("General", current, null);

            Assert.Contains(current, AppLogger.GetCurrentSessionText());
            Assert.DoesNotContain(previous, AppLogger.GetCurrentSessionText());
            Assert.Contains(previous, AppLogger.GetPreviousSessionText());
            Assert.DoesNotContain(current, AppLogger.GetPreviousSessionText());
            Assert.DoesNotContain(oldest, AppLogger.GetAllText());
            // One part file each for the two surviving sessions.
            Assert.Equal(2, Directory.GetFiles(AppLogger.LogsDirectory, "session_*_part_*.log").Length);
        }

        [Fact]
        public void PartOverTenMegabytesRollsOverToTheNextPart()
        {
            string marker = NewSession();
            string first = AppLogger.LogPath;
            // 10 × 1024 × 1024 − 10 = 10,485,750 bytes, so the next entry pushes the part past the
            // limit.
            using (FileStream fs = new FileStream(first, FileMode.Open)) fs.SetLength(10L * 1024 * 1024 - 10);

            AppLogger.Error("General", marker, null);

            // Parts are numbered with three digits, and the session stem stays the same.
            Assert.EndsWith("_part_002.log", AppLogger.LogPath);
            Assert.Equal(first.Replace("_part_001.log", "_part_002.log"), AppLogger.LogPath);
            Assert.Contains(marker, File.ReadAllText(AppLogger.LogPath));
        }

        [Fact]
        public void ClearAllLogsLeavesOneFreshSession()
        {
            string marker = NewSession();
            AppLogger.Error("General", marker, null);
            NewSession();

            AppLogger.ClearAllLogs();

            string[] files = Directory.GetFiles(AppLogger.LogsDirectory, "session_*_part_*.log");
            Assert.Equal(AppLogger.LogPath, Assert.Single(files));
            // After a clear, the one remaining file is the current log and it is empty.
            Assert.Equal(string.Empty, File.ReadAllText(files[0]));
        }

        [Fact]
        public void LogViewerFiltersByLevelErrorsTypeAndSearch()
        {
            // Cleared first so only these three entries are filtered.
            AppLogger.ClearAllLogs();
            AppLogger.Error(LogModule.Reader, "reader could not open the mailbox", new IOException("locked"));
            AppLogger.Error(LogModule.Converter, "converter stopped", null);
            AppLogger.Fatal(LogModule.UI, "repair crashed on a corrupt needle", null);

            using (LogViewerForm viewer = new LogViewerForm())
            {
                TextBox log = TestFiles.Field<TextBox>(viewer, "_txtLog");
                ComboBox level = TestFiles.Field<ComboBox>(viewer, "_cmbLevel");
                ComboBox type = TestFiles.Field<ComboBox>(viewer, "_cmbLogType");
                CheckBox onlyErrors = TestFiles.Field<CheckBox>(viewer, "_chkOnlyErrors");
                TextBox search = TestFiles.Field<TextBox>(viewer, "_txtSearch");
                Assert.Contains("System.IO.IOException: locked", log.Text);

                // All three entries are Error or Fatal, so the errors-only filter keeps them all.
                onlyErrors.Checked = true;
                Assert.Equal(3, Lines(log.Text));
                onlyErrors.Checked = false;

                // Index 2 keeps only the Fatal entry.
                level.SelectedIndex = 2;
                Assert.Contains("repair crashed", log.Text);
                Assert.Equal(1, Lines(log.Text));
                level.SelectedIndex = 0;

                // Type indices 1, 3 and 4 select Reader, Converter and UI.
                type.SelectedIndex = 1;
                Assert.Contains("[Reader]", log.Text);
                Assert.Equal(1, Lines(log.Text));
                type.SelectedIndex = 3;
                Assert.Contains("converter stopped", log.Text);
                Assert.Equal(1, Lines(log.Text));
                type.SelectedIndex = 4;
                Assert.Contains("repair crashed", log.Text);
                Assert.Equal(1, Lines(log.Text));
                type.SelectedIndex = 0;

                // Search ignores case.
                search.Text = "NEEDLE";
                Assert.Equal(1, Lines(log.Text));
                search.Text = "no such words";
                // Text shown when entries exist but none match the filter.
                Assert.Equal("No logs matched the current filter.", log.Text);

                // Text shown when the chosen session has no log content, which differs from the
                // no-match message.
                TestFiles.Field<ComboBox>(viewer, "_cmbSession").SelectedIndex = 2;
                Assert.Equal("No log content available yet.", log.Text);
            }
        }

        private static int Lines(string text)
        {
            // Counts non-empty lines only.
            return text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length;
        }
    }
}
