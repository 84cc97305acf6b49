/*
 * Builds a dark-themed ListView that can draw its own grid lines and column headers. It either
 * takes over the parent slot of an existing ListView or starts empty, and init sets the default
 * colors. EnableCustomPaint switches to owner drawing: items and subitems keep default rendering
 * and only headers are painted here. When the GridLines field is set, WndProc tracks scroll
 * direction from wheel and scrollbar messages and, after each WM_PAINT, draws column and row lines
 * over the painted control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

class darkList : ListView
{
    private const int WM_PAINT = 0x000F;
    private const int WM_VSCROLL = 0x0115;
    private const int WM_MOUSEWHEEL = 0x020A;

    /// <summary>
    /// scrollDown and lastScroll are updated in WndProc from scroll messages and pick the direction
    /// in which row lines are drawn.
    /// </summary>
    protected bool scrollDown;
    protected int lastScroll;
    protected bool enabledCustomPaint ;
    public Color GridLinesColor;
    /// <summary>
    /// Left null by init, so headers get a solid fill unless a subclass assigns colors for the
    /// gradient.
    /// </summary>
    protected Color[] ColumnsBackgroundColors;
    public Color ColumnForeColor;
    public Color DefaultBackground;
    public Color DefaultTextColor;
    /// <summary>
    /// This public field shares the name of the inherited GridLines property, so code inside this
    /// class reads the field, which controls only the custom line drawing.
    /// </summary>
    public bool GridLines = false;
    protected int ItemBottomLimit, VisibleHeight, ItemHeight;
    public bool enableColumnCurve = false;

    /// <summary>
    /// Only anchor, location, size and tab index are copied from the replaced ListView; its
    /// columns, items and event handlers are not. A ListView without a parent makes the first step
    /// throw, and the new control is disposed before the exception is rethrown.
    /// </summary>
    public darkList(ListView listView1)
    {
        try
        {
            var parent = listView1.Parent;
            parent.Controls.Remove(listView1);
            Anchor = listView1.Anchor;
            Location = listView1.Location;
            Size = listView1.Size;
            TabIndex = listView1.TabIndex;
            parent.Controls.Add(this);
            init();
        }
        catch (Exception err)
        {
            // Cleanup so we don't leak resources.
            Dispose(true);
            throw err;
        }
    }

    public darkList()
    {
        try
        {
            init();
        }
        catch (Exception err)
        {
            // Cleanup so we don't leak resources.
            Dispose(true);
            throw err;
        }
    }

    /// <summary>
    /// Native grid lines are switched off so only the custom colored lines from WndProc are
    /// visible.
    /// </summary>
    public void enableDarkGridLines()
    {
        GridLines = true;
        base.GridLines= false;
    }


    public void EnableCustomPaint()
    {
        this.BackColor = DefaultBackground;
        
        // The flag makes repeated calls subscribe the handlers only once, while the background
        // color is reapplied each time.
        if (!enabledCustomPaint)
        {
            this.OwnerDraw = true;
            this.DrawItem += new DrawListViewItemEventHandler(listView_DrawItem);
            this.DrawSubItem += new DrawListViewSubItemEventHandler(View_DrawSubItem);
            this.DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(listView_DrawColumnHeader);
            this.ColumnWidthChanged += new ColumnWidthChangedEventHandler(listView_ColumnWidthChanged);
        }
        enabledCustomPaint = true;
    }

    protected void init()
    {
        // Double buffering reduces flicker when the lines are redrawn over the control after each
        // paint.
        this.DoubleBuffered = true;
        enabledCustomPaint = false;

        DefaultBackground = System.Drawing.Color.FromArgb(37, 37, 38);
        DefaultTextColor = System.Drawing.Color.FromArgb(218, 218, 218);
        GridLinesColor = System.Drawing.Color.FromArgb(63, 63, 70);
        enableColumnCurve = false;
        ColumnForeColor = DefaultTextColor;
        ColumnsBackgroundColors = null;
    }

    protected override void WndProc(ref Message m)
    {
        if (m.Msg == WM_MOUSEWHEEL)
        {
            // when scrolling, adjust the lines for when it
            // goes the other way
            IntPtr wTemp;
            wTemp = m.WParam;

            // The high word of WM_MOUSEWHEEL's wParam is the signed wheel delta; masking off the
            // low word leaves it negative when the wheel turns toward the user, taken here as
            // scrolling down.
            if (((int)wTemp.ToInt64() & ~0xFFFF) < 0)
                scrollDown = true;
            else 
                scrollDown = false;
        }
        if (m.Msg == WM_VSCROLL)
        {
            IntPtr wTemp;
            wTemp = m.WParam;
            // For WM_VSCROLL the high word is the scroll position; a larger value than last time
            // means the view moved down.
            Int32 temp = wTemp.ToInt32() >> 16;

            if (temp > lastScroll)
                scrollDown = true;
            else
                scrollDown = false;
            lastScroll = temp;
        }

        // The base paints first, so the lines drawn afterwards sit on top of the default
        // rendering.
        base.WndProc(ref m);


        if (m.Msg == WM_PAINT && GridLines == true)
        {
            // Grab your device context.
            if (Items.Count > 0 && View == System.Windows.Forms.View.Details)
            {
                using Graphics g = this.CreateGraphics();
                using Pen p = new Pen(GridLinesColor);
                IntPtr myHandle;
                myHandle = m.HWnd;
                // Lines start at the negated horizontal scroll offset so they follow columns
                // scrolled sideways; with an offset of 30 and widths 100 and 50, lines fall at x =
                // 70 and x = 120.
                int sp = -Module1.GetScrollPos((int)myHandle.ToInt64(), 0);   // 0 = SB_HORZ
                try
                {
                    for (int i = 0; i < this.Columns.Count; i++)
                    {
                        sp = this.Columns[i].Width + sp;
                        g.DrawLine(p, new System.Drawing.Point(sp, this.ClientSize.Height),
                                        new System.Drawing.Point(sp, 0));
                    }
                    
                    // Draw horizontal Lines
                    if (Items[0] != null)
                    {
                        ItemBottomLimit = Items[0].Bounds.Bottom - 1;
                        // Row spacing comes from the first item only, so all rows are assumed to
                        // be the same height as item 0.
                        VisibleHeight = this.Height - Items[0].Bounds.Y;
                        ItemHeight = Items[0].Bounds.Height;

                        // When scrolling down, lines are drawn from the bottom upward, otherwise
                        // from item 0 downward. For example, with item 0 at Y = 24 and height 17
                        // and a control 200 high, the limit is 40 and the visible height 176:
                        // downward gives 40, 57, ..., 159, while upward starts at 10 * 17 + 40 =
                        // 210 and steps back to 40.
                        for (int i = (scrollDown == true) ? ((VisibleHeight / Items[0].Bounds.Height) * Items[0].Bounds.Height) + ItemBottomLimit : ItemBottomLimit;
                                (scrollDown == true) ? i >= ItemBottomLimit : i < VisibleHeight;
                                i = (scrollDown == true) ? -ItemHeight + i : ItemHeight + i)
                        {
                            // The loop stops if a line would land at y = -1.
                            if (i == -1)
                            {
                                break;
                            }
                            g.DrawLine(p, new System.Drawing.Point(0, i),
                                           new System.Drawing.Point(this.ClientSize.Width, i));
                        }
                    }
                    

                }
                catch (Exception e)
                {

                }
            }
        }
    }

    protected void listView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
    {
        // Invalidating repaints the whole control so the vertical lines move to the new column
        // edges.
        this.Invalidate();
    }

    protected void View_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
    {
        Rectangle rect = e.Bounds;
        e.DrawDefault = true;
    }

    protected void listView_DrawItem(object sender, DrawListViewItemEventArgs e)
    {
        // Items keep default rendering; only headers are custom-drawn while OwnerDraw is on.
        e.DrawDefault = true;
    }

    protected void listView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
    {
        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
        e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;

        // draw background gradient
        if (ColumnsBackgroundColors != null)
        {
            Color startColor = Color.Black;
            Color endColor = Color.Black;

            using System.Drawing.Drawing2D.LinearGradientBrush myBrushB = new System.Drawing.Drawing2D.LinearGradientBrush(e.Bounds, startColor, endColor, 90, false);
            // Stops are spread evenly from 0 to 1, e.g. three colors sit at 0, 0.5 and 1, and the
            // angle of 90 makes the gradient run vertically.
            System.Drawing.Drawing2D.ColorBlend blend = new System.Drawing.Drawing2D.ColorBlend(ColumnsBackgroundColors.Length);

            for (int i = 0; i < ColumnsBackgroundColors.Length; i++)
            {
                float position = (float)((float)i / (float)(ColumnsBackgroundColors.Length - 1));
                blend.Positions[i] = position;
            }

            blend.Colors = ColumnsBackgroundColors;
            myBrushB.InterpolationColors = blend;

            e.Graphics.FillRectangle(myBrushB, e.Bounds);
        }
        else
        {
            using SolidBrush myBrushA = new SolidBrush(Color.FromArgb(51, 51, 51));
            e.Graphics.FillRectangle(myBrushA, e.Bounds);
        }

        // draw text
        using StringFormat sf = new StringFormat();
        sf.Alignment = StringAlignment.Near;
        sf.LineAlignment = StringAlignment.Center;
        using SolidBrush FGBrush = new SolidBrush(ColumnForeColor);
        Rectangle rec = e.Bounds;
        // Text is inset 5 pixels from the left edge and centered vertically.
        rec.X = rec.X + 5;
        RectangleF myTextBox = rec;
        e.Graphics.DrawString(e.Header.Text, e.Font, FGBrush, myTextBox, sf);
        

        // draw lines
        if (e.Bounds.X > 0)
        {
            using Pen drawPen = new Pen(GridLinesColor);
            e.Graphics.DrawLine(drawPen, new System.Drawing.Point(e.Bounds.X, e.Bounds.Y), new System.Drawing.Point(e.Bounds.X, e.Bounds.Height));
        }
        // draw curve
        if (enableColumnCurve == true)
        {
            using SolidBrush brush3 = new SolidBrush(Color.FromArgb(25, 255, 255, 255));
            int x = (e.Bounds.Width - 20);
            System.Drawing.Point A = new System.Drawing.Point(e.Bounds.X + x, 0);
            System.Drawing.Point B = new System.Drawing.Point(e.Bounds.Width + e.Bounds.X + 20, -20);
            System.Drawing.Point C = new System.Drawing.Point(e.Bounds.Width + e.Bounds.X, e.Bounds.Height);
            x = (e.Bounds.Width - 20);
            System.Drawing.Point D = new System.Drawing.Point(e.Bounds.X + x, e.Bounds.Height + 20);
            System.Drawing.Point E = new System.Drawing.Point(e.Bounds.Width + e.Bounds.X - 15, e.Bounds.Height / 2);
            System.Drawing.Point[] points = { A, B, C, D, E };
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.FillClosedCurve(brush3, points, System.Drawing.Drawing2D.FillMode.Winding, -0.4f);
        }
    }
}
