/*
 * Shows a borderless, themed replacement for the standard message box and returns which button
 * closed it. Every static Show overload funnels into the owner overload. That overload builds the
 * dialog, shows it modally and reads the private result field, which the footer buttons and the
 * title-bar close button set before closing. The constructor lays out a title bar, an icon and
 * message area and a footer, then makes the window taller for longer text. BuildButtons and
 * CreateFooterButton fill the footer from the MessageBoxButtons value, and MakeIcon paints the
 * round icon. If building or showing the dialog throws, the standard MessageBox is shown instead.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace MBoxToPstConverter
{
    internal sealed class AppMessage : Form
    {
        private readonly Label _lblTitle;
        private readonly Label _lblMessage;
        private readonly Panel _pnlFooter;
        private readonly PictureBox _picIcon;
        /// <summary>
        /// Stays None unless a click sets it; Show turns None into Cancel, so closing the window
        /// any other way reads as Cancel.
        /// </summary>
        private DialogResult _result = DialogResult.None;
        private AppMessage(string text, string caption,
                   MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // With no system frame the window draws its own one-pixel border in AppMessage_Paint,
            // and the one-pixel Padding keeps the docked panels from covering that border.
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            BackColor = Color.White;
            Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point);
            ClientSize = new Size(460, 190);
            Padding = new Padding(1);
            Paint += AppMessage_Paint;
            var titleBar = new Panel();
            titleBar.Dock = DockStyle.Top;
            titleBar.Height = 40;
            titleBar.BackColor = AppTheme.Blue;
            _lblTitle = new Label();
            _lblTitle.AutoSize = false;
            _lblTitle.Dock = DockStyle.Fill;
            _lblTitle.Text = string.IsNullOrEmpty(caption) ? Lang.T("Message") : caption;
            _lblTitle.ForeColor = Color.White;
            _lblTitle.Font = new Font("Segoe UI", 10F, FontStyle.Bold, GraphicsUnit.Point);
            _lblTitle.TextAlign = ContentAlignment.MiddleLeft;
            // The 36-pixel right padding leaves room for the close button docked over the right
            // end of the title bar.
            _lblTitle.Padding = new Padding(14, 0, 36, 0);
            titleBar.Controls.Add(_lblTitle);
            var btnClose = new Button();
            btnClose.Text = "×";
            btnClose.FlatStyle = FlatStyle.Flat;
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.FlatAppearance.MouseOverBackColor = AppTheme.BluePressed;
            btnClose.FlatAppearance.MouseDownBackColor = AppTheme.BluePressed;
            btnClose.BackColor = AppTheme.Blue;
            btnClose.ForeColor = Color.White;
            btnClose.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point);
            btnClose.Size = new Size(36, 40);
            btnClose.Dock = DockStyle.Right;
            btnClose.Cursor = Cursors.Hand;
            // The close button sets the result to Cancel itself, so Show reports Cancel without
            // relying on the None fallback.
            btnClose.Click += (a, b) => { _result = DialogResult.Cancel; Close(); };
            titleBar.Controls.Add(btnClose);
            var content = new Panel();
            content.Dock = DockStyle.Fill;
            content.BackColor = Color.FromArgb(248, 248, 248);
            content.Padding = new Padding(18, 18, 18, 8);
            _picIcon = new PictureBox();
            _picIcon.Size = new Size(36, 36);
            _picIcon.Location = new Point(18, 22);
            _picIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            _picIcon.Image = MakeIcon(icon);
            // A PictureBox does not dispose its image, so the drawn icon goes with the dialog.
            Image iconImage = _picIcon.Image;
            Disposed += (s, e) => iconImage.Dispose();
            content.Controls.Add(_picIcon);
            _lblMessage = new Label();
            _lblMessage.AutoSize = false;
            _lblMessage.Location = new Point(66, 18);
            _lblMessage.Size = new Size(370, 70);
            _lblMessage.ForeColor = AppTheme.Ink;
            _lblMessage.Font = new Font("Segoe UI", 9.5F, FontStyle.Regular, GraphicsUnit.Point);
            _lblMessage.Text = text ?? string.Empty;
            content.Controls.Add(_lblMessage);
            _pnlFooter = new Panel();
            _pnlFooter.Dock = DockStyle.Bottom;
            _pnlFooter.Height = 56;
            _pnlFooter.BackColor = Color.FromArgb(243, 242, 241);
            // Draws a thin separator line along the top edge of the footer.
            _pnlFooter.Paint += (s, e) => {
                  using (var p = new Pen(Color.FromArgb(225, 223, 221)))
                e.Graphics.DrawLine(p, 0, 0, _pnlFooter.Width, 0);
            };
            // Buttons are built before the footer is docked into the form, so their first
            // positions use the panel's width at this moment; the Resize handler added in
            // BuildButtons centres them again when docking changes that width.
            BuildButtons(buttons);
            // The Fill panel is added first: docking lays out from the last-added control back, so
            // the title bar and footer claim their edges and the content gets the space between
            // them.
            Controls.Add(content);
            Controls.Add(_pnlFooter);
            Controls.Add(titleBar);
            // Each line past the second adds 16 pixels. A five-line message gives (5 - 2) * 16 =
            // 48, so the window becomes 238 high and the label 118. One or two lines add nothing,
            // and growth is capped at 120, so the window is at most 310 high.
            int extraLines = Math.Max(0, (((_lblMessage.Text ?? string.Empty).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None).Length) - 2) * 16);
            ClientSize = new Size(460, 190 + Math.Min(extraLines, 120));
            _lblMessage.Height = 70 + Math.Min(extraLines, 120);
        }

        /// <summary>
        /// Paints the one-pixel blue frame at the client edge; the width and height minus one keep
        /// the right and bottom lines inside the visible area.
        /// </summary>
        private void AppMessage_Paint(object sender, PaintEventArgs e)
        {
                  using (var p = new Pen(AppTheme.Blue, 1))
                e.Graphics.DrawRectangle(p, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }

        /// <summary>
        /// Maps the button set to captions and results in display order; any value not listed, such
        /// as OK or AbortRetryIgnore, gets a single OK button.
        /// </summary>
        private void BuildButtons(MessageBoxButtons buttons)
        {
            string[] captions;
            DialogResult[] results;
            switch (buttons)
            {
                case MessageBoxButtons.YesNo: captions = new [] { Lang.T("Yes"), Lang.T("No") }; results = new [] { DialogResult.Yes, DialogResult.No }; break;
                case MessageBoxButtons.YesNoCancel: captions = new [] { Lang.T("Yes"), Lang.T("No"), Lang.T("Cancel") }; results = new [] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
                case MessageBoxButtons.OKCancel: captions = new [] { Lang.T("OK"), Lang.T("Cancel") }; results = new [] { DialogResult.OK, DialogResult.Cancel }; break;
                case MessageBoxButtons.RetryCancel: captions = new [] { Lang.T("Retry"), Lang.T("Cancel") }; results = new [] { DialogResult.Retry, DialogResult.Cancel }; break;
                default: captions = new [] { Lang.T("OK") }; results = new [] { DialogResult.OK }; break;
            }

            int width = 88;
            int gap = 10;
            // Centres the row. Three buttons take 3 * 88 + 2 * 10 = 284 pixels, so on a 460-wide
            // footer the first starts at 230 - 142 = 88, and never closer than 12 pixels to the
            // left edge.
            int total = captions.Length * width + (captions.Length - 1) * gap;
            int left = Math.Max(12, (_pnlFooter.Width > 0 ? _pnlFooter.Width : 460) / 2 - total / 2);
            for (int i = 0; i < captions.Length; i++)
            {
                var btn = CreateFooterButton(captions[i], results[i], i == 0);
                btn.Location = new Point(left + i * (width + gap), 13);
                _pnlFooter.Controls.Add(btn);
                // The first button is the Enter default. Escape maps to the last Cancel or No
                // button added, so it is Cancel for YesNoCancel and No for YesNo.
                if (i == 0) AcceptButton = btn;
                if (results[i] == DialogResult.Cancel || results[i] == DialogResult.No) CancelButton = btn;
            }
            // Re-centres on resize by walking the footer's children in index order, which is the
            // order the loop above added them.
            _pnlFooter.Resize += (s, e) => {
                int left2 = Math.Max(12, _pnlFooter.ClientSize.Width / 2 - total / 2);
                for (int j = 0; j < _pnlFooter.Controls.Count; j++)
                {
                    var ctl = _pnlFooter.Controls[j];
                    ctl.Left = left2 + j * (width + gap);
                }
            };
        }

        private Button CreateFooterButton(string text, DialogResult result, bool primary)
        {
            var b = new Button();
            b.Text = text;
            b.Size = new Size(88, 30);
            b.FlatStyle = FlatStyle.Flat;
            b.Cursor = Cursors.Hand;
            b.UseVisualStyleBackColor = false;
            b.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point);
            // Only an affirmative first button gets the grey fill and darker border that mark it
            // as primary; a Cancel or No button keeps the plain white style.
            if (primary && (result == DialogResult.Yes || result == DialogResult.OK || result == DialogResult.Retry))
            {
                b.BackColor = Color.FromArgb(243, 242, 241);
                b.ForeColor = AppTheme.Ink;
                b.FlatAppearance.BorderColor = Color.FromArgb(160, 158, 156);
            }
            else
            {
                b.BackColor = Color.White;
                b.ForeColor = AppTheme.Ink;
                b.FlatAppearance.BorderColor = Color.FromArgb(200, 198, 196);
            }
            b.FlatAppearance.BorderSize = 1;
            // Sets both the private field read by Show and the form's DialogResult before closing.
            b.Click += (s, e) => { _result = result; DialogResult = result; Close(); };
            return b;
        }

        /// <summary>
        /// Draws a 32-pixel filled circle with a white symbol on a transparent 36x36 bitmap: amber
        /// "!" for Exclamation (same value as Warning), dark red "!" for Hand (same value as
        /// Error), blue "?" for Question and blue "i" otherwise. The caller owns the returned
        /// bitmap.
        /// </summary>
        private static Image MakeIcon(MessageBoxIcon icon)
        {
            var bmp = new Bitmap(36, 36);
            using (var g = Graphics.FromImage(bmp))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);
                Color color = AppTheme.Blue;
                string symbol = "?";
                if (icon == MessageBoxIcon.Exclamation) { color = Color.FromArgb(214, 158, 46); symbol = "!"; }
                else if (icon == MessageBoxIcon.Hand) { color = Color.FromArgb(164, 38, 44); symbol = "!"; }
                else if (icon == MessageBoxIcon.Asterisk) { color = AppTheme.Blue; symbol = "i"; }
                else if (icon == MessageBoxIcon.Question) { color = AppTheme.Blue; symbol = "?"; }
                else { color = AppTheme.Blue; symbol = "i"; }
                using (var b = new SolidBrush(color))
                using (var w = new SolidBrush(Color.White))
                using (var f = new Font("Segoe UI", 16F, FontStyle.Bold, GraphicsUnit.Pixel))
                using (var fmt = new StringFormat())
                {
                    fmt.Alignment = StringAlignment.Center;
                    fmt.LineAlignment = StringAlignment.Center;
                  g.FillEllipse(b, 2, 2, 32, 32);
                    g.DrawString(symbol, f, w, new RectangleF(2, 2, 32, 32), fmt);
                }
            }
            return bmp;
        }

        /// <summary>
        /// Shortest form: one OK button, the information icon and the caption "Message".
        /// </summary>
        public static DialogResult Show(string text)
        {
            return Show(null, text, "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult Show(string text, string caption)
        {
            return Show(null, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            return Show(null, text, caption, buttons, MessageBoxIcon.Information);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(null, text, caption, buttons, icon);
        }

        /// <summary>
        /// If creating or showing the custom dialog fails, the standard MessageBox is shown with
        /// the same arguments, and if that also throws the result is Cancel.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            try
            {
                using (var dialog = new AppMessage(text, caption, buttons, icon))
                {
                    if (owner == null) dialog.ShowDialog(); else dialog.ShowDialog(owner);
                    // Leaving the using block disposes the dialog, and its Disposed handler also
                    // frees the drawn icon bitmap.
                    return dialog._result == DialogResult.None ? DialogResult.Cancel : dialog._result;
                }
            }
            catch {
                try { return MessageBox.Show(owner, text, caption, buttons, icon); }
                catch { return DialogResult.Cancel; }
            }
        }
    }
}
