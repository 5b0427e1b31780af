using System;
using System.Drawing;
using System.Windows.Forms;

namespace MBoxToPstConverter
{
    /// <summary>
    /// Single source of truth for the application's visual style.
    ///
    /// Call <see cref="ApplyMenu"/>, <see cref="ApplyRibbon"/> and
    /// <see cref="ApplyDialog"/> instead of repeating the same Color / Padding /
    /// Renderer boilerplate on every control and every dialog.
    /// </summary>
    internal static class AppTheme
    {
        /// <summary>
        /// Colors shared by the menu, the ribbon, the dialog header and the buttons, so one change
        /// here restyles all of them.
        /// </summary>
        public static readonly Color Blue = Color.FromArgb(0, 114, 198);
        public static readonly Color BluePressed = Color.FromArgb(0, 90, 158);
        public static readonly Color Ink = Color.FromArgb(50, 49, 48);
        public static readonly Color Page = Color.White;

        /// <summary>Blue bar, white caption, blue hover; drops open with white rows.</summary>
        public static void ApplyMenu(MenuStrip menu)
        {
            if (menu == null) return;
            menu.RenderMode = ToolStripRenderMode.Professional;
            menu.Renderer = new BlueMenuRenderer();
            menu.BackColor = Blue;
            menu.ForeColor = Color.White;
            menu.ImageScalingSize = new Size(16, 16);

            // Only top-level items and the drop each one owns directly are recolored here; rows
            // inside a drop get their colors from BlueMenuRenderer.
            foreach (ToolStripItem item in menu.Items)
            {
                item.ForeColor = Color.White;
                item.BackColor = Blue;
                // An item with no drop-down, such as a plain button on the bar, gets the bar
                // colors and nothing more.
                if (!(item is ToolStripDropDownItem owner)) continue;
                if (!(owner.DropDown is ToolStripDropDownMenu drop)) continue;
                drop.BackColor = Color.White;
                drop.ShowImageMargin = true;
                drop.ShowCheckMargin = false;
                drop.ImageScalingSize = new Size(16, 16);
            }
        }

        /// <summary>Ribbon: white drops, flat hover, Ink command text.</summary>
        public static void ApplyRibbon(ToolStrip strip)
        {
            if (strip == null) return;
            strip.RenderMode = ToolStripRenderMode.Professional;
            strip.Renderer = new RibbonRenderer();
            strip.BackColor = Color.FromArgb(243, 242, 241);

            foreach (ToolStripItem item in strip.Items)
            {
                // Items without a drop are not touched here; RibbonRenderer alone paints their
                // hover.
                if (!(item is ToolStripDropDownItem owner)) continue;

                if (owner.DropDown is ToolStripDropDownMenu drop)
                {
                    drop.BackColor = Color.White;
                    drop.Font = new Font("Segoe UI", 9f, FontStyle.Regular, GraphicsUnit.Point);
                    drop.Padding = new Padding(0, 4, 0, 4);
                    drop.ShowImageMargin = false;
                    drop.ShowCheckMargin = false;
                    // The drop gets its own renderer so its selected rows take the pale inset fill
                    // from OnRenderMenuItemBackground.
                    drop.Renderer = new RibbonRenderer();
                }

                // Give each command in the drop room to breathe.
                foreach (ToolStripItem command in owner.DropDownItems)
                {
                    command.ForeColor = Ink;
                    command.Font = new Font("Segoe UI", 9f, FontStyle.Regular, GraphicsUnit.Point);
                    // 12 on the left, 18 on the right and 6 above and below, so each command row
                    // is 12 points taller than its text.
                    command.Padding = new Padding(12, 6, 18, 6);
                }
            }
        }

        /// <summary>White page, blue title bar, primary/secondary buttons recolored.</summary>
        public static void ApplyDialog(Form form)
        {
            if (form == null) return;

            try
            {
                form.BackColor = Page;
                form.BackgroundImage = null;

                // The form font is set before the walk, so children that inherit it already report
                // Segoe UI and are skipped; only children with their own font are replaced.
                form.Font = new Font("Segoe UI", 9f, FontStyle.Regular, GraphicsUnit.Point);
                ApplyFont(form);

                // An existing title panel is styled in place; otherwise a new
                // header is inserted at the top of the dialog.
                Panel titleBar = FindTitleBar(form);
                // A header inserted by an earlier call is 40 high, docked top and holds one label,
                // so a second call finds and restyles it rather than adding another.
                if (titleBar != null) RestyleTitleBar(titleBar);
                else InsertHeader(form);

                // Runs after the font pass, so the minimum button height is applied to buttons
                // that already carry their final font.
                StyleButtons(form, form);
            }
            catch
            {
                // Styling must never be able to stop a dialog from opening.
            }
        }

        /// <summary>
        /// A short panel docked to the top edge that holds nothing but labels.
        /// </summary>
        private static Panel FindTitleBar(Form form)
        {
            // Only direct children of the form are searched, and the first match wins.
            foreach (Control control in form.Controls)
            {
                if (!(control is Panel panel)) continue;
                if (panel.Dock != DockStyle.Top) continue;
                // At most 52 pixels tall; a taller top panel is treated as content, not a title.
                if (panel.Height > 52) continue;

                bool holdsOnlyLabels = true;
                foreach (Control member in panel.Controls)
                {
                    if (!(member is Label)) holdsOnlyLabels = false;
                }
                // A panel with no children also passes, because the flag starts true.
                if (holdsOnlyLabels) return panel;
            }
            return null;
        }

        /// <summary>
        /// Paints the title panel blue and lets its labels show through in white.
        /// </summary>
        private static void RestyleTitleBar(Panel panel)
        {
            panel.BackColor = Blue;
            panel.BackgroundImage = null;

            foreach (Control control in panel.Controls)
            {
                if (!(control is Label label)) continue;
                label.ForeColor = Color.White;
                // Transparent lets the panel's blue show behind the text instead of the label's
                // own fill.
                label.BackColor = Color.Transparent;
            }
        }

        /// <summary>
        /// Relabels the header ApplyDialog inserted.
        /// </summary>
        public static void SetHeaderTitle(Form form, string title)
        {
            if (form == null) return;
            try
            {
                // The header is found only by its name among the form's direct children; when
                // ApplyDialog restyled an existing title bar instead, nothing carries this name
                // and the call does nothing.
                Control[] found = form.Controls.Find("appThemeHeader", false);
                if (found == null || found.Length == 0) return;
                if (!(found[0] is Panel panel)) return;

                foreach (Control control in panel.Controls)
                {
                    if (!(control is Label label)) continue;
                    // The three leading spaces match the indent InsertHeader gives the title; a
                    // null title leaves just the spaces. Only the first label is changed.
                    label.Text = "   " + (title ?? string.Empty);
                    break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Leads the dialog with a full‑width blue bar carrying its title.
        ///
        /// A dialog without docked controls is grown by the bar's height and
        /// its controls are moved down so the bar does not cover them.
        /// </summary>
        private static void InsertHeader(Form form)
        {
            // Guards against a second header when the dialog is styled twice.
            if (form.Controls.ContainsKey("appThemeHeader")) return;

            bool hasDockedChrome = false;
            foreach (Control control in form.Controls)
            {
                // Left- or right-docked controls do not count, so a form with only those still
                // gets the grow-and-shift treatment.
                if (control.Dock == DockStyle.Top || control.Dock == DockStyle.Fill || control.Dock == DockStyle.Bottom)
                    hasDockedChrome = true;
            }

            if (!hasDockedChrome)
            {
                // The bar is added on top of the page rather than carved out of
                // it, so every child moves down to make room.
                form.ClientSize = new Size(form.ClientSize.Width, form.ClientSize.Height + 40);

                // The snapshot is taken before the header is added, so the header itself is never
                // shifted. The resize has already moved bottom-anchored controls down, and
                // stretched those anchored to both edges, so these only give up the top 40.
                Control[] children = new Control[form.Controls.Count];
                form.Controls.CopyTo(children, 0);
                for (int i = 0; i < children.Length; i++)
                {
                    if ((children[i].Anchor & AnchorStyles.Bottom) == 0)
                        children[i].Top += 40;
                    else if ((children[i].Anchor & AnchorStyles.Top) != 0)
                        children[i].SetBounds(0, children[i].Top + 40, 0, children[i].Height - 40, BoundsSpecified.Y | BoundsSpecified.Height);
                }
            }

            Panel header = new Panel();
            header.Name = "appThemeHeader";
            header.Dock = DockStyle.Top;
            header.Height = 40;
            header.BackColor = Blue;

            Label title = new Label();
            title.Dock = DockStyle.Fill;
            title.Text = "   " + (form.Text ?? string.Empty);
            title.ForeColor = Color.White;
            title.BackColor = Blue;
            title.Font = new Font("Segoe UI", 12f, FontStyle.Bold, GraphicsUnit.Point);
            title.TextAlign = ContentAlignment.MiddleLeft;

            header.Controls.Add(title);
            form.Controls.Add(header);
            // Back of the z-order, so the bar docks first and sits above the dialog's own docked bars.
            header.SendToBack();
        }

        /// <summary>
        /// Segoe UI at 9pt for a window that carries its own title bar.
        ///
        /// Unlike <see cref="ApplyDialog"/>, nothing is recolored or relaid out;
        /// only the fonts change. Monospace fonts are preserved.
        /// </summary>
        public static void ApplyMainWindowFonts(Form form)
        {
            if (form == null) return;

            try
            {
                form.Font = new Font("Segoe UI", 9f, FontStyle.Regular, GraphicsUnit.Point);
                ApplyFont(form);
            }
            catch
            {
            }
        }

        private static void ApplyFont(Control root)
        {
            try
            {
                // Segoe UI and the two monospace families are kept as they are; any other family
                // is replaced at the same size and style.
                string name = root.Font.FontFamily.Name;
                if (name != "Segoe UI" && name != "Consolas" && name != "Courier New")
                {
                    float size = root.Font.Size;
                    // Only sizes under 8 are raised, straight to 9: 7.5 becomes 9, while 8.25
                    // stays 8.25.
                    if (size < 8f) size = 9f;
                    root.Font = new Font("Segoe UI", size, root.Font.Style, GraphicsUnit.Point);
                }
            }
            catch
            {
            }

            // The recursion sits outside the try, so a control whose font cannot be read or
            // replaced still has its children visited.
            foreach (Control child in root.Controls)
                ApplyFont(child);
        }

        private static void StyleButtons(Control root, Form form)
        {
            // Buttons with no caption, such as icon-only buttons, keep their look entirely.
            if (root is Button button && !string.IsNullOrEmpty(button.Text))
            {
                bool primary = form.AcceptButton == button || IsPrimaryCaption(button.Text);
                button.FlatStyle = FlatStyle.Flat;
                button.Cursor = Cursors.Hand;
                button.UseVisualStyleBackColor = false;
                // Any image is dropped, so a captioned button shows text only.
                button.Image = null;
                button.TextAlign = ContentAlignment.MiddleCenter;
                button.TextImageRelation = TextImageRelation.Overlay;
                button.FlatAppearance.BorderSize = 1;
                // Only ever grows a button, downward from its Top; taller buttons keep their
                // height.
                if (button.Height < 30) button.Height = 30;

                if (primary)
                {
                    button.BackColor = AppTheme.Blue;
                    button.ForeColor = Color.White;
                    button.FlatAppearance.BorderColor = AppTheme.Blue;
                    button.FlatAppearance.MouseOverBackColor = AppTheme.BluePressed;
                    button.FlatAppearance.MouseDownBackColor = AppTheme.BluePressed;
                }
                else
                {
                    button.BackColor = Color.White;
                    button.ForeColor = AppTheme.Ink;
                    button.FlatAppearance.BorderColor = Color.FromArgb(200, 198, 196);
                    button.FlatAppearance.MouseOverBackColor = Color.FromArgb(243, 242, 241);
                    button.FlatAppearance.MouseDownBackColor = Color.FromArgb(225, 223, 221);
                }
            }

            // Every nested container is walked, so buttons inside panels and group boxes are
            // styled too.
            foreach (Control child in root.Controls)
                StyleButtons(child, form);
        }

        /// <summary>
        /// A caption that commits rather than lets go, judged by the verb itself
        /// in addition to the form's <c>AcceptButton</c>.
        /// </summary>
        private static bool IsPrimaryCaption(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            // Trimmed and case-insensitive, so " ok " counts, but "&OK" does not equal "OK" and is
            // primary only as the AcceptButton.
            string caption = text.Trim();

            if (string.Equals(caption, "OK", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(caption, "Yes", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(caption, "Save", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(caption, "Continue", StringComparison.OrdinalIgnoreCase)) return true;
            // A substring match: any caption containing "convert", such as "Convert to PST",
            // counts as primary.
            if (caption.IndexOf("Convert", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            if (caption.IndexOf("Export Now", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return false;
        }
    }

    /// <summary>
    /// Paints the ribbon: flat hover fills for its buttons and drop rows,
    /// Ink text inside drops and Ink arrows on the bar.
    /// </summary>
    internal sealed class RibbonRenderer : ToolStripProfessionalRenderer
    {
        public RibbonRenderer() : base(new RibbonColorTable()) { }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            PaintRibbonItem(e);
        }

        // An item that owns a drop‑down is painted by the drop‑down‑button
        // primitive, which never passes through OnRenderButtonBackground — so it
        // must be painted here as well, or the command keeps its grey frame while
        // every adjacent single button goes flat.
        protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
        {
            PaintRibbonItem(e);
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            // Drop rows get the flat treatment; a menu item sitting on the ribbon itself goes
            // through PaintRibbonItem like the buttons.
            if (e.Item != null && e.Item.IsOnDropDown)
            {
                // A sub‑menu row — paint it flat rather than in the button's accent colour.
                if (e.Item.Selected)
                {
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(221, 235, 247)))
                    {
                        // Inset 4 pixels at each side and 1 at top and bottom; an unselected row
                        // paints nothing, so the white drop shows through.
                        e.Graphics.FillRectangle(brush,
                            new Rectangle(4, 1, e.Item.Width - 8, e.Item.Height - 2));
                    }
                }
                return;
            }

            PaintRibbonItem(e);
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // Only drop text is forced to Ink; items on the ribbon keep their own ForeColor.
            if (e.Item != null && e.Item.IsOnDropDown)
                e.TextColor = AppTheme.Ink;

            base.OnRenderItemText(e);
        }

        protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
        {
            // No shaded icon column is drawn.
        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            // Arrows inside a drop keep the default color; arrows on the bar use Ink.
            if (e.Item != null && e.Item.IsOnDropDown)
            {
                base.OnRenderArrow(e);
                return;
            }

            e.ArrowColor = AppTheme.Ink;
            base.OnRenderArrow(e);
        }

        private static void PaintRibbonItem(ToolStripItemRenderEventArgs e)
        {
            if (e.Item == null) return;

            bool hot = e.Item.Selected || e.Item.Pressed;
            // An idle item paints nothing, so the ribbon background shows through and no frame is
            // drawn.
            if (!hot) return;

            // Pressed wins over hover when both are set.
            Color fill = e.Item.Pressed
                ? Color.FromArgb(221, 235, 247)
                : Color.FromArgb(232, 230, 227);

            // Inset 2 pixels on each side: a 60 x 24 item is filled as 56 x 20 at (2, 2).
            Rectangle r = new Rectangle(2, 2, e.Item.Width - 4, e.Item.Height - 4);
            using (SolidBrush brush = new SolidBrush(fill))
            {
                e.Graphics.FillRectangle(brush, r);
            }
        }
    }

    /// <summary>Ribbon palette: a white ribbon drop with a grey hover, not the base blue.</summary>
    internal sealed class RibbonColorTable : ProfessionalColorTable
    {
        public override Color ToolStripDropDownBackground { get { return Color.White; } }
        public override Color MenuItemSelected { get { return Color.FromArgb(221, 235, 247); } }
        public override Color MenuItemSelectedGradientBegin { get { return Color.FromArgb(221, 235, 247); } }
        public override Color MenuItemSelectedGradientEnd { get { return Color.FromArgb(221, 235, 247); } }
        public override Color MenuItemPressedGradientBegin { get { return Color.FromArgb(221, 235, 247); } }
        public override Color MenuItemPressedGradientEnd { get { return Color.FromArgb(221, 235, 247); } }
        public override Color MenuItemBorder { get { return Color.FromArgb(221, 235, 247); } }
        public override Color MenuBorder { get { return Color.FromArgb(200, 198, 196); } }
        public override Color ImageMarginGradientBegin { get { return Color.White; } }
        public override Color ImageMarginGradientMiddle { get { return Color.White; } }
        public override Color ImageMarginGradientEnd { get { return Color.White; } }
        public override Color SeparatorDark { get { return Color.FromArgb(225, 223, 221); } }
        public override Color SeparatorLight { get { return Color.White; } }
        /// <summary>
        /// Same grey as the ribbon's BackColor, so the strip's border disappears into it.
        /// </summary>
        public override Color ToolStripBorder { get { return Color.FromArgb(243, 242, 241); } }
        public override Color ButtonSelectedHighlight { get { return Color.FromArgb(232, 230, 227); } }
        public override Color ButtonPressedHighlight { get { return Color.FromArgb(221, 235, 247); } }
    }

    /// <summary>
    /// A solid blue menu bar carrying white captions with a darker blue hover,
    /// and white drops with Ink rows and a pale highlight.
    /// </summary>
    internal sealed class BlueMenuRenderer : ToolStripProfessionalRenderer
    {
        public BlueMenuRenderer() : base(new BlueMenuColorTable()) { }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            if (e.Item == null) return;
            Rectangle bounds = new Rectangle(0, 0, e.Item.Width, e.Item.Height);

            if (e.Item.IsOnDropDown)
            {
                if (!e.Item.Selected) return;

                // A pale fill for the highlighted row of a drop — never the bar's own solid blue.
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(221, 235, 247)))
                {
                    e.Graphics.FillRectangle(brush,
                        new Rectangle(4, 1, e.Item.Width - 8, e.Item.Height - 2));
                }
                return;
            }

            // Top-level items are always filled, idle ones in Blue, so no base gradient or border
            // ever shows on the bar.
            Color fill = (e.Item.Selected || e.Item.Pressed)
                ? AppTheme.BluePressed
                : AppTheme.Blue;

            using (SolidBrush brush = new SolidBrush(fill))
            {
                e.Graphics.FillRectangle(brush, bounds);
            }
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // Captions on the blue bar are white; captions inside a drop use Ink.
            if (e.Item != null && !e.Item.IsOnDropDown && e.Item.Owner is MenuStrip)
                e.TextColor = Color.White;
            else
                e.TextColor = AppTheme.Ink;

            base.OnRenderItemText(e);
        }

        protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
        {
            // No shaded icon column — the drop is a single flat list.
        }
    }

    /// <summary>
    /// Menu surfaces only — the blue bar and its white drops.
    /// </summary>
    internal sealed class BlueMenuColorTable : ProfessionalColorTable
    {
        public override Color MenuStripGradientBegin { get { return AppTheme.Blue; } }
        public override Color MenuStripGradientEnd { get { return AppTheme.Blue; } }

        public override Color MenuItemSelected { get { return AppTheme.BluePressed; } }
        public override Color MenuItemSelectedGradientBegin { get { return AppTheme.BluePressed; } }
        public override Color MenuItemSelectedGradientEnd { get { return AppTheme.BluePressed; } }
        public override Color MenuItemPressedGradientBegin { get { return AppTheme.BluePressed; } }
        public override Color MenuItemPressedGradientEnd { get { return AppTheme.BluePressed; } }
        /// <summary>
        /// Same as the bar color, so a hovered caption shows no outline.
        /// </summary>
        public override Color MenuItemBorder { get { return AppTheme.Blue; } }
        public override Color MenuBorder { get { return Color.FromArgb(200, 198, 196); } }

        // Drops only — the base colors remain the driver for every surface that is
        // not a menu.
        public override Color ToolStripDropDownBackground { get { return Color.White; } }
        public override Color ImageMarginGradientBegin { get { return Color.White; } }
        public override Color ImageMarginGradientMiddle { get { return Color.White; } }
        public override Color ImageMarginGradientEnd { get { return Color.White; } }
        public override Color SeparatorDark { get { return Color.FromArgb(200, 198, 196); } }
        public override Color SeparatorLight { get { return Color.White; } }
    }
}
