/*
 * Shows the application's saved log text in a read-only box and lets the user narrow it by
 * session, level, type and search text. The constructor builds the controls, translates their
 * captions, applies the theme and then loads the log. LoadLog fetches the raw text for the chosen
 * session into _allLogText, then hands off to ApplyFilter. ApplyFilter re-filters that cached text
 * line by line whenever a filter control changes, so only a session change or Refresh re-reads the
 * logs. Copy and Export act on whatever the box currently shows, which is the filtered view or a
 * status message.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MBoxToPstConverter
{
    public class LogViewerForm : Form
    {
        private TextBox _txtLog;
        private Panel _topBar;
        private ComboBox _cmbSession;
        private ComboBox _cmbLevel;
        private ComboBox _cmbLogType;
        private TextBox _txtSearch;
        private CheckBox _chkOnlyErrors;
        private Button _btnRefresh;
        private Button _btnClear;
        private Button _btnCopy;
        private Button _btnExport;
        private Button _btnOpenFolder;
        private Button _btnClose;
        private Label _lblTip;
        private Label _lblSession;
        private Label _lblLevel;
        private Label _lblType;
        private Label _lblSearch;
        /// <summary>
        /// Unfiltered text of the chosen session; only LoadLog replaces it, and ApplyFilter reads
        /// it on every filter change.
        /// </summary>
        private string _allLogText = string.Empty;

        public LogViewerForm()
        {
            InitializeComponent();
            ApplyUiLanguage();
            AppTheme.ApplyDialog(this);
            AppTheme.SetHeaderTitle(this, this.Text);
            LoadLog();
        }

        /// <summary>
        /// Captions are re-set after InitializeComponent has given them English defaults, and any
        /// failure is swallowed so a bad translation cannot stop the form from opening.
        /// </summary>
        private void ApplyUiLanguage()
        {
            try
            {
                Text = Lang.T("Log Viewer");
                if (_lblSession != null) _lblSession.Text = Lang.T("Session");
                if (_lblLevel != null) _lblLevel.Text = Lang.T("Level");
                if (_lblType != null) _lblType.Text = Lang.T("Type");
                if (_lblSearch != null) _lblSearch.Text = Lang.T("Search");
                if (_chkOnlyErrors != null) _chkOnlyErrors.Text = Lang.T("Only Errors");
                if (_btnRefresh != null) _btnRefresh.Text = Lang.T("Refresh");
                if (_btnClear != null) _btnClear.Text = Lang.T("Clear Logs");
                if (_btnCopy != null) _btnCopy.Text = Lang.T("Copy");
                if (_btnExport != null) _btnExport.Text = Lang.T("Export");
                if (_btnOpenFolder != null) _btnOpenFolder.Text = Lang.T("Open Folder");
                if (_btnClose != null) _btnClose.Text = Lang.T("Close");
                if (_lblTip != null) _lblTip.Text = Lang.T("Lines include [Module] tags such as [Reader], [Converter], and [Parser].");

                // Translate combobox items preserving selection index
                int idx;
                // Replacing an item can disturb the selection, so the index is saved first and
                // restored afterwards, with -1 mapped to the first item; the count checks keep the
                // fixed item positions from going out of range.
                if (_cmbSession != null && _cmbSession.Items.Count >= 3)
                {
                    idx = _cmbSession.SelectedIndex;
                    _cmbSession.Items[0] = Lang.T("Both");
                    _cmbSession.Items[1] = Lang.T("Current");
                    _cmbSession.Items[2] = Lang.T("Previous");
                    _cmbSession.SelectedIndex = idx < 0 ? 0 : idx;
                }
                // Only "All" is translated; the "ERROR" and "FATAL" items stay as-is because
                // ApplyFilter matches those exact tags by index.
                if (_cmbLevel != null && _cmbLevel.Items.Count >= 1)
                {
                    idx = _cmbLevel.SelectedIndex;
                    _cmbLevel.Items[0] = Lang.T("All");
                    _cmbLevel.SelectedIndex = idx < 0 ? 0 : idx;
                }
                if (_cmbLogType != null && _cmbLogType.Items.Count >= 5)
                {
                    idx = _cmbLogType.SelectedIndex;
                    _cmbLogType.Items[0] = Lang.T("All Logs");
                    _cmbLogType.Items[1] = Lang.T("Browse Form Logs");
                    _cmbLogType.Items[2] = Lang.T("Main Preview Logs");
                    _cmbLogType.Items[3] = Lang.T("Conversion Logs");
                    _cmbLogType.Items[4] = Lang.T("Corruption/Repair Logs");
                    _cmbLogType.SelectedIndex = idx < 0 ? 0 : idx;
                }
            }
            catch { }
        }

        /// <summary>
        /// Each combo gets SelectedIndex = 0 before its SelectedIndexChanged handler is attached,
        /// so building the form triggers no LoadLog or ApplyFilter. The Close button's starting
        /// position comes from the form's ClientSize, and the Resize handler later keeps it 12 px
        /// from the top bar's right edge. Export suggests a timestamped .log name, writes the shown
        /// text as UTF-8 and reports any write error. Clear Logs asks first, then reloads so the
        /// box reflects the emptied logs.
        /// </summary>
        private void InitializeComponent()
        {
            Text = "Log Viewer";
            Width = 1030;
            Height = 650;
            StartPosition = FormStartPosition.CenterParent;

            _topBar = new Panel();
            _topBar.Dock = DockStyle.Top;
            _topBar.Height = 84;
            _topBar.BackColor = Color.FromArgb(248, 248, 248);

            _lblSession = new Label();
            _lblSession.Text = "Session";
            _lblSession.AutoSize = true;
            _lblSession.Location = new Point(12, 14);

            _cmbSession = new ComboBox();
            _cmbSession.DropDownStyle = ComboBoxStyle.DropDownList;
            _cmbSession.FlatStyle = FlatStyle.Flat;
            _cmbSession.Font = new Font("Segoe UI", 9F);
            _cmbSession.Items.AddRange(new object[] { "Both", "Current", "Previous" });
            _cmbSession.SelectedIndex = 0;
            _cmbSession.Location = new Point(64, 10);
            _cmbSession.Width = 100;
            _cmbSession.SelectedIndexChanged += delegate { LoadLog(); };

            _lblLevel = new Label();
            _lblLevel.Text = "Level";
            _lblLevel.AutoSize = true;
            _lblLevel.Location = new Point(176, 14);

            _cmbLevel = new ComboBox();
            _cmbLevel.DropDownStyle = ComboBoxStyle.DropDownList;
            _cmbLevel.FlatStyle = FlatStyle.Flat;
            _cmbLevel.Font = new Font("Segoe UI", 9F);
            _cmbLevel.Items.AddRange(new object[] { "All", "ERROR", "FATAL" });
            _cmbLevel.SelectedIndex = 0;
            _cmbLevel.Location = new Point(214, 10);
            _cmbLevel.Width = 100;
            _cmbLevel.SelectedIndexChanged += delegate { ApplyFilter(); };

            _lblType = new Label();
            _lblType.Text = "Type";
            _lblType.AutoSize = true;
            _lblType.Location = new Point(326, 14);

            _cmbLogType = new ComboBox();
            _cmbLogType.DropDownStyle = ComboBoxStyle.DropDownList;
            _cmbLogType.FlatStyle = FlatStyle.Flat;
            _cmbLogType.Font = new Font("Segoe UI", 9F);
            _cmbLogType.Items.AddRange(new object[] { "All Logs", "Browse Form Logs", "Main Preview Logs", "Conversion Logs", "Corruption/Repair Logs" });
            _cmbLogType.SelectedIndex = 0;
            _cmbLogType.Location = new Point(360, 10);
            _cmbLogType.Width = 180;
            _cmbLogType.SelectedIndexChanged += delegate { ApplyFilter(); };

            _lblSearch = new Label();
            _lblSearch.Text = "Search";
            _lblSearch.AutoSize = true;
            _lblSearch.Location = new Point(552, 14);

            _txtSearch = new TextBox();
            _txtSearch.BorderStyle = BorderStyle.FixedSingle;
            _txtSearch.Font = new Font("Segoe UI", 9F);
            _txtSearch.Location = new Point(598, 10);
            _txtSearch.Width = 180;
            _txtSearch.TextChanged += delegate { ApplyFilter(); };

            _chkOnlyErrors = new CheckBox();
            _chkOnlyErrors.Text = "Only Errors";
            _chkOnlyErrors.Location = new Point(792, 12);
            _chkOnlyErrors.AutoSize = true;
            _chkOnlyErrors.Checked = false;
            _chkOnlyErrors.CheckedChanged += delegate { ApplyFilter(); };

            _btnRefresh = new Button();
            _btnRefresh.Text = "Refresh";
            _btnRefresh.Size = new Size(84, 30);
            _btnRefresh.Location = new Point(12, 46);
            _btnRefresh.Click += delegate { LoadLog(); };

            _btnClear = new Button();
            _btnClear.Text = "Clear Logs";
            _btnClear.Size = new Size(96, 30);
            _btnClear.Location = new Point(104, 46);
            _btnClear.Click += delegate
            {
                try
                {
                    DialogResult result = AppMessage.Show(Lang.T("Delete all saved log files and start a fresh log session?"), Lang.T("Confirm Clear Logs"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (result != DialogResult.Yes) return;
                    AppLogger.ClearAllLogs();
                    LoadLog();
                }
                catch { }
            };

            _btnCopy = new Button();
            _btnCopy.Text = "Copy";
            _btnCopy.Size = new Size(84, 30);
            _btnCopy.Location = new Point(208, 46);
            _btnCopy.Click += delegate
            {
                try { Clipboard.SetText(_txtLog.Text ?? string.Empty); } catch { }
            };

            _btnExport = new Button();
            _btnExport.Text = "Export";
            _btnExport.Size = new Size(84, 30);
            _btnExport.Location = new Point(300, 46);
            _btnExport.Click += delegate
            {
                try
                {
                    using (SaveFileDialog sfd = new SaveFileDialog())
                    {
                        sfd.Filter = "Text Files (*.txt)|*.txt|Log Files (*.log)|*.log|All Files (*.*)|*.*";
                        sfd.FileName = "filtered_log_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".log";
                        if (sfd.ShowDialog() == DialogResult.OK) File.WriteAllText(sfd.FileName, _txtLog.Text ?? string.Empty, Encoding.UTF8);
                    }
                }
                catch (Exception ex)
                {
                    // A file that cannot be written is reported, so a failed export is not taken
                    // for a saved one.
                    AppMessage.Show(Lang.T("Failed to export log:") + " " + ex.Message, Lang.T("Export"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };

            _btnOpenFolder = new Button();
            _btnOpenFolder.Text = "Open Folder";
            _btnOpenFolder.Size = new Size(104, 30);
            _btnOpenFolder.Location = new Point(392, 46);
            _btnOpenFolder.Click += delegate { AppLogger.OpenLogFolder(); };

            _btnClose = new Button();
            _btnClose.Text = "Close";
            _btnClose.Size = new Size(88, 30);
            _btnClose.Location = new Point(ClientSize.Width - _btnClose.Width - 12, 46);
            _btnClose.Click += delegate { Close(); };

            this.Resize += delegate
            {
                if (_topBar == null || _btnClose == null) return;
                _btnClose.Left = _topBar.ClientSize.Width - _btnClose.Width - 12;
                _btnClose.Top = 46;
            };

            _lblTip = new Label();
            _lblTip.Dock = DockStyle.Top;
            _lblTip.Height = 22;
            _lblTip.TextAlign = ContentAlignment.MiddleLeft;
            _lblTip.ForeColor = Color.FromArgb(96, 94, 92);
            _lblTip.Text = "Lines include [Module] tags such as [Reader], [Converter], and [Parser].";

            Panel content = new Panel();
            content.Dock = DockStyle.Fill;
            content.Padding = new Padding(12, 4, 12, 12);
            content.BackColor = Color.White;

            _txtLog = new TextBox();
            _txtLog.Multiline = true;
            _txtLog.ScrollBars = ScrollBars.Both;
            _txtLog.ReadOnly = true;
            _txtLog.Dock = DockStyle.Fill;
            _txtLog.BorderStyle = BorderStyle.FixedSingle;
            _txtLog.BackColor = Color.White;
            _txtLog.Font = new Font("Consolas", 9F);
            _txtLog.WordWrap = false;

            content.Controls.Add(_txtLog);
            content.Controls.Add(_lblTip);

            _topBar.Controls.Add(_lblSession);
            _topBar.Controls.Add(_cmbSession);
            _topBar.Controls.Add(_lblLevel);
            _topBar.Controls.Add(_cmbLevel);
            _topBar.Controls.Add(_lblType);
            _topBar.Controls.Add(_cmbLogType);
            _topBar.Controls.Add(_lblSearch);
            _topBar.Controls.Add(_txtSearch);
            _topBar.Controls.Add(_chkOnlyErrors);
            _topBar.Controls.Add(_btnRefresh);
            _topBar.Controls.Add(_btnClear);
            _topBar.Controls.Add(_btnCopy);
            _topBar.Controls.Add(_btnExport);
            _topBar.Controls.Add(_btnOpenFolder);
            _topBar.Controls.Add(_btnClose);

            Font = new Font("Segoe UI", 9F);
            BackColor = Color.White;
            CancelButton = _btnClose;

            Controls.Add(content);
            Controls.Add(_topBar);
        }

        private void LoadLog()
        {
            try
            {
                // Index 1 is Current and 2 is Previous; any other value, including -1 with no
                // selection, falls through to the combined text of all sessions.
                int sessionIdx = _cmbSession == null ? 0 : _cmbSession.SelectedIndex;
                if (sessionIdx == 1) _allLogText = AppLogger.GetCurrentSessionText();
                else if (sessionIdx == 2) _allLogText = AppLogger.GetPreviousSessionText();
                else _allLogText = AppLogger.GetAllText();

                ApplyFilter();
            }
            catch (Exception ex)
            {
                // On failure _allLogText keeps its earlier value, so a later filter change shows
                // that older text again.
                _txtLog.Text = Lang.T("Failed to load log:") + " " + ex.Message;
            }
        }

        private void ApplyFilter()
        {
            try
            {
                // Empty or whitespace-only log text shows a notice instead of running the filters.
                if (string.IsNullOrWhiteSpace(_allLogText))
                {
                    _txtLog.Text = Lang.T("No log content available yet.");
                    return;
                }

                int levelIdx = _cmbLevel == null ? 0 : _cmbLevel.SelectedIndex;
                string levelPattern = "All";
                // The level index maps to a tag, so index 1 keeps only lines containing "[ERROR]",
                // compared case-insensitively.
                if (levelIdx == 1) levelPattern = "ERROR";
                else if (levelIdx == 2) levelPattern = "FATAL";

                string search = _txtSearch == null ? string.Empty : (_txtSearch.Text ?? string.Empty).Trim();
                bool onlyErrors = _chkOnlyErrors != null && _chkOnlyErrors.Checked;

                int logTypeIdx = _cmbLogType == null ? 0 : _cmbLogType.SelectedIndex;

                StringBuilder sb = new StringBuilder();
                // CRLF is normalised to LF before splitting, so both line-ending styles split
                // cleanly and no stray '\r' remains at line ends.
                string[] lines = _allLogText.Replace("\r\n", "\n").Split('\n');
                foreach (string rawLine in lines)
                {
                    string line = rawLine ?? string.Empty;
                    if (string.IsNullOrEmpty(line)) continue;
                    bool keep = true;
                    // The checks run in order and stop at the first failure. With Only Errors
                    // checked and Level set to FATAL, a line tagged "[ERROR]" passes the first
                    // check but is dropped by the level check.
                    if (onlyErrors) keep = keep && (line.IndexOf("[ERROR]", StringComparison.OrdinalIgnoreCase) >= 0 || line.IndexOf("[FATAL]", StringComparison.OrdinalIgnoreCase) >= 0);
                    if (keep && levelIdx > 0) keep = line.IndexOf("[" + levelPattern + "]", StringComparison.OrdinalIgnoreCase) >= 0;
                    // The search text is trimmed and matched as a plain case-insensitive
                    // substring, so "reader" also matches "[Reader]".
                    if (keep && !string.IsNullOrWhiteSpace(search)) keep = line.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
                    if (keep) keep = MatchesLogType(line, logTypeIdx);
                    if (keep) sb.AppendLine(line);
                }

                // Kept lines are rejoined with AppendLine; if nothing survives, a notice is shown
                // instead of a blank box.
                _txtLog.Text = sb.Length == 0 ? Lang.T("No logs matched the current filter.") : sb.ToString();
            }
            catch (Exception ex)
            {
                _txtLog.Text = Lang.T("Failed to apply filter:") + " " + ex.Message;
            }
        }

        /// <summary>
        /// Each type is a set of case-insensitive substrings, and any one of them is enough, so a
        /// line containing "split" anywhere counts as a conversion line. An index above 4 or an
        /// exception falls through to true, which keeps the line.
        /// </summary>
        private bool MatchesLogType(string line, int logTypeIdx)
        {
            try
            {
                if (logTypeIdx <= 0) return true; // All Logs
                if (logTypeIdx == 1) // Browse Form Logs
                {
                    return line.IndexOf("[Reader]", StringComparison.OrdinalIgnoreCase) >= 0 ||
                           line.IndexOf("browse", StringComparison.OrdinalIgnoreCase) >= 0 ||
                           line.IndexOf("mailboxdetector", StringComparison.OrdinalIgnoreCase) >= 0;
                }
                if (logTypeIdx == 2) // Main Preview Logs
                {
                    return line.IndexOf("preview", StringComparison.OrdinalIgnoreCase) >= 0 ||
                           line.IndexOf("ReadMBOX_NEW", StringComparison.OrdinalIgnoreCase) >= 0 ||
                           line.IndexOf("[UI]", StringComparison.OrdinalIgnoreCase) >= 0;
                }
                if (logTypeIdx == 3) // Conversion Logs
                {
                    return line.IndexOf("[Converter]", StringComparison.OrdinalIgnoreCase) >= 0 ||
                           line.IndexOf("[PSTWriter]", StringComparison.OrdinalIgnoreCase) >= 0 ||
                           line.IndexOf("processMBox", StringComparison.OrdinalIgnoreCase) >= 0 ||
                           line.IndexOf("split", StringComparison.OrdinalIgnoreCase) >= 0;
                }
                if (logTypeIdx == 4) // Corruption/Repair Logs
                {
                    return line.IndexOf("repair", StringComparison.OrdinalIgnoreCase) >= 0 ||
                           line.IndexOf("corrupt", StringComparison.OrdinalIgnoreCase) >= 0 ||
                           line.IndexOf("malformed", StringComparison.OrdinalIgnoreCase) >= 0 ||
                           line.IndexOf("Binary-safe MBOX read failed", StringComparison.OrdinalIgnoreCase) >= 0 ||
                           line.IndexOf("parse warning", StringComparison.OrdinalIgnoreCase) >= 0;
                }
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Checks for an "[EmailSummary]" line whose "Time=&lt;digits&gt;ms" value is above the
        /// threshold. For example, "Time=1250ms" with threshold 1000 gives true. A missing tag, no
        /// match, or digits too large for an int all give false.
        /// </summary>
        private bool IsSlowEmailSummary(string line, int thresholdMs)
        {
            try
            {
                if (line == null) return false;
                if (line.IndexOf("[EmailSummary]", StringComparison.OrdinalIgnoreCase) < 0) return false;
                System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(line, @"Time=(\d+)ms", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (!m.Success) return false;
                int ms;
                if (!int.TryParse(m.Groups[1].Value, out ms)) return false;
                return ms > thresholdMs;
            }
            catch { return false; }
        }

    }
}
