using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Hides the tabstrip of a preview <see cref="TabControl"/> and supplies a
/// flat one in its place.
/// </summary>
internal static class PreviewTabStyle
{
    /// <summary>
    /// Replaces the tabstrip a <see cref="TabControl"/> draws with a flat one.
    ///
    /// The control's own tabs are collapsed to nothing, and a strip added
    /// above it switches between its pages instead. Every page stays loaded
    /// throughout.
    /// </summary>
    public static void Apply(TabControl tabs)
    {
        // The strip goes into the parent, so a TabControl not yet placed on a form is left
        // untouched and can be styled once it is.
        if (tabs == null || tabs.Parent == null) return;
        // One strip per parent: a second TabControl sharing the same parent gets no strip.
        if (tabs.Parent.Controls.ContainsKey("previewTabStrip")) return;

        tabs.Appearance = TabAppearance.FlatButtons;
        // With Fixed sizing every tab uses this size, collapsing the header row to a single pixel.
        tabs.ItemSize = new Size(0, 1);
        tabs.SizeMode = TabSizeMode.Fixed;
        tabs.Multiline = false;
        tabs.Padding = new Point(0, 0);

        foreach (TabPage page in tabs.TabPages)
        {
            page.BackColor = Color.White;
            page.UseVisualStyleBackColor = false;
            page.BorderStyle = BorderStyle.None;
        }

        // Added to the TabControl's parent rather than to the TabControl, so
        // nothing is nested and nothing pre‑existing is disturbed.
        PreviewTabStrip strip = new PreviewTabStrip(tabs);
        strip.Name = "previewTabStrip";
        strip.Dock = DockStyle.Top;
        strip.Height = 34;

        tabs.Parent.Controls.Add(strip);
        // Just behind the TabControl in the z-order, so the strip docks before it and sits above it.
        tabs.Parent.Controls.SetChildIndex(strip, tabs.Parent.Controls.GetChildIndex(tabs) + 1);
    }
}
