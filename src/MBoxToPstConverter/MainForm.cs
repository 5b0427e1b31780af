using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Aspose.Email;

namespace MBoxToPstConverter
{
    /// <summary>
    /// Main window: opens mailboxes through the reading pipeline, repairs raw messages at the
    /// level chosen in Advanced Settings, and previews the selected message in the flat tab strip.
    /// </summary>
    public class MainForm : Form
    {
        private MenuStrip _menu;
        private ToolStripMenuItem _mnuLanguage;
        private ToolStrip _ribbon;
        private ListView _lstMessages;
        private TextBox _txtHeaders;
        private TextBox _txtBody;
        private TextBox _txtAnalysis;
        private ToolStripStatusLabel _lblStatus;
        /// <summary>
        /// Starts at Basic, so mailboxes opened before Advanced Settings is ever confirmed are
        /// still repaired. It is read again for each raw block, so a change affects only messages
        /// loaded afterwards.
        /// </summary>
        private RepairLevel _repairLevel = RepairLevel.Basic;

        /// <summary>
        /// What a listed row keeps for its preview: the loaded message and what repair did to it.
        /// </summary>
        private sealed class ListedMessage
        {
            public MailMessage Message;
            public string Analysis;
        }

        public MainForm(string[] args)
        {
            InitializeComponent();
            AppTheme.ApplyMainWindowFonts(this);
            // A null argument array opens nothing. Each path's rows are appended to the same list.
            foreach (string path in args ?? new string[0]) OpenPath(path);
        }

        /// <summary>
        /// Controls are added fill-first: WinForms docks the last-added control first, so the menu
        /// sits on top, then the ribbon, then the status bar at the bottom, and the split takes
        /// what is left. SplitterDistance is set last, once the split is docked inside the form.
        /// </summary>
        private void InitializeComponent()
        {
            Text = Lang.T("MBOX to PST Converter");
            Width = 1100;
            Height = 700;
            StartPosition = FormStartPosition.CenterScreen;

            _menu = new MenuStrip();
            ToolStripMenuItem mnuFile = new ToolStripMenuItem(Lang.T("File"));
            mnuFile.DropDownItems.Add(Lang.T("Add Mailbox"), null, delegate { PickMailboxFile(); });
            mnuFile.DropDownItems.Add(Lang.T("Folder Mode"), null, delegate { PickMailboxFolder(); });
            mnuFile.DropDownItems.Add(Lang.T("Exit"), null, delegate { Close(); });
            ToolStripMenuItem mnuView = new ToolStripMenuItem(Lang.T("View"));
            mnuView.DropDownItems.Add(Lang.T("View Log"), null, delegate { ShowLogViewer(); });
            _mnuLanguage = new ToolStripMenuItem(Lang.T("Language"));
            foreach (string code in Lang.AvailableLanguageCodes())
            {
                ToolStripMenuItem item = new ToolStripMenuItem(Lang.DisplayName(code));
                item.Tag = code;
                item.Checked = code == Lang.CurrentCode;
                item.Click += delegate { SwitchLanguage((string)item.Tag); };
                _mnuLanguage.DropDownItems.Add(item);
            }
            _menu.Items.AddRange(new ToolStripItem[] { mnuFile, mnuView, _mnuLanguage });
            AppTheme.ApplyMenu(_menu);

            _ribbon = new ToolStrip();
            _ribbon.GripStyle = ToolStripGripStyle.Hidden;
            _ribbon.Items.Add(Lang.T("Add Mailbox"), null, delegate { PickMailboxFile(); });
            ToolStripDropDownButton btnOptions = new ToolStripDropDownButton(Lang.T("Options"));
            btnOptions.DropDownItems.Add(Lang.T("Adv. Settings..."), null, delegate { ShowAdvancedSettings(); });
            _ribbon.Items.Add(btnOptions);
            AppTheme.ApplyRibbon(_ribbon);

            _lstMessages = new ListView();
            _lstMessages.Dock = DockStyle.Fill;
            _lstMessages.View = View.Details;
            _lstMessages.FullRowSelect = true;
            _lstMessages.MultiSelect = false;
            _lstMessages.HideSelection = false;
            _lstMessages.Columns.Add(Lang.T("From"), 240);
            _lstMessages.Columns.Add(Lang.T("Subject"), 300);
            _lstMessages.SelectedIndexChanged += delegate { ShowSelectedMessage(); };

            _txtHeaders = CreatePreviewBox();
            _txtBody = CreatePreviewBox();
            _txtAnalysis = CreatePreviewBox();
            _txtAnalysis.WordWrap = true;
            TabControl tabPreview = new TabControl();
            tabPreview.Dock = DockStyle.Fill;
            tabPreview.TabPages.Add(CreatePreviewPage(Lang.T("Headers"), _txtHeaders));
            tabPreview.TabPages.Add(CreatePreviewPage(Lang.T("Plain text view"), _txtBody));
            tabPreview.TabPages.Add(CreatePreviewPage(Lang.T("Analysis"), _txtAnalysis));

            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(_lstMessages);
            split.Panel2.Controls.Add(tabPreview);
            PreviewTabStyle.Apply(tabPreview);

            StatusStrip status = new StatusStrip();
            _lblStatus = new ToolStripStatusLabel(Lang.T("Ready"));
            status.Items.Add(_lblStatus);

            BackColor = Color.White;
            MainMenuStrip = _menu;
            Controls.Add(split);
            Controls.Add(status);
            Controls.Add(_ribbon);
            Controls.Add(_menu);
            split.SplitterDistance = 540;
        }

        /// <summary>
        /// Read-only, unwrapped preview box. The Analysis box switches wrapping back on after
        /// creation.
        /// </summary>
        private static TextBox CreatePreviewBox()
        {
            TextBox box = new TextBox();
            box.Multiline = true;
            box.ReadOnly = true;
            box.ScrollBars = ScrollBars.Both;
            box.WordWrap = false;
            box.BorderStyle = BorderStyle.None;
            box.BackColor = Color.White;
            box.Dock = DockStyle.Fill;
            return box;
        }

        private static TabPage CreatePreviewPage(string caption, TextBox box)
        {
            TabPage page = new TabPage(caption);
            page.Controls.Add(box);
            return page;
        }

        /// <summary>
        /// A failing dialog or open is logged, not thrown out of the menu click handler.
        /// </summary>
        private void PickMailboxFile()
        {
            try
            {
                using (OpenFileDialog ofd = new OpenFileDialog())
                {
                    ofd.Title = Lang.T("Select MBox File");
                    ofd.Filter = "Mailbox Files (*.mbox;*.mbx)|*.mbox;*.mbx|All Files (*.*)|*.*";
                    // FilterIndex is 1-based, so 2 preselects All Files and mailboxes without a
                    // .mbox or .mbx extension stay visible.
                    ofd.FilterIndex = 2;
                    if (ofd.ShowDialog(this) == DialogResult.OK) OpenPath(ofd.FileName);
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(LogModule.UI, "Add Mailbox failed", ex);
            }
        }

        private void PickMailboxFolder()
        {
            try
            {
                using (FolderBrowserDialog fbd = new FolderBrowserDialog())
                {
                    if (fbd.ShowDialog(this) == DialogResult.OK) OpenPath(fbd.SelectedPath);
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(LogModule.UI, "Add folder failed", ex);
            }
        }

        /// <summary>
        /// A folder that is not a Maildir root is read as a folder of .eml files; anything else
        /// goes to the pipeline, which tells Maildir, mbox and proprietary .mbx apart.
        /// </summary>
        private void OpenPath(string path)
        {
            // EndUpdate sits in finally, so the list redraws again even when reading throws
            // part-way.
            _lstMessages.BeginUpdate();
            try
            {
                if (Directory.Exists(path) && !MaildirMailboxReader.IsMaildirRoot(path))
                {
                    foreach (string file in EmlFolderReader.ListDirectMessageFiles(path)) AddMessageFile(file);
                }
                else
                {
                    MailboxReadPipeline.ReadEmailBlocks(path, AddBlock);
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(LogModule.UI, "Opening mailbox failed: " + path, ex);
            }
            finally
            {
                _lstMessages.EndUpdate();
            }
            // Counts every row in the list, including rows from earlier opens, not only this path.
            _lblStatus.Text = _lstMessages.Items.Count + " " + Lang.T("messages");
        }

        /// <summary>
        /// Raw bytes are repaired at the current level before loading; a prepared .eml file is
        /// this consumer's to delete once it has been read.
        /// </summary>
        private bool AddBlock(MboxEmailBlock block)
        {
            // Prepared .eml files are loaded as they are, and the row records RepairLevel.None
            // rather than the current level.
            if (block.PreparedEmlPath != null)
            {
                AddMessageFile(block.PreparedEmlPath);
                // If the delete fails, the file is left behind and the message stays listed.
                try { File.Delete(block.PreparedEmlPath); } catch { }
                return true;
            }

            try
            {
                string actions = string.Empty;
                // Copied once, so the level used for repair and the level written into Analysis
                // cannot differ.
                RepairLevel level = _repairLevel;
                // At None the raw bytes are loaded untouched and actions stays empty.
                byte[] bytes = level == RepairLevel.None ? block.RawBytes : RepairEngine.RepairEmail(block.RawBytes, _lstMessages.Items.Count, level, out actions);
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    // Load options come from the same bytes being loaded, so charset handling sees
                    // the repaired headers.
                    AddMessage(MailMessage.Load(stream, MimeEncoding.CreateLoadOptions(bytes)), level, actions);
                }
            }
            catch (Exception ex)
            {
                // A block that fails is logged with its offset and left out. The method returns
                // true whether or not the message loaded.
                AppLogger.Error(LogModule.Reader, "Message at offset " + block.Offset + " failed to load and was skipped", ex);
            }
            return true;
        }

        private void AddMessageFile(string path)
        {
            try
            {
                // Messages read from files are never repaired.
                AddMessage(MailMessage.Load(path, MimeEncoding.CreateLoadOptionsFromFile(path)), RepairLevel.None, string.Empty);
            }
            catch (Exception ex)
            {
                AppLogger.Error(LogModule.Reader, "Message file failed to load and was skipped: " + path, ex);
            }
        }

        private void AddMessage(MailMessage message, RepairLevel level, string actions)
        {
            ListViewItem row = new ListViewItem(message.From);
            row.SubItems.Add(message.Subject);
            // Analysis text is fixed when the row is added, as "Repair Mode: <level>" followed by
            // the repair actions on the next line.
            row.Tag = new ListedMessage { Message = message, Analysis = Lang.T("Repair Mode") + ": " + level + Environment.NewLine + actions };
            _lstMessages.Items.Add(row);
        }

        private void ShowSelectedMessage()
        {
            try
            {
                // Deselecting also raises SelectedIndexChanged. Returning here keeps the last
                // preview on screen.
                if (_lstMessages.SelectedItems.Count == 0) return;
                ListedMessage listed = (ListedMessage)_lstMessages.SelectedItems[0].Tag;
                StringBuilder headers = new StringBuilder();
                NameValueCollection all = listed.Message.Headers;
                foreach (string name in all.AllKeys)
                {
                    // GetValues gives one line per occurrence, so a repeated header keeps all its
                    // values.
                    foreach (string value in all.GetValues(name)) headers.Append(name).Append(": ").AppendLine(value);
                }
                _txtHeaders.Text = headers.ToString();
                // CRLF is reduced to LF first so it is not doubled. On Windows, "a\r\nb\nc"
                // becomes "a\nb\nc" and then "a\r\nb\r\nc", which the TextBox breaks into three
                // lines.
                _txtBody.Text = (listed.Message.Body ?? string.Empty).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                _txtAnalysis.Text = listed.Analysis;
            }
            catch (Exception ex)
            {
                AppLogger.Error(LogModule.UI, "Preview failed", ex);
            }
        }

        /// <summary>
        /// Nothing in the project holds a licence, so the dialog always opens with the demo lock in
        /// force; its repair level applies to the mailboxes opened after OK.
        /// </summary>
        private void ShowAdvancedSettings()
        {
            try
            {
                using (AdvancedSettingsForm dialog = new AdvancedSettingsForm())
                {
                    // Always set, whatever was chosen before.
                    dialog.IsDemoMode = true;
                    dialog.ConfigureForFormat(AdvancedSettingsForm.AdvancedFormatMode.Pst);
                    // The dialog starts from the current level, so Cancel leaves it unchanged and
                    // only OK adopts the new one.
                    dialog.RepairBrokenMboxLevel = _repairLevel;
                    if (dialog.ShowDialog(this) == DialogResult.OK) _repairLevel = dialog.RepairBrokenMboxLevel;
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(LogModule.UI, "Advanced Settings failed", ex);
            }
        }

        private void ShowLogViewer()
        {
            try
            {
                using (LogViewerForm viewer = new LogViewerForm())
                {
                    viewer.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(LogModule.UI, "Log Viewer failed", ex);
            }
        }

        private void SwitchLanguage(string code)
        {
            Lang.SetLanguage(code);
            // Every item is rechecked against Lang.CurrentCode, so exactly the active code stays
            // ticked.
            foreach (ToolStripMenuItem item in _mnuLanguage.DropDownItems) item.Checked = (string)item.Tag == Lang.CurrentCode;
            AppMessage.Show(this, Lang.T("Language changed. Some windows update after you reopen them."), Lang.T("Language"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // If a base handler has already cancelled the close, no prompt is shown.
            base.OnFormClosing(e);
            if (e.Cancel) return;
            DialogResult answer = AppMessage.Show(this, Lang.T("Are you sure you want to close the application?"), Lang.T("Confirm Exit"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            // Any answer but Yes, including closing the box, keeps the window open.
            if (answer != DialogResult.Yes) e.Cancel = true;
        }
    }
}
