/*
 * Draws a one-row tab bar for a TabControl it does not own, mirroring its pages and setting its
 * SelectedIndex on click. Handlers on the TabControl recompute the layout whenever pages are
 * added, removed or selected. LayoutOverflow stores how many tabs fit in _visibleCount.
 * VisibleIndexes turns that count into page indexes: the selected page plus the earliest others.
 * Painting and hit-testing both place tabs through GetTabBounds, so drawn and clickable areas
 * coincide, and the "..." button lists the hidden pages in a menu.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Single-line preview tab bar. Keeps the selected tab visible and moves the
/// remaining tabs into an overflow menu when they do not fit.
/// </summary>
internal sealed class PreviewTabStrip : Panel
{
    /// <summary>
    /// Hover serves both as the "..." button's mouse-over colour and as the tab hover fill, so the
    /// two look alike.
    /// </summary>
    private static readonly Color Strip = Color.FromArgb(248, 248, 248);
    private static readonly Color Line = Color.FromArgb(225, 223, 221);
    private static readonly Color Blue = Color.FromArgb(0, 114, 198);
    private static readonly Color Ink = Color.FromArgb(80, 78, 76);
    private static readonly Color Hover = Color.FromArgb(232, 230, 227);

    private readonly TabControl _tabs;
    private readonly Button _btnMore;
    private readonly ContextMenuStrip _menu;
    /// <summary>
    /// Page index under the pointer, or -1 when none; a repaint happens only when it changes.
    /// </summary>
    private int _hover;
    /// <summary>
    /// Written by LayoutOverflow and read by VisibleIndexes; 0 with no pages, otherwise at least 1.
    /// </summary>
    private int _visibleCount;

    public PreviewTabStrip(TabControl tabs)
    {
        _tabs = tabs;
        _hover = -1;
        BackColor = Strip;
        Font = new Font("Segoe UI", 9.0f);
        // OnPaint draws the whole strip itself; double buffering avoids flicker on repaint, and
        // ResizeRedraw repaints the strip on every resize.
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                 ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

        _menu = new ContextMenuStrip();
        _menu.Font = Font;
        _menu.ShowImageMargin = false;

        _btnMore = new Button();
        _btnMore.Text = "...";
        _btnMore.FlatStyle = FlatStyle.Flat;
        _btnMore.FlatAppearance.BorderSize = 0;
        _btnMore.FlatAppearance.MouseOverBackColor = Hover;
        _btnMore.BackColor = Strip;
        _btnMore.ForeColor = Ink;
        _btnMore.Font = new Font("Segoe UI", 11.0f, FontStyle.Bold);
        _btnMore.Size = new Size(34, 28);
        _btnMore.Cursor = Cursors.Hand;
        _btnMore.Visible = false;
        _btnMore.Click += OnMoreClick;
        Controls.Add(_btnMore);

        _tabs.SelectedIndexChanged += OnTabsChanged;
        _tabs.ControlAdded += OnTabsChanged;
        _tabs.ControlRemoved += OnTabsChanged;
        // The caller keeps the TabControl, so a disposed strip unhooks from it and lets go of
        // its menu and fonts, which are not among its controls.
        Font stripFont = Font;
        Font moreFont = _btnMore.Font;
        Disposed += delegate
        {
            _tabs.SelectedIndexChanged -= OnTabsChanged;
            _tabs.ControlAdded -= OnTabsChanged;
            _tabs.ControlRemoved -= OnTabsChanged;
            _menu.Dispose();
            moreFont.Dispose();
            stripFont.Dispose();
        };
        Resize += delegate { LayoutOverflow(); Invalidate(); };
        MouseMove += OnMouseMove;
        MouseLeave += delegate { _hover = -1; Invalidate(); };
        MouseClick += OnMouseClick;
        // Layout also runs once the handle exists, so the visible count is worked out for the
        // width the strip actually has then.
        HandleCreated += delegate { LayoutOverflow(); };
    }

    private void OnTabsChanged(object sender, EventArgs e)
    {
        Invalidate();
        LayoutOverflow();
    }

    /// <summary>
    /// Text width plus 22 px of padding, never under 58 px. A 40 px caption gives 62, and a 20 px
    /// or empty caption gives 58.
    /// </summary>
    private int MeasureTabWidth(string text)
    {
        Size size = TextRenderer.MeasureText(text ?? string.Empty, Font);
        return Math.Max(58, size.Width + 22);
    }

    private void LayoutOverflow()
    {
        if (_tabs == null || _tabs.TabCount == 0)
        {
            _visibleCount = 0;
            _btnMore.Visible = false;
            return;
        }

        // The overflow button's width is reserved on the right whenever some tabs overflow.
        int buttonWidth = _btnMore.Width;
        // Keeps 8 px spare, about the 6 px left offset used by GetTabBounds plus a small right
        // gap.
        int available = ClientSize.Width - 8;
        // No selection (-1) is treated as the first page.
        int selected = Math.Max(0, _tabs.SelectedIndex);
        int total = 0;
        for (int i = 0; i < _tabs.TabCount; i++) total += MeasureTabWidth(_tabs.TabPages[i].Text);

        if (total <= available)
        {
            _visibleCount = _tabs.TabCount;
            _btnMore.Visible = false;
            return;
        }

        // Once not all tabs fit, the button's width is taken off. For example, with a 442 px
        // client width, 434 less the 34 px button leaves 400.
        available -= buttonWidth;
        // The selected tab is counted first so it always stays visible. With it at 100 px and
        // others at 120 px, two others fit (340 px) and the third (460 px) stops the loop, giving
        // 3.
        int usedWidth = MeasureTabWidth(_tabs.TabPages[selected].Text);
        int visible = 1;
        for (int i = 0; i < _tabs.TabCount; i++)
        {
            if (i == selected) continue;
            int candidate = MeasureTabWidth(_tabs.TabPages[i].Text);
            // The loop stops at the first tab that does not fit rather than trying narrower later
            // ones, so the visible set is the selected tab plus a leading run of the others.
            if (usedWidth + candidate > available) break;
            usedWidth += candidate;
            visible++;
        }
        _visibleCount = Math.Max(1, visible);
        _btnMore.Visible = _visibleCount < _tabs.TabCount;
        _btnMore.Location = new Point(ClientSize.Width - _btnMore.Width - 2, 3);
        _btnMore.BringToFront();
    }

    /// <summary>
    /// Rebuilds the choice LayoutOverflow counted, the selected page plus the earliest other
    /// indexes, then sorts them so tabs keep their TabControl order on screen.
    /// </summary>
    private List<int> VisibleIndexes()
    {
        List<int> result = new List<int>();
        if (_tabs == null || _tabs.TabCount == 0) return result;
        if (_visibleCount >= _tabs.TabCount)
        {
            for (int i = 0; i < _tabs.TabCount; i++) result.Add(i);
            return result;
        }

        int selected = Math.Max(0, _tabs.SelectedIndex);
        result.Add(selected);
        for (int i = 0; i < _tabs.TabCount && result.Count < _visibleCount; i++)
        {
            if (i == selected) continue;
            result.Add(i);
        }
        result.Sort();
        return result;
    }

    /// <summary>
    /// Left edge is 6 px plus the widths of the visible tabs drawn before it. With widths 62 and
    /// 80, the second tab starts at x = 68; each tab spans the strip height less 2 px above and
    /// below.
    /// </summary>
    private Rectangle GetTabBounds(int visualIndex, List<int> visible)
    {
        int x = 6;
        for (int i = 0; i < visualIndex; i++) x += MeasureTabWidth(_tabs.TabPages[visible[i]].Text);
        int w = MeasureTabWidth(_tabs.TabPages[visible[visualIndex]].Text);
        return new Rectangle(x, 2, w, Height - 4);
    }

    /// <summary>
    /// Returns the TabPages index, not the on-screen position, or -1 when the point is outside
    /// every drawn tab.
    /// </summary>
    private int HitTest(Point location)
    {
        List<int> visible = VisibleIndexes();
        for (int i = 0; i < visible.Count; i++)
        {
            if (GetTabBounds(i, visible).Contains(location)) return visible[i];
        }
        return -1;
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        int old = _hover;
        _hover = HitTest(e.Location);
        if (old != _hover) Invalidate();
    }

    private void OnMouseClick(object sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left) return;
        int hit = HitTest(e.Location);
        // Setting SelectedIndex raises SelectedIndexChanged, so OnTabsChanged redoes the layout
        // and repaint.
        if (hit >= 0 && hit < _tabs.TabCount) _tabs.SelectedIndex = hit;
    }

    private void OnMoreClick(object sender, EventArgs e)
    {
        // The menu is rebuilt on each click, so it always matches the current pages and selection.
        _menu.Items.Clear();
        List<int> visible = VisibleIndexes();
        for (int i = 0; i < _tabs.TabCount; i++)
        {
            if (visible.Contains(i)) continue;
            ToolStripMenuItem item = new ToolStripMenuItem(_tabs.TabPages[i].Text);
            // A C# for variable is shared across iterations, so each item copies its own index;
            // without the copy every item would select the same, past-the-end index.
            int index = i;
            item.Click += delegate { _tabs.SelectedIndex = index; };
            _menu.Items.Add(item);
        }
        // Opens directly below the button, and only when there are hidden pages to list.
        if (_menu.Items.Count > 0) _menu.Show(_btnMore, new Point(0, _btnMore.Height));
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        using (SolidBrush back = new SolidBrush(Strip))
            g.FillRectangle(back, ClientRectangle);
        using (Pen border = new Pen(Line))
            g.DrawLine(border, 0, Height - 1, Width, Height - 1);

        List<int> visible = VisibleIndexes();
        using (Pen active = new Pen(Blue, 2.0f))
        {
            for (int visual = 0; visual < visible.Count; visual++)
            {
                int i = visible[visual];
                Rectangle r = GetTabBounds(visual, visible);
                // A -1 SelectedIndex matches no tab, so nothing is drawn as selected even though
                // layout treats -1 as the first page.
                bool selected = i == _tabs.SelectedIndex;
                if (!selected && i == _hover)
                {
                    Rectangle hoverRect = r;
                    hoverRect.Inflate(-2, -2);
                    using (SolidBrush hoverBrush = new SolidBrush(Hover))
                        g.FillRectangle(hoverBrush, hoverRect);
                }

                // EndEllipsis cuts captions wider than their box. The selected tab gets blue text
                // and a 2 px underline inset 8 px from each side, and only unselected tabs get the
                // hover fill.
                TextRenderer.DrawText(g, _tabs.TabPages[i].Text, Font, r,
                    selected ? Blue : Ink,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                if (selected) g.DrawLine(active, r.Left + 8, r.Bottom - 2, r.Right - 8, r.Bottom - 2);
            }
        }
    }
}
