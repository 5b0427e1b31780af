/*
 * Checks `PreviewTabStyle.Apply`, which replaces a docked `TabControl`'s own headers with a strip
 * control named "previewTabStrip" placed above it. The strip's private members are reached by
 * reflection: its visible tab indexes, its "more" button, its overflow menu and its click handler.
 * A tab control with no parent is left as it was.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace MBoxToPstConverter.Tests
{
    public class TabStripTests
    {
        private static object Call(Control strip, string method, params object[] args)
        {
            // A `Control` argument is typed as `object` so the lookup matches an event handler's
            // `sender` parameter; every other argument uses its own runtime type.
            Type[] types = args.Select(a => a is Control ? typeof(object) : a.GetType()).ToArray();
            return strip.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, types, null).Invoke(strip, args);
        }

        [Fact]
        public void SelectedTabStaysShownAndTheRestOverflowIntoTheMenu()
        {
            using (Form form = new Form())
            {
                // At 320 pixels wide, six tabs with long titles cannot all fit, so some must
                // overflow.
                form.ClientSize = new Size(320, 200);
                TabControl tabs = new TabControl();
                tabs.Dock = DockStyle.Fill;
                for (int i = 0; i < 6; i++) tabs.TabPages.Add("Preview page " + i);
                form.Controls.Add(tabs);
                PreviewTabStyle.Apply(tabs);
                form.Show();

                Control strip = form.Controls["previewTabStrip"];
                // An item size of (0, 1) collapses the native tab headers, and the tab control
                // starts right where the strip ends.
                Assert.Equal(new Size(0, 1), tabs.ItemSize);
                Assert.Equal(strip.Bottom, tabs.Top);
                // Choosing the last tab checks that the selected tab is always among those shown,
                // even when earlier tabs are hidden.
                tabs.SelectedIndex = 5;
                List<int> shown = (List<int>)Call(strip, "VisibleIndexes");
                Assert.Contains(5, shown);
                Assert.True(shown.Count < 6);

                Button more = TestFiles.Field<Button>(strip, "_btnMore");
                Assert.True(more.Visible);
                more.PerformClick();
                ContextMenuStrip menu = TestFiles.Field<ContextMenuStrip>(strip, "_menu");
                // The menu lists exactly the hidden tabs, in tab order.
                Assert.Equal(Enumerable.Range(0, 6).Except(shown).Select(i => "Preview page " + i), menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
                menu.Close();

                // A left click at (10, 10) falls on the first shown tab, so that tab becomes
                // selected.
                Call(strip, "OnMouseClick", strip, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                Assert.Equal(shown[0], tabs.SelectedIndex);
            }
        }

        [Fact]
        public void TabControlWithoutParentIsLeftAlone()
        {
            using (TabControl tabs = new TabControl())
            {
                Size before = tabs.ItemSize;
                // With no parent there is nowhere to put a strip, so the appearance and item size
                // stay as they were.
                PreviewTabStyle.Apply(tabs);
                Assert.Equal(TabAppearance.Normal, tabs.Appearance);
                Assert.Equal(before, tabs.ItemSize);
            }
        }
    }
}
