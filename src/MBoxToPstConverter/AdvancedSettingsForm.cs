/*
 * A modal options dialog for mailbox conversion. Each public property reads or writes its control
 * directly, so there is no separate settings object. The caller builds the form, then calls
 * ConfigureForFormat or the Enable* setters, sets IsDemoMode and the option properties, shows the
 * dialog, and reads the properties back after OK. The _allow* flags and IsDemoMode are combined in
 * ApplyDemoModeState to decide which groups can be edited. That method runs again in OnShown, so a
 * demo flag set late still takes effect.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MBoxToPstConverter
{
    public class AdvancedSettingsForm : Form
    {
        /// <summary>
        /// Output format chosen by the caller. It decides which option groups are visible and which
        /// file extension the naming preview shows.
        /// </summary>
        public enum AdvancedFormatMode
        {
            Pst,
            Eml,
            Emlx,
            Msg,
            Html
        }

        /// <summary>
        /// Starts as Eml until ConfigureForFormat runs, so the preview shows ".eml" by default.
        /// UpdateNamingPreview is its only reader.
        /// </summary>
        private AdvancedFormatMode _currentMode = AdvancedFormatMode.Eml;
        /// <summary>
        /// These flags remember what the Enable* setters asked for. ApplyDemoModeState can then
        /// recompute every group's Enabled state without losing them. By default PST and naming are
        /// allowed, MSG and HTML are not.
        /// </summary>
        private bool _allowPstOptions = true;
        private bool _allowMsgOptions = false;
        private bool _allowHtmlOptions = false;
        private bool _allowNamingOptions = true;

        private System.Windows.Forms.CheckBox chkMaintainFolder;
        private System.Windows.Forms.CheckBox chkRemoveDuplicates;
        private System.Windows.Forms.CheckBox chkSkipSuspicious;
        private System.Windows.Forms.CheckBox chkRepairBrokenMbox;
        private System.Windows.Forms.Label lblRepairLevel;
        private System.Windows.Forms.ComboBox cmbRepairLevel;
        /// <summary>
        /// Created here rather than in InitializeComponent, so it is not added to components and
        /// Dispose releases it separately.
        /// </summary>
        private readonly System.Windows.Forms.ToolTip _repairToolTip = new System.Windows.Forms.ToolTip();
        private System.Windows.Forms.Label lblSplitPst;
        private System.Windows.Forms.ComboBox cmbSplitPst;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox grpNaming;
        private System.Windows.Forms.ComboBox cmbNaming;
        private System.Windows.Forms.Label lblNamingPreview;
        private System.Windows.Forms.GroupBox grpDate;
        private System.Windows.Forms.CheckBox chkDateRange;
        private System.Windows.Forms.Label lblFrom;
        private System.Windows.Forms.Label lblTo;
        private System.Windows.Forms.DateTimePicker dtFrom;
        private System.Windows.Forms.DateTimePicker dtTo;
        private System.Windows.Forms.GroupBox grpGeneral;
        private System.Windows.Forms.GroupBox grpPst;
        private System.Windows.Forms.Label lblCustomSplitMb;
        private System.Windows.Forms.TextBox txtCustomSplitMb;
        private System.Windows.Forms.Label lblPstType;
        private System.Windows.Forms.ComboBox cmbPstType;
        private System.Windows.Forms.GroupBox grpMsg;
        private System.Windows.Forms.Label lblMsgType;
        private System.Windows.Forms.ComboBox cmbMsgType;
        private System.Windows.Forms.GroupBox grpIndex;
        private System.Windows.Forms.CheckBox chkCreateIndex;
        private System.Windows.Forms.GroupBox grpHtml;
        private System.Windows.Forms.CheckBox chkSaveAttachmentsFolder;
        private System.Windows.Forms.Label lblDemoNotice;
        private System.ComponentModel.IContainer components = null;
        private bool _isDemoMode;

        /// <summary>
        /// Setting this changes no controls by itself. The lock is applied at the next Enable*
        /// setter call, ConfigureForFormat or OnShown.
        /// </summary>
        public bool IsDemoMode
        {
            get { return _isDemoMode; }
            set { _isDemoMode = value; }
        }

        public bool MaintainFolderStructure
        {
            get { return chkMaintainFolder.Checked; }
            set { chkMaintainFolder.Checked = value; }
        }

        public bool RemoveDuplicates
        {
            get { return chkRemoveDuplicates.Checked; }
            set { chkRemoveDuplicates.Checked = value; }
        }

        public bool SkipSuspicious
        {
            get { return chkSkipSuspicious.Checked; }
            set { chkSkipSuspicious.Checked = value; }
        }

        public RepairLevel RepairBrokenMboxLevel
        {
            // An unchecked box means None. Otherwise the selected text decides: "Deep", in any
            // case, gives Deep, and anything else, including no selection, gives Basic.
            get
            {
                if (!chkRepairBrokenMbox.Checked) return RepairLevel.None;
                var txt = (cmbRepairLevel.SelectedItem == null ? "Basic" : cmbRepairLevel.SelectedItem.ToString());
                return txt.Equals("Deep", StringComparison.OrdinalIgnoreCase) ? RepairLevel.Deep : RepairLevel.Basic;
            }
            set
            {
                if (value == RepairLevel.None)
                {
                    chkRepairBrokenMbox.Checked = false;
                    // Index 0 is "Basic" and index 1 is "Deep", following the order of the
                    // designer's item list. Reordering those items would change the meaning of
                    // both the getter and the setter.
                    cmbRepairLevel.SelectedIndex = 0;
                    cmbRepairLevel.Enabled = false;
                }
                else
                {
                    chkRepairBrokenMbox.Checked = true;
                    cmbRepairLevel.Enabled = true;
                    cmbRepairLevel.SelectedIndex = (value == RepairLevel.Deep) ? 1 : 0;
                }
            }
        }

        /// <summary>
        /// A bool view of the repair level. Setting true always selects Basic, so a Deep choice
        /// made earlier is replaced.
        /// </summary>
        public bool RepairBrokenMbox
        {
            get { return RepairBrokenMboxLevel != RepairLevel.None; }
            set { this.RepairBrokenMboxLevel = value ? RepairLevel.Basic : RepairLevel.None; }
        }

        /// <summary>
        /// These setters are write-only. Each one stores its flag, shows or hides its group, then
        /// reruns ApplyDemoModeState so the group's Enabled state matches the flag and the demo
        /// lock.
        /// </summary>
        public bool EnablePstOptions
        {
            set
            {
                _allowPstOptions = value;
                grpPst.Visible = value;
                ApplyDemoModeState();
            }
        }

        public bool EnableNamingOptions
        {
            set
            {
                _allowNamingOptions = value;
                grpNaming.Visible = value;
                ApplyDemoModeState();
            }
        }

        public bool EnableMsgOptions
        {
            set
            {
                _allowMsgOptions = value;
                grpMsg.Visible = value;
                ApplyDemoModeState();
            }
        }

        public bool EnableHtmlOptions
        {
            set
            {
                _allowHtmlOptions = value;
                grpHtml.Visible = value;
                ApplyDemoModeState();
            }
        }

        public string SplitPst
        {
            // Preset choices are returned as their display text, for example "5 GB". The Custom
            // choice is encoded as "CustomMB:<n>", so "750" in the box gives "CustomMB:750". A
            // value that does not parse, or is under 100 such as "50", falls back to "No Split".
            get
            {
                string selected = cmbSplitPst.SelectedItem == null ? "No Split" : cmbSplitPst.SelectedItem.ToString();
                if (!string.Equals(selected, "Custom (MB)", StringComparison.OrdinalIgnoreCase))
                {
                    return selected;
                }

                int customMb;
                // The 100 MB minimum matches the check in btnOk_Click, so a value this getter
                // rejects could not have been confirmed with OK.
                if (int.TryParse(txtCustomSplitMb.Text.Trim(), out customMb) && customMb >= 100)
                {
                    return "CustomMB:" + customMb.ToString();
                }

                return "No Split";
            }
            set
            {
                // Blank input means "No Split". A "CustomMB:" prefix, in any case, selects Custom
                // and copies the rest into the text box without checking it. Other text must match
                // an item exactly, or index 0 ("No Split") is chosen.
                if (string.IsNullOrWhiteSpace(value)) value = "No Split";

                string requested = value.Trim();
                if (requested.StartsWith("CustomMB:", StringComparison.OrdinalIgnoreCase))
                {
                    cmbSplitPst.SelectedItem = "Custom (MB)";
                    txtCustomSplitMb.Text = requested.Substring("CustomMB:".Length).Trim();
                }
                else
                {
                    int index = cmbSplitPst.Items.IndexOf(requested);
                    cmbSplitPst.SelectedIndex = index >= 0 ? index : 0;
                }
                // Called in both branches so the custom-size inputs are enabled or disabled to
                // match the new selection, even when the index did not change and no event fired.
                ToggleCustomSplitInput();
            }
        }

        public string NamingConvention
        {
            get
            {
                // Returns an empty string when no option is selected, for example before
                // SetNamingOptions has filled the list.
                return cmbNaming.SelectedItem == null ? string.Empty : cmbNaming.SelectedItem.ToString();
            }
            set
            {
                // Blank or unknown values are ignored, so the current selection stays rather than
                // being reset.
                if (string.IsNullOrWhiteSpace(value)) return;
                int index = cmbNaming.Items.IndexOf(value);
                if (index >= 0)
                {
                    cmbNaming.SelectedIndex = index;
                }
            }
        }

        public bool DateFilterEnabled
        {
            get { return chkDateRange.Checked; }
            set { chkDateRange.Checked = value; }
        }

        public DateTime DateFrom
        {
            get { return dtFrom.Value; }
            set { dtFrom.Value = value; }
        }

        public DateTime DateTo
        {
            get { return dtTo.Value; }
            set { dtTo.Value = value; }
        }

        public string PstType
        {
            get { return cmbPstType.SelectedItem == null ? "Unicode" : cmbPstType.SelectedItem.ToString(); }
            set
            {
                // Blank input is treated as "Unicode". A value not in the list selects index 0,
                // which is "Unicode" in the list the constructor builds. MsgType below follows the
                // same rule.
                var normalized = string.IsNullOrWhiteSpace(value) ? "Unicode" : value.Trim();
                int idx = cmbPstType.Items.IndexOf(normalized);
                cmbPstType.SelectedIndex = idx >= 0 ? idx : 0;
            }
        }

        public string MsgType
        {
            get { return cmbMsgType.SelectedItem == null ? "Unicode" : cmbMsgType.SelectedItem.ToString(); }
            set
            {
                var normalized = string.IsNullOrWhiteSpace(value) ? "Unicode" : value.Trim();
                int idx = cmbMsgType.Items.IndexOf(normalized);
                cmbMsgType.SelectedIndex = idx >= 0 ? idx : 0;
            }
        }

        public bool CreateIndex
        {
            get { return chkCreateIndex.Checked; }
            set { chkCreateIndex.Checked = value; }
        }

        public bool SaveAttachmentsFolder
        {
            get { return chkSaveAttachmentsFolder.Checked; }
            set { chkSaveAttachmentsFolder.Checked = value; }
        }

        public AdvancedSettingsForm()
        {
            // Controls must exist before theming and list filling. Each list is cleared first so
            // designer-time items are not duplicated, then given a default selection so the
            // getters never see null in normal use.
            InitializeComponent();
            AppTheme.ApplyDialog(this);

            cmbSplitPst.Items.Clear();
            cmbSplitPst.Items.AddRange(new string[] { "No Split", "2 GB", "5 GB", "10 GB", "Custom (MB)" });
            cmbSplitPst.SelectedIndex = 0;

            cmbPstType.Items.Clear();
            cmbPstType.Items.AddRange(new string[] { "Unicode", "ANSI" });
            cmbPstType.SelectedIndex = 0;

            cmbMsgType.Items.Clear();
            cmbMsgType.Items.AddRange(new string[] { "Unicode", "ANSI" });
            cmbMsgType.SelectedIndex = 0;

            // The default custom size is 2048 MB. The box is only enabled once "Custom (MB)" is
            // selected.
            txtCustomSplitMb.Text = "2048";

            dtFrom.Value = DateTime.Now.Date;
            dtTo.Value = DateTime.Now.Date;

            // Tooltip setup is wrapped in a try with an empty catch, so a failure here does not
            // stop the dialog from being built.
            try
            {
                cmbRepairLevel.Enabled = chkRepairBrokenMbox.Checked;
                _repairToolTip.SetToolTip(chkRepairBrokenMbox,
                    "Repair Broken MBOX: Attempts to fix malformed emails (missing headers, encoding issues, and broken MIME structure) before conversion.");
                _repairToolTip.SetToolTip(cmbRepairLevel,
                    "Select how aggressively to repair malformed emails. Basic is safer; Deep adds more fixes and may recover more broken messages.");
            }
            catch
            {
            }

            // These run last so the custom-split inputs, the preview text and the translated
            // captions reflect the lists and defaults set above.
            ToggleCustomSplitInput();
            UpdateNamingPreview();
            ApplyUiLanguage();
        }

        private void ApplyUiLanguage()
        {
            // Each control is null-checked and any exception is swallowed. A failure part-way
            // leaves the remaining captions with their designer text.
            try
            {
                this.Text = Lang.T("Advanced Settings");
                AppTheme.SetHeaderTitle(this, this.Text);

                if (btnOk != null) btnOk.Text = Lang.T("OK");
                if (btnCancel != null) btnCancel.Text = Lang.T("Cancel");

                if (grpGeneral != null) grpGeneral.Text = Lang.T("General Options");
                if (chkMaintainFolder != null) chkMaintainFolder.Text = Lang.T("Maintain Folder Structure");
                if (chkRemoveDuplicates != null) chkRemoveDuplicates.Text = Lang.T("Remove Duplicates");
                if (chkSkipSuspicious != null) chkSkipSuspicious.Text = Lang.T("Skip Suspicious Risk");
                if (chkRepairBrokenMbox != null) chkRepairBrokenMbox.Text = Lang.T("Repair Broken MBOX Before Export");
                if (lblRepairLevel != null) lblRepairLevel.Text = Lang.T("Repair Mode");

                if (grpPst != null) grpPst.Text = Lang.T("PST Options");
                if (lblSplitPst != null) lblSplitPst.Text = Lang.T("Split PST");
                if (lblPstType != null) lblPstType.Text = Lang.T("PST Type");

                if (grpNaming != null) grpNaming.Text = Lang.T("Naming Convention");

                if (grpDate != null) grpDate.Text = Lang.T("Date Range");
                if (chkDateRange != null) chkDateRange.Text = Lang.T("Enable Filter");
                if (lblFrom != null) lblFrom.Text = Lang.T("From");
                if (lblTo != null) lblTo.Text = Lang.T("To");

                if (grpMsg != null) grpMsg.Text = Lang.T("MSG Options");
                if (grpIndex != null) grpIndex.Text = Lang.T("Index Options");
                if (chkCreateIndex != null) chkCreateIndex.Text = Lang.T("Create Index CSV");
                if (grpHtml != null) grpHtml.Text = Lang.T("HTML Options");
                if (chkSaveAttachmentsFolder != null) chkSaveAttachmentsFolder.Text = Lang.T("Save Attachments Folder");

                if (lblMsgType != null) lblMsgType.Text = Lang.T("MSG Type");

                if (lblDemoNotice != null) lblDemoNotice.Text = Lang.T("These advanced features are available in the Full Version only. Demo users can preview options but cannot use them.");

                // Refreshes the preview here so its "Preview:" prefix is also translated.
                UpdateNamingPreview();
            }
            catch
            {
            }
        }

        private void chkRepairBrokenMbox_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Keeps the repair-mode combo usable only while repair is checked. Unchecking also
                // resets the combo to Basic, so re-checking starts from Basic.
                cmbRepairLevel.Enabled = chkRepairBrokenMbox.Checked;
                if (!chkRepairBrokenMbox.Checked) cmbRepairLevel.SelectedIndex = 0;
            }
            catch
            {
            }
        }

        protected override void OnShown(EventArgs e)
        {
            // The demo lock is reapplied after the form appears, so an IsDemoMode set after
            // construction and configuration still locks the right groups.
            base.OnShown(e);
            ApplyDemoModeState();
        }

        public void SetNamingOptions(List<string> options)
        {
            cmbNaming.Items.Clear();
            // Null or empty input gives a single default entry. Selecting index 0 raises
            // SelectedIndexChanged, which refreshes the preview even on this early-return path.
            if (options == null || options.Count == 0)
            {
                cmbNaming.Items.Add("Subject + Unique ID");
                cmbNaming.SelectedIndex = 0;
                return;
            }

            for (int i = 0; i < options.Count; i++)
            {
                cmbNaming.Items.Add(options[i]);
            }
            cmbNaming.SelectedIndex = 0;
            UpdateNamingPreview();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Custom sizes are checked only when "Custom (MB)" is selected. "abc" or "50" shows a
            // warning, focuses the box and leaves the dialog open, while "100" passes.
            if (IsCustomSplitSelected())
            {
                int customMb;
                if (!int.TryParse(txtCustomSplitMb.Text.Trim(), out customMb) || customMb < 100)
                {
                    AppMessage.Show(Lang.T("Please enter a valid custom split size in MB (minimum 100 MB)."), Lang.T("Invalid Size"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    txtCustomSplitMb.Focus();
                    return;
                }
            }

            // Setting DialogResult before Close lets a ShowDialog caller tell OK from Cancel.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void chkDateRange_CheckedChanged(object sender, EventArgs e)
        {
            // The labels and pickers follow the checkbox. This only runs when the check state
            // changes.
            bool enabled = chkDateRange.Checked;
            lblFrom.Enabled = enabled;
            lblTo.Enabled = enabled;
            dtFrom.Enabled = enabled;
            dtTo.Enabled = enabled;
        }

        private bool IsCustomSplitSelected()
        {
            string selected = cmbSplitPst.SelectedItem == null ? string.Empty : cmbSplitPst.SelectedItem.ToString();
            // The text comparison ignores case, so it still matches if an item's casing differs.
            return string.Equals(selected, "Custom (MB)", StringComparison.OrdinalIgnoreCase);
        }

        private void ToggleCustomSplitInput()
        {
            bool showCustom = IsCustomSplitSelected();
            // The custom-size inputs need both the Custom selection and an enabled split combo.
            // When the PST group is locked they stay disabled whatever is selected.
            lblCustomSplitMb.Enabled = showCustom && cmbSplitPst.Enabled;
            txtCustomSplitMb.Enabled = showCustom && cmbSplitPst.Enabled;
        }

        private void cmbSplitPst_SelectedIndexChanged(object sender, EventArgs e)
        {
            ToggleCustomSplitInput();
        }

        public void ConfigureForFormat(AdvancedFormatMode mode)
        {
            // The mode is stored before the groups change, so UpdateNamingPreview at the end uses
            // the new extension.
            _currentMode = mode;

            bool isPst = mode == AdvancedFormatMode.Pst;
            bool isMsg = mode == AdvancedFormatMode.Msg;
            bool isHtml = mode == AdvancedFormatMode.Html;

            EnablePstOptions = isPst;
            EnableMsgOptions = isMsg;
            EnableHtmlOptions = isHtml;

            // The naming group is hidden only for PST, since the other formats write one file per
            // message.
            EnableNamingOptions = !isPst;

            // CSV index is now valid for all formats including PST.
            grpIndex.Visible = true;
            // This enables the index group regardless of demo mode. ApplyDemoModeState in OnShown
            // afterwards sets it back to follow the demo lock.
            grpIndex.Enabled = true;

            UpdateFormatCompatibilityHints();
            UpdateNamingPreview();
        }

        private void ApplyDemoModeState()
        {
            // In demo mode the lock disables the PST group, the index group and Remove Duplicates.
            // Naming, MSG and HTML follow only their _allow* flags, and the date and general
            // groups always stay enabled.
            bool lock_ = IsDemoMode;

            grpNaming.Enabled = _allowNamingOptions;
            grpDate.Enabled = true;
            grpGeneral.Enabled = true;

            grpPst.Enabled = _allowPstOptions && !lock_;
            grpMsg.Enabled = _allowMsgOptions;
            grpIndex.Enabled = !lock_;
            grpHtml.Enabled = _allowHtmlOptions;

            chkRemoveDuplicates.Enabled = !lock_;
            // The PST child controls are set explicitly to match the group, and the custom-size
            // inputs also require the Custom selection, as in ToggleCustomSplitInput.
            lblSplitPst.Enabled = grpPst.Enabled;
            cmbSplitPst.Enabled = grpPst.Enabled;
            lblPstType.Enabled = grpPst.Enabled;
            cmbPstType.Enabled = grpPst.Enabled;
            lblCustomSplitMb.Enabled = grpPst.Enabled && IsCustomSplitSelected();
            txtCustomSplitMb.Enabled = grpPst.Enabled && IsCustomSplitSelected();

            lblDemoNotice.Visible = lock_;
            UpdateFormatCompatibilityHints();
        }

        private void UpdateNamingPreview()
        {
            // Pst and Eml both keep the ".eml" default. Only Emlx, Msg and Html change the
            // extension.
            string ext = ".eml";
            if (_currentMode == AdvancedFormatMode.Emlx) ext = ".emlx";
            else if (_currentMode == AdvancedFormatMode.Msg) ext = ".msg";
            else if (_currentMode == AdvancedFormatMode.Html) ext = ".html";

            string datePart = DateTime.Now.ToString("yyyyMMdd");
            // The sample name is fixed and does not depend on which naming option is selected. In
            // Msg mode it reads "Preview: Invoice_<today as yyyyMMdd>_0001.msg".
            lblNamingPreview.Text = Lang.T("Preview:") + " Invoice_" + datePart + "_0001" + ext;
        }

        private void cmbNaming_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateNamingPreview();
        }

        private void UpdateFormatCompatibilityHints()
        {
            // Resets each group title to its translated base text. ApplyDemoModeState and
            // ConfigureForFormat call this after every state change.
            grpPst.Text = Lang.T("PST Options");
            grpMsg.Text = Lang.T("MSG Options");
            grpHtml.Text = Lang.T("HTML Options");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The tooltip is not in components, so it is let go here.
            if (disposing) _repairToolTip.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedSettingsForm));
            this.chkMaintainFolder = new System.Windows.Forms.CheckBox();
            this.chkRemoveDuplicates = new System.Windows.Forms.CheckBox();
            this.chkSkipSuspicious = new System.Windows.Forms.CheckBox();
            this.chkRepairBrokenMbox = new System.Windows.Forms.CheckBox();
            this.lblRepairLevel = new System.Windows.Forms.Label();
            this.cmbRepairLevel = new System.Windows.Forms.ComboBox();
            this.lblSplitPst = new System.Windows.Forms.Label();
            this.cmbSplitPst = new System.Windows.Forms.ComboBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpNaming = new System.Windows.Forms.GroupBox();
            this.lblNamingPreview = new System.Windows.Forms.Label();
            this.cmbNaming = new System.Windows.Forms.ComboBox();
            this.grpDate = new System.Windows.Forms.GroupBox();
            this.dtTo = new System.Windows.Forms.DateTimePicker();
            this.dtFrom = new System.Windows.Forms.DateTimePicker();
            this.lblTo = new System.Windows.Forms.Label();
            this.lblFrom = new System.Windows.Forms.Label();
            this.chkDateRange = new System.Windows.Forms.CheckBox();
            this.grpGeneral = new System.Windows.Forms.GroupBox();
            this.grpPst = new System.Windows.Forms.GroupBox();
            this.cmbPstType = new System.Windows.Forms.ComboBox();
            this.lblPstType = new System.Windows.Forms.Label();
            this.txtCustomSplitMb = new System.Windows.Forms.TextBox();
            this.lblCustomSplitMb = new System.Windows.Forms.Label();
            this.grpMsg = new System.Windows.Forms.GroupBox();
            this.cmbMsgType = new System.Windows.Forms.ComboBox();
            this.lblMsgType = new System.Windows.Forms.Label();
            this.grpIndex = new System.Windows.Forms.GroupBox();
            this.chkCreateIndex = new System.Windows.Forms.CheckBox();
            this.grpHtml = new System.Windows.Forms.GroupBox();
            this.chkSaveAttachmentsFolder = new System.Windows.Forms.CheckBox();
            this.lblDemoNotice = new System.Windows.Forms.Label();
            this.grpNaming.SuspendLayout();
            this.grpDate.SuspendLayout();
            this.grpGeneral.SuspendLayout();
            this.grpPst.SuspendLayout();
            this.grpMsg.SuspendLayout();
            this.grpIndex.SuspendLayout();
            this.grpHtml.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkMaintainFolder
            // 
            this.chkMaintainFolder.AutoSize = true;
            this.chkMaintainFolder.Checked = true;
            this.chkMaintainFolder.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkMaintainFolder.Location = new System.Drawing.Point(12, 25);
            this.chkMaintainFolder.Margin = new System.Windows.Forms.Padding(2);
            this.chkMaintainFolder.Name = "chkMaintainFolder";
            this.chkMaintainFolder.Size = new System.Drawing.Size(144, 17);
            this.chkMaintainFolder.TabIndex = 0;
            this.chkMaintainFolder.Text = "Maintain Folder Structure";
            this.chkMaintainFolder.UseVisualStyleBackColor = true;
            // 
            // chkRemoveDuplicates
            // 
            this.chkRemoveDuplicates.AutoSize = true;
            this.chkRemoveDuplicates.Location = new System.Drawing.Point(12, 46);
            this.chkRemoveDuplicates.Margin = new System.Windows.Forms.Padding(2);
            this.chkRemoveDuplicates.Name = "chkRemoveDuplicates";
            this.chkRemoveDuplicates.Size = new System.Drawing.Size(119, 17);
            this.chkRemoveDuplicates.TabIndex = 1;
            this.chkRemoveDuplicates.Text = "Remove Duplicates";
            this.chkRemoveDuplicates.UseVisualStyleBackColor = true;
            // 
            // chkSkipSuspicious
            // 
            this.chkSkipSuspicious.AutoSize = true;
            this.chkSkipSuspicious.Location = new System.Drawing.Point(12, 68);
            this.chkSkipSuspicious.Margin = new System.Windows.Forms.Padding(2);
            this.chkSkipSuspicious.Name = "chkSkipSuspicious";
            this.chkSkipSuspicious.Size = new System.Drawing.Size(125, 17);
            this.chkSkipSuspicious.TabIndex = 2;
            this.chkSkipSuspicious.Text = "Skip Suspicious Risk";
            this.chkSkipSuspicious.UseVisualStyleBackColor = true;
            // 
            // chkRepairBrokenMbox
            // 
            this.chkRepairBrokenMbox.AutoSize = true;
            this.chkRepairBrokenMbox.Checked = true;
            this.chkRepairBrokenMbox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkRepairBrokenMbox.Location = new System.Drawing.Point(12, 89);
            this.chkRepairBrokenMbox.Margin = new System.Windows.Forms.Padding(2);
            this.chkRepairBrokenMbox.Name = "chkRepairBrokenMbox";
            this.chkRepairBrokenMbox.Size = new System.Drawing.Size(195, 17);
            this.chkRepairBrokenMbox.TabIndex = 3;
            this.chkRepairBrokenMbox.Text = "Repair Broken MBOX Before Export";
            this.chkRepairBrokenMbox.UseVisualStyleBackColor = true;
            this.chkRepairBrokenMbox.CheckedChanged += new System.EventHandler(this.chkRepairBrokenMbox_CheckedChanged);

            // lblRepairLevel
            // 
            this.lblRepairLevel.AutoSize = true;
            this.lblRepairLevel.Location = new System.Drawing.Point(12, 112);
            this.lblRepairLevel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblRepairLevel.Name = "lblRepairLevel";
            this.lblRepairLevel.Size = new System.Drawing.Size(68, 13);
            this.lblRepairLevel.TabIndex = 4;
            this.lblRepairLevel.Text = "Repair Mode";

            // 
            // cmbRepairLevel
            // 
            this.cmbRepairLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRepairLevel.FormattingEnabled = true;
            this.cmbRepairLevel.Items.AddRange(new object[] {
            "Basic",
            "Deep"});
            this.cmbRepairLevel.Location = new System.Drawing.Point(94, 108);
            this.cmbRepairLevel.Margin = new System.Windows.Forms.Padding(2);
            this.cmbRepairLevel.Name = "cmbRepairLevel";
            this.cmbRepairLevel.Size = new System.Drawing.Size(126, 21);
            this.cmbRepairLevel.TabIndex = 5;
            // 
            // lblSplitPst
            // 
            this.lblSplitPst.AutoSize = true;
            this.lblSplitPst.Location = new System.Drawing.Point(8, 23);
            this.lblSplitPst.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblSplitPst.Name = "lblSplitPst";
            this.lblSplitPst.Size = new System.Drawing.Size(51, 13);
            this.lblSplitPst.TabIndex = 6;
            this.lblSplitPst.Text = "Split PST";
            // 
            // cmbSplitPst
            // 
            this.cmbSplitPst.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSplitPst.FormattingEnabled = true;
            this.cmbSplitPst.Location = new System.Drawing.Point(64, 20);
            this.cmbSplitPst.Margin = new System.Windows.Forms.Padding(2);
            this.cmbSplitPst.Name = "cmbSplitPst";
            this.cmbSplitPst.Size = new System.Drawing.Size(106, 21);
            this.cmbSplitPst.TabIndex = 7;
            this.cmbSplitPst.SelectedIndexChanged += new System.EventHandler(this.cmbSplitPst_SelectedIndexChanged);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(302, 340);
            this.btnOk.Margin = new System.Windows.Forms.Padding(2);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(64, 26);
            this.btnOk.TabIndex = 8;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(371, 340);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(64, 26);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // grpNaming
            // 
            this.grpNaming.BackColor = System.Drawing.Color.Transparent;
            this.grpNaming.Controls.Add(this.lblNamingPreview);
            this.grpNaming.Controls.Add(this.cmbNaming);
            this.grpNaming.Location = new System.Drawing.Point(9, 10);
            this.grpNaming.Margin = new System.Windows.Forms.Padding(2);
            this.grpNaming.Name = "grpNaming";
            this.grpNaming.Padding = new System.Windows.Forms.Padding(2);
            this.grpNaming.Size = new System.Drawing.Size(362, 72);
            this.grpNaming.TabIndex = 10;
            this.grpNaming.TabStop = false;
            this.grpNaming.Text = "Naming Convention";
            // 
            // lblNamingPreview
            // 
            this.lblNamingPreview.AutoSize = true;
            this.lblNamingPreview.ForeColor = System.Drawing.Color.DimGray;
            this.lblNamingPreview.Location = new System.Drawing.Point(10, 49);
            this.lblNamingPreview.Name = "lblNamingPreview";
            this.lblNamingPreview.Size = new System.Drawing.Size(135, 13);
            this.lblNamingPreview.TabIndex = 1;
            this.lblNamingPreview.Text = "Preview: Invoice_0001.eml";
            // 
            // cmbNaming
            // 
            this.cmbNaming.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbNaming.FormattingEnabled = true;
            this.cmbNaming.Location = new System.Drawing.Point(9, 20);
            this.cmbNaming.Margin = new System.Windows.Forms.Padding(2);
            this.cmbNaming.Name = "cmbNaming";
            this.cmbNaming.Size = new System.Drawing.Size(344, 21);
            this.cmbNaming.TabIndex = 0;
            this.cmbNaming.SelectedIndexChanged += new System.EventHandler(this.cmbNaming_SelectedIndexChanged);
            // 
            // grpDate
            // 
            this.grpDate.BackColor = System.Drawing.Color.Transparent;
            this.grpDate.Controls.Add(this.dtTo);
            this.grpDate.Controls.Add(this.dtFrom);
            this.grpDate.Controls.Add(this.lblTo);
            this.grpDate.Controls.Add(this.lblFrom);
            this.grpDate.Controls.Add(this.chkDateRange);
            this.grpDate.Location = new System.Drawing.Point(9, 87);
            this.grpDate.Margin = new System.Windows.Forms.Padding(2);
            this.grpDate.Name = "grpDate";
            this.grpDate.Padding = new System.Windows.Forms.Padding(2);
            this.grpDate.Size = new System.Drawing.Size(362, 78);
            this.grpDate.TabIndex = 11;
            this.grpDate.TabStop = false;
            this.grpDate.Text = "Date Range";
            // 
            // dtTo
            // 
            this.dtTo.Location = new System.Drawing.Point(129, 44);
            this.dtTo.Margin = new System.Windows.Forms.Padding(2);
            this.dtTo.Name = "dtTo";
            this.dtTo.Size = new System.Drawing.Size(220, 20);
            this.dtTo.TabIndex = 4;
            // 
            // dtFrom
            // 
            this.dtFrom.Location = new System.Drawing.Point(129, 16);
            this.dtFrom.Margin = new System.Windows.Forms.Padding(2);
            this.dtFrom.Name = "dtFrom";
            this.dtFrom.Size = new System.Drawing.Size(220, 20);
            this.dtFrom.TabIndex = 3;
            // 
            // lblTo
            // 
            this.lblTo.AutoSize = true;
            this.lblTo.Location = new System.Drawing.Point(98, 48);
            this.lblTo.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblTo.Name = "lblTo";
            this.lblTo.Size = new System.Drawing.Size(20, 13);
            this.lblTo.TabIndex = 2;
            this.lblTo.Text = "To";
            // 
            // lblFrom
            // 
            this.lblFrom.AutoSize = true;
            this.lblFrom.Location = new System.Drawing.Point(98, 20);
            this.lblFrom.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblFrom.Name = "lblFrom";
            this.lblFrom.Size = new System.Drawing.Size(30, 13);
            this.lblFrom.TabIndex = 1;
            this.lblFrom.Text = "From";
            // 
            // chkDateRange
            // 
            this.chkDateRange.AutoSize = true;
            this.chkDateRange.Location = new System.Drawing.Point(9, 20);
            this.chkDateRange.Margin = new System.Windows.Forms.Padding(2);
            this.chkDateRange.Name = "chkDateRange";
            this.chkDateRange.Size = new System.Drawing.Size(84, 17);
            this.chkDateRange.TabIndex = 0;
            this.chkDateRange.Text = "Enable Filter";
            this.chkDateRange.UseVisualStyleBackColor = true;
            this.chkDateRange.CheckedChanged += new System.EventHandler(this.chkDateRange_CheckedChanged);
            // 
            // grpGeneral
            // 
            this.grpGeneral.BackColor = System.Drawing.Color.Transparent;
            this.grpGeneral.Controls.Add(this.chkMaintainFolder);
            this.grpGeneral.Controls.Add(this.chkRemoveDuplicates);
            this.grpGeneral.Controls.Add(this.chkSkipSuspicious);
            this.grpGeneral.Controls.Add(this.chkRepairBrokenMbox);
            this.grpGeneral.Controls.Add(this.lblRepairLevel);
            this.grpGeneral.Controls.Add(this.cmbRepairLevel);
            this.grpGeneral.Location = new System.Drawing.Point(9, 170);
            this.grpGeneral.Margin = new System.Windows.Forms.Padding(2);
            this.grpGeneral.Name = "grpGeneral";
            this.grpGeneral.Padding = new System.Windows.Forms.Padding(2);
            this.grpGeneral.Size = new System.Drawing.Size(362, 148);
            this.grpGeneral.TabIndex = 13;
            this.grpGeneral.TabStop = false;
            this.grpGeneral.Text = "General Options";
            // 
            // grpPst
            // 
            this.grpPst.BackColor = System.Drawing.Color.Transparent;
            this.grpPst.Controls.Add(this.cmbPstType);
            this.grpPst.Controls.Add(this.lblPstType);
            this.grpPst.Controls.Add(this.txtCustomSplitMb);
            this.grpPst.Controls.Add(this.lblCustomSplitMb);
            this.grpPst.Controls.Add(this.lblSplitPst);
            this.grpPst.Controls.Add(this.cmbSplitPst);
            this.grpPst.Location = new System.Drawing.Point(385, 20);
            this.grpPst.Margin = new System.Windows.Forms.Padding(2);
            this.grpPst.Name = "grpPst";
            this.grpPst.Padding = new System.Windows.Forms.Padding(2);
            this.grpPst.Size = new System.Drawing.Size(362, 78);
            this.grpPst.TabIndex = 12;
            this.grpPst.TabStop = false;
            this.grpPst.Text = "PST Options";
            // 
            // cmbPstType
            // 
            this.cmbPstType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPstType.FormattingEnabled = true;
            this.cmbPstType.Location = new System.Drawing.Point(64, 47);
            this.cmbPstType.Margin = new System.Windows.Forms.Padding(2);
            this.cmbPstType.Name = "cmbPstType";
            this.cmbPstType.Size = new System.Drawing.Size(106, 21);
            this.cmbPstType.TabIndex = 11;
            // 
            // lblPstType
            // 
            this.lblPstType.AutoSize = true;
            this.lblPstType.Location = new System.Drawing.Point(8, 50);
            this.lblPstType.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblPstType.Name = "lblPstType";
            this.lblPstType.Size = new System.Drawing.Size(55, 13);
            this.lblPstType.TabIndex = 10;
            this.lblPstType.Text = "PST Type";
            // 
            // txtCustomSplitMb
            // 
            this.txtCustomSplitMb.Location = new System.Drawing.Point(208, 20);
            this.txtCustomSplitMb.Margin = new System.Windows.Forms.Padding(2);
            this.txtCustomSplitMb.Name = "txtCustomSplitMb";
            this.txtCustomSplitMb.Size = new System.Drawing.Size(70, 20);
            this.txtCustomSplitMb.TabIndex = 9;
            // 
            // lblCustomSplitMb
            // 
            this.lblCustomSplitMb.AutoSize = true;
            this.lblCustomSplitMb.Location = new System.Drawing.Point(178, 23);
            this.lblCustomSplitMb.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblCustomSplitMb.Name = "lblCustomSplitMb";
            this.lblCustomSplitMb.Size = new System.Drawing.Size(23, 13);
            this.lblCustomSplitMb.TabIndex = 8;
            this.lblCustomSplitMb.Text = "MB";
            // 
            // grpMsg
            // 
            this.grpMsg.BackColor = System.Drawing.Color.Transparent;
            this.grpMsg.Controls.Add(this.cmbMsgType);
            this.grpMsg.Controls.Add(this.lblMsgType);
            this.grpMsg.Location = new System.Drawing.Point(385, 113);
            this.grpMsg.Margin = new System.Windows.Forms.Padding(2);
            this.grpMsg.Name = "grpMsg";
            this.grpMsg.Padding = new System.Windows.Forms.Padding(2);
            this.grpMsg.Size = new System.Drawing.Size(362, 50);
            this.grpMsg.TabIndex = 14;
            this.grpMsg.TabStop = false;
            this.grpMsg.Text = "MSG Options";
            // 
            // cmbMsgType
            // 
            this.cmbMsgType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMsgType.FormattingEnabled = true;
            this.cmbMsgType.Location = new System.Drawing.Point(64, 20);
            this.cmbMsgType.Margin = new System.Windows.Forms.Padding(2);
            this.cmbMsgType.Name = "cmbMsgType";
            this.cmbMsgType.Size = new System.Drawing.Size(106, 21);
            this.cmbMsgType.TabIndex = 1;
            // 
            // lblMsgType
            // 
            this.lblMsgType.AutoSize = true;
            this.lblMsgType.Location = new System.Drawing.Point(8, 23);
            this.lblMsgType.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblMsgType.Name = "lblMsgType";
            this.lblMsgType.Size = new System.Drawing.Size(58, 13);
            this.lblMsgType.TabIndex = 0;
            this.lblMsgType.Text = "MSG Type";
            // 
            // grpIndex
            // 
            this.grpIndex.BackColor = System.Drawing.Color.Transparent;
            this.grpIndex.Controls.Add(this.chkCreateIndex);
            this.grpIndex.Location = new System.Drawing.Point(385, 173);
            this.grpIndex.Margin = new System.Windows.Forms.Padding(2);
            this.grpIndex.Name = "grpIndex";
            this.grpIndex.Padding = new System.Windows.Forms.Padding(2);
            this.grpIndex.Size = new System.Drawing.Size(362, 46);
            this.grpIndex.TabIndex = 15;
            this.grpIndex.TabStop = false;
            this.grpIndex.Text = "Index Options";
            // 
            // chkCreateIndex
            // 
            this.chkCreateIndex.AutoSize = true;
            this.chkCreateIndex.Location = new System.Drawing.Point(12, 19);
            this.chkCreateIndex.Margin = new System.Windows.Forms.Padding(2);
            this.chkCreateIndex.Name = "chkCreateIndex";
            this.chkCreateIndex.Size = new System.Drawing.Size(110, 17);
            this.chkCreateIndex.TabIndex = 0;
            this.chkCreateIndex.Text = "Create Index CSV";
            this.chkCreateIndex.UseVisualStyleBackColor = true;
            // 
            // grpHtml
            // 
            this.grpHtml.BackColor = System.Drawing.Color.Transparent;
            this.grpHtml.Controls.Add(this.chkSaveAttachmentsFolder);
            this.grpHtml.Location = new System.Drawing.Point(385, 233);
            this.grpHtml.Margin = new System.Windows.Forms.Padding(2);
            this.grpHtml.Name = "grpHtml";
            this.grpHtml.Padding = new System.Windows.Forms.Padding(2);
            this.grpHtml.Size = new System.Drawing.Size(362, 46);
            this.grpHtml.TabIndex = 16;
            this.grpHtml.TabStop = false;
            this.grpHtml.Text = "HTML Options";
            // 
            // chkSaveAttachmentsFolder
            // 
            this.chkSaveAttachmentsFolder.AutoSize = true;
            this.chkSaveAttachmentsFolder.Checked = true;
            this.chkSaveAttachmentsFolder.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSaveAttachmentsFolder.Location = new System.Drawing.Point(12, 18);
            this.chkSaveAttachmentsFolder.Margin = new System.Windows.Forms.Padding(2);
            this.chkSaveAttachmentsFolder.Name = "chkSaveAttachmentsFolder";
            this.chkSaveAttachmentsFolder.Size = new System.Drawing.Size(145, 17);
            this.chkSaveAttachmentsFolder.TabIndex = 0;
            this.chkSaveAttachmentsFolder.Text = "Save Attachments Folder";
            this.chkSaveAttachmentsFolder.UseVisualStyleBackColor = true;
            // 
            // lblDemoNotice
            // 
            this.lblDemoNotice.AutoSize = true;
            this.lblDemoNotice.ForeColor = System.Drawing.Color.Firebrick;
            this.lblDemoNotice.Location = new System.Drawing.Point(15, 385);
            this.lblDemoNotice.Name = "lblDemoNotice";
            this.lblDemoNotice.Size = new System.Drawing.Size(563, 13);
            this.lblDemoNotice.TabIndex = 17;
            this.lblDemoNotice.Text = "These advanced features are available in the Full Version only. Demo users can pre" +
    "view options but cannot use them.";
            this.lblDemoNotice.Visible = false;
            // 
            // AdvancedSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.ClientSize = new System.Drawing.Size(758, 414);
            this.Controls.Add(this.grpHtml);
            this.Controls.Add(this.grpIndex);
            this.Controls.Add(this.grpMsg);
            this.Controls.Add(this.grpGeneral);
            this.Controls.Add(this.grpPst);
            this.Controls.Add(this.grpDate);
            this.Controls.Add(this.grpNaming);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.lblDemoNotice);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdvancedSettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Advanced Settings";
            this.grpNaming.ResumeLayout(false);
            this.grpNaming.PerformLayout();
            this.grpDate.ResumeLayout(false);
            this.grpDate.PerformLayout();
            this.grpGeneral.ResumeLayout(false);
            this.grpGeneral.PerformLayout();
            this.grpPst.ResumeLayout(false);
            this.grpPst.PerformLayout();
            this.grpMsg.ResumeLayout(false);
            this.grpMsg.PerformLayout();
            this.grpIndex.ResumeLayout(false);
            this.grpIndex.PerformLayout();
            this.grpHtml.ResumeLayout(false);
            this.grpHtml.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
