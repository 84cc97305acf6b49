using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>
/// ListView that owner-draws its column headers in dark colours and paints its own grid lines after
/// each WM_PAINT.
/// </summary>
class darkList : ListView
{
    //constructor
    public darkList(ListView listView1)
    {
        // failed only becomes true once every step has run. If any step throws, the finally
        // disposes this control before the exception propagates.
        bool failed = false;
        try
        {
            //parent container. you must remove the old one
            Control parent = listView1.Parent;
            parent.Controls.Remove(listView1);

            //set this as the old one
            Anchor = listView1.Anchor;
            // Only these four settings are taken over; the columns, items and other settings of
            // listView1 are not copied.
            Location = listView1.Location;
            Size = listView1.Size;
            TabIndex = listView1.TabIndex;

            //add this to the container
            parent.Controls.Add(this);

            //init
            init();

            failed = true;
        }
        finally
        {
            if (failed == false)
            {
                this.Dispose(true);
            }
        }
    }

    public darkList()
    {
        bool failed = false;
        try
        {
            init();

            failed = true;
        }
        finally
        {
            if (failed == false)
            {
                this.Dispose(true);
            }
        }
    }

    // methodes
    public void enableDarkGridLines()
    {
        //dissable default gridlines
        base.GridLines = false;

        //enable drak gridlines
        GridLines = true;
    }

    /// <summary>
    /// The flag makes sure the handlers are attached only once. A repeated call only resets
    /// BackColor.
    /// </summary>
    public void EnableCustomPaint()
    {
        //enable dark view
        this.BackColor = this.DefaultBackground;

        if (enabledCustomPaint == false)
        {
            // Items and subitems keep default drawing through DrawDefault, so only the headers are
            // custom painted.
            OwnerDraw = true;
            DrawItem += new DrawListViewItemEventHandler(listView_DrawItem);
            DrawSubItem += new DrawListViewSubItemEventHandler(View_DrawSubItem);
            DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(listView_DrawColumnHeader);
            // Header drawing depends on column bounds, so a width change repaints the whole
            // control.
            ColumnWidthChanged += new ColumnWidthChangedEventHandler(listView_ColumnWidthChanged);
        }

        enabledCustomPaint = true;
    }

    //protected stuff
    protected bool scrollDown;
    /// <summary>
    /// Last thumb position seen in WM_VSCROLL, compared with the next one to tell the scroll
    /// direction.
    /// </summary>
    protected int lastScroll;

    // Props & vars
    protected bool enabledCustomPaint;
    protected Color[] ColumnsBackgroundColors;
    protected int scrollStartY;
    protected int viewBottom;
    protected int itemHeight;

    //public props
    public Color GridLinesColor;
    public Color ColumnForeColor;
    public Color DefaultBackground;
    public Color DefaultTextColor;

    /// <summary>
    /// Hides ListView.GridLines. When true, WndProc draws lines in GridLinesColor, and
    /// base.GridLines stays the native setting.
    /// </summary>
    public bool GridLines;

    public bool enableColumnCurve;

    //funcs
    protected void init()
    {
        DoubleBuffered = true;
        //variables
        enabledCustomPaint = false;

        GridLinesColor = Color.FromArgb(63, 63, 70);
        DefaultBackground = Color.FromArgb(37, 37, 38);
        DefaultTextColor = Color.FromArgb(218, 218, 218);

        enableColumnCurve = false;

        ColumnForeColor = DefaultTextColor;

        ColumnsBackgroundColors = null;
    }

    protected void listView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
    {
        Invalidate();
    }

    protected void View_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
    {
        Rectangle rect2 = e.Bounds;
        e.DrawDefault = true;
    }

    protected void listView_DrawItem(object sender, DrawListViewItemEventArgs e)
    {
        e.DrawDefault = true;
    }

    protected void listView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
    {
        e.Graphics.SmoothingMode = SmoothingMode.None;
        e.Graphics.InterpolationMode = InterpolationMode.Bilinear;

        //draw the main background
        //check if we use default headers
        if (ColumnsBackgroundColors != null)
        {
            Color backTo = Color.Black;
            Color backfrom = Color.Black;

            using LinearGradientBrush backBrush = new LinearGradientBrush(e.Bounds, backfrom, backTo, 90, false);
            // Positions are spaced evenly from 0 to 1, so three colours give 0, 0.5 and 1. With a
            // single colour the division is 0/0, so at least two colours are expected.
            ColorBlend colorBlend = new ColorBlend(ColumnsBackgroundColors.Length);
            for (int i = 0; i < ColumnsBackgroundColors.Length; ++i)
            {
                float position = ((float)i) / ((float)(ColumnsBackgroundColors.Length - 1));
                colorBlend.Positions[i] = position;
            }

            //set the different colors
            colorBlend.Colors = ColumnsBackgroundColors;
            // The black start and end colours given to the brush are replaced by this blend. The
            // angle of 90 runs the gradient top to bottom.
            backBrush.InterpolationColors = colorBlend;

            //do the background
            Rectangle rectmain = e.Bounds;
            e.Graphics.FillRectangle(backBrush, rectmain);
        }
        else
        {
            using SolidBrush bgbrush = new SolidBrush(Color.FromArgb(51, 51, 51));
            Rectangle rectmain = e.Bounds;
            e.Graphics.FillRectangle(bgbrush, rectmain);
        }

        //center string
        using StringFormat sf = new StringFormat();
        sf.Alignment = StringAlignment.Near;
        sf.LineAlignment = StringAlignment.Center;

        //define brush
        using SolidBrush tbrush = new SolidBrush(ColumnForeColor);

        //for some odd reason the drawing is not created to the middle of the Controll itself (Centered on the text)
        //so we need to do some stufff first
        Rectangle useRect = e.Bounds;

        //this should be done, to set the text a littlebit to the right
        //necessary, because header is not centered by default
        useRect.X = useRect.X + 5;
        RectangleF contentRect = useRect;

        e.Graphics.DrawString(e.Header.Text, e.Font, tbrush, contentRect, sf);

        //No need to draw first Column start, right hand splitter :)
        if (e.Bounds.X > 0)
        {
            //draw the right line anyway, because we dont need anything on the right of the last item in the Header
            Point leftBottom = new Point(e.Bounds.X, e.Bounds.Y);
            Point leftTop = new Point(e.Bounds.X, e.Bounds.Height);

            using Pen pen = new Pen(GridLinesColor);
            e.Graphics.DrawLine(pen, leftBottom, leftTop);
        }

        //see if we do the curve at the right
        if (enableColumnCurve == true)
        {
            //now do "curve" at the end of the Header Columns
            //set the points
            using SolidBrush curveBrush = new SolidBrush(Color.FromArgb(25, 255, 255, 255));
            
            // A 10% white overlay (alpha 25 of 255) shaped around the right edge of each header.
            // Its points reach 20 px beyond the header bounds.
            Point right = new Point(e.Bounds.X + e.Bounds.Width - 20, 0);
            Point rightTop = new Point(e.Bounds.Width + e.Bounds.X + 20, -20);
            Point end = new Point(e.Bounds.X + e.Bounds.Width, e.Bounds.Height);
            Point endFromBottom = new Point(e.Bounds.X + e.Bounds.Width - 20, e.Bounds.Height + 20);
            Point endMid = new Point(e.Bounds.Width + e.Bounds.X - 15, e.Bounds.Height / 2);

            Point[] point = new Point[5];
            point[0] = right;
            point[1] = rightTop;
            point[2] = end;
            point[3] = endFromBottom;
            point[4] = endMid;

            //enable smooth mode
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            //do the curve
            e.Graphics.FillClosedCurve(curveBrush, point, FillMode.Winding, -0.4f);
        };
    }

    protected override void WndProc(ref Message m)
    {
        // 0x020A is WM_MOUSEWHEEL. The high word of wParam is the wheel delta, and the mask keeps
        // its sign in bit 31, so a negative value means the wheel turned toward the user.
        if (m.Msg == 0x020A)
        {
            if (((int)m.WParam.ToInt64() & -65536) < 0)
            {
                scrollDown = true;
            }
            else
            {
                scrollDown = false;
            }
        }

        // 0x115 is WM_VSCROLL. Its high word carries the thumb position, which is compared with
        // the previous one.
        if (m.Msg == 0x115)
        {
            int Position = m.WParam.ToInt32() >> 16;

            scrollDown = ((Position > lastScroll) ? true : false);
            lastScroll = Position;
        }

        // Custom lines are drawn after the base paint so they land on top of it.
        base.WndProc(ref m);

        // 15 is WM_PAINT. Lines are drawn only in Details view with at least one item.
        if (m.Msg == 15 && GridLines == true && Items.Count > 0 && View == View.Details)
        {
            using Graphics graph = this.CreateGraphics();
            using Pen pen = new Pen(GridLinesColor);
            int scrollPos = -Module1.GetScrollPos((int)m.HWnd.ToInt64(), 0); //Get horz. scroll bar possition.

            try
            {
                //Columns
                for (int i = 0; i < Columns.Count; i++)
                {
                    // The running width sum, offset by the horizontal scroll, gives each column's
                    // right edge. Scrolled by 30 with widths 100 and 80, the lines fall at x=70
                    // and x=150.
                    scrollPos += Columns[i].Width;
                    graph.DrawLine(pen, new Point(scrollPos, this.ClientSize.Height), new Point(scrollPos, 0));
                }

                if (Items[0] == null) return;

                scrollStartY = Items[0].Bounds.Bottom - 1;

                viewBottom = this.Height - Items[0].Bounds.Y; //Visible area height
                itemHeight = Items[0].Bounds.Height; //Row heights to draw

                // Scrolling down draws from the lowest whole row upward; otherwise it draws from
                // the first row's bottom down to viewBottom. With viewBottom 200 and rows of 17
                // px, the start is 187 + scrollStartY.
                for (int i = ((scrollDown == true) ? (((viewBottom / Items[0].Bounds.Height) * Items[0].Bounds.Height) + scrollStartY) : scrollStartY); ((scrollDown == true) ? (i >= scrollStartY) : (i < viewBottom)) && i != -1; i += ((scrollDown == true) ? -itemHeight : itemHeight))
                {
                    graph.DrawLine(pen, new Point(0, i), new Point(this.ClientSize.Width, i));
                }
            }
            catch (Exception) { }
        }
    }

}
