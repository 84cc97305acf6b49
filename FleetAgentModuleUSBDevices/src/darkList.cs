/*
 * A ListView subclass for a dark theme that paints its own column headers and grid lines.
 * EnableCustomPaint switches to owner draw, leaves items at default drawing and routes headers to
 * listView_DrawColumnHeader, which fills a solid or gradient band, writes the title and can add a
 * translucent curve. With enableDarkGridLines, native grid lines are turned off and WndProc draws
 * column and row lines after each paint message. The direction of the row lines comes from the
 * last wheel or scroll message.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

    class darkList : ListView
    {
        public darkList()
        {
            init();
        }
        /// <summary>
        /// Takes the place of an existing ListView in its parent, copying only position, size,
        /// anchor and tab index; items, columns and view are not copied, and listView1 must have a
        /// parent.
        /// </summary>
        public darkList(ListView listView1)
        {
            var parent = listView1.Parent;
            parent.Controls.Remove(listView1);
            this.Anchor = listView1.Anchor;
            this.Location = listView1.Location;
            this.Size = listView1.Size;
            this.TabIndex = listView1.TabIndex;
            parent.Controls.Add(this);
            init();
        }
        protected bool scrollDown = false;
        protected int lastScroll = 0;
        /// <summary>
        /// Row line origin, drawn height and row step, refreshed on each custom paint.
        /// </summary>
        protected int y;
        protected int height;
        protected int step;
        /// <summary>
        /// Reassigns the static colours, shared by every instance, each time any instance is built.
        /// </summary>
        protected void init()
        {
            this.DoubleBuffered = true;
            this.enabledCustomPaint = false;
            this.GridLinesColor = Color.FromArgb(63, 63, 70);
            DefaultBackground = Color.FromArgb(37,37,38);
            DefaultTextColor = Color.FromArgb(218, 218, 218);
            this.enableColumnCurve = false;
            this.ColumnForeColor = DefaultTextColor;
            ColumnsBackgroundColors = null;
        }
        /// <summary>
        /// Hides ListView.GridLines; when true, WndProc draws the lines itself.
        /// </summary>
        public bool GridLines;
        public void enableDarkGridLines()
        {
            GridLines = true;
            base.GridLines = false;
        }
        protected bool enabledCustomPaint;
        public static Color DefaultBackground;
        public static Color DefaultTextColor;
        /// <summary>
        /// The flag keeps the handlers from being attached twice on repeated calls; BackColor is
        /// set every time.
        /// </summary>
        public void EnableCustomPaint()
        {
            this.BackColor = DefaultBackground;
            if (!enabledCustomPaint)
            {
                OwnerDraw = true;
                DrawItem += new DrawListViewItemEventHandler(listView_DrawItem);
                DrawSubItem += new DrawListViewSubItemEventHandler(View_DrawSubItem);
                DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(listView_DrawColumnHeader);
                ColumnWidthChanged += new ColumnWidthChangedEventHandler(listView_ColumnWidthChanged);
            }
            enabledCustomPaint = true;
        }
        /// <summary>
        /// WindowText gives DefaultTextColor on DefaultBackground, White gives white on blue, and
        /// Blue is swapped for the lighter (86,156,220) on the default background.
        /// </summary>
        public static void name2colors(string name, ref Color foreGround, ref Color BackGround)
        {
            BackGround = DefaultBackground;
            if (name.Equals("WindowText"))
            {
                foreGround = DefaultTextColor;
            }
            else
            {
                foreGround = Color.FromName(name);
            }
            if (foreGround == Color.White)
            {
                BackGround = Color.Blue;
            }
            if (foreGround == Color.Blue)
            {
                foreGround = Color.FromArgb(86, 156, 220);
            }
        }
        /// <summary>
        /// Redraws so WndProc places the column lines at the new widths.
        /// </summary>
        protected void listView_ColumnWidthChanged(Object sender, ColumnWidthChangedEventArgs e)
        {
            this.Invalidate();
        }
        protected Color[] ColumnsBackgroundColors;

        protected void View_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            Rectangle bounds = e.Bounds;
            e.DrawDefault = true;
        }
        public Color GridLinesColor;
        protected void listView_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;
        }

        /// <summary>
        /// The two black colours only seed the brush; InterpolationColors replaces them with
        /// ColumnsBackgroundColors spread evenly from top to bottom, e.g. three colours at
        /// positions 0, 0.5 and 1.
        /// </summary>
        protected void listView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.None;
            e.Graphics.InterpolationMode = InterpolationMode.Bilinear;
            if (ColumnsBackgroundColors != null)
            {
                Color color=Color.Black;
                Color color2=Color.Black;
                using var brush = new LinearGradientBrush(e.Bounds, color2, color, 90, false);
                var blend = new ColorBlend(ColumnsBackgroundColors.Length);
                for (int i = 0; i < ColumnsBackgroundColors.Length; i++)
                {
                    float f = (float)i / (float)(ColumnsBackgroundColors.Length - 1);
                    blend.Positions[i] = f;
                }
                blend.Colors = ColumnsBackgroundColors;
                brush.InterpolationColors = blend;
                e.Graphics.FillRectangle(brush, e.Bounds);
            }
            else
            {
                using (var background = new SolidBrush(Color.FromArgb(51, 51, 51))) e.Graphics.FillRectangle(background, e.Bounds);
            }
            using StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Near;
            sf.LineAlignment = StringAlignment.Center;
            using var brush1 = new SolidBrush(ColumnForeColor);
            RectangleF rect = e.Bounds;
            var bounds = e.Bounds;
            // Text starts 5 pixels in from the column edge and is centred vertically.
            bounds.X += 5;
            rect = bounds;
            e.Graphics.DrawString(e.Header.Text, e.Font, brush1, rect, sf);
            //lines
            if (e.Bounds.X > 0)
            {
                // A separator is drawn on the left edge of every column except one starting at x
                // 0.
                Point topLeft = new Point(e.Bounds.X, e.Bounds.Y);
                Point bottomLeft = new Point(e.Bounds.X, e.Bounds.Height);
                using Pen p = new Pen(GridLinesColor);
                e.Graphics.DrawLine(p, topLeft, bottomLeft);
            }

            //curve
            if (enableColumnCurve)
            {
                using SolidBrush b = new SolidBrush(Color.FromArgb(25, 255, 255, 255));
                // Five points around the right edge, some outside the header bounds, form a closed
                // curve filled in white at alpha 25.
                Point p1 = new Point(e.Bounds.X + (e.Bounds.Width - 20), 0);
                Point p2 = new Point(e.Bounds.Width + e.Bounds.X + 20, -20);
                Point p3 = new Point(e.Bounds.X + e.Bounds.Width, e.Bounds.Height);
                Point p4 = new Point(e.Bounds.X + (e.Bounds.Width - 20), e.Bounds.Height + 20);
                Point p5 = new Point(e.Bounds.Width + e.Bounds.X - 15, e.Bounds.Height / 2);
                Point[] pointS = { p1, p2, p3, p4, p5 };
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                e.Graphics.FillClosedCurve(b, pointS, FillMode.Winding, -0.4f);
            }
        }
        protected override void WndProc(ref Message m)
        {
            // For message 522 the sign of wParam's low 32 bits sets the row-drawing direction; for
            // 277 the high 16 bits are compared with the previous value.
            if (m.Msg == 522)
            {
                scrollDown = (int)m.WParam.ToInt64() < 0;
            }
            if(m.Msg==277)
            {
                int o=m.WParam.ToInt32()>>16;
                scrollDown = o>lastScroll;
                lastScroll=o;
            }
            // Custom lines are drawn after base handling so the default painting doesn't cover
            // them.
            base.WndProc(ref m);
            if (m.Msg == 15 && GridLines && Items.Count>0 && View==View.Details)
            {
                using (Graphics g = this.CreateGraphics())
                {
                    using Pen linePen = new Pen(GridLinesColor);
                    // Start x is the negative of Module1.GetScrollPos for this window, so lines
                    // follow horizontal scrolling; with widths 100 and 80 and position 0, lines
                    // fall at x 100 and 180.
                    int x = -Module1.GetScrollPos((int)m.HWnd.ToInt64(), 0);
                    // Any exception here, including a zero row step in the division below, is
                    // swallowed so painting carries on.
                    try
                    {
                        for (int i = 0; i < Columns.Count; i++)
                        {
                            x += Columns[i].Width;
                            g.DrawLine(linePen, new Point(x, 0), new Point(x, this.ClientSize.Height));
                        }

                        if (Items[0] != null)
                        {
                            y = Items[0].Bounds.Bottom - 1;
                            height = this.Height - Items[0].Bounds.Y;
                            step = Items[0].Bounds.Height;
                            // Rows step by the first item's height: with y 39, height 300 and step
                            // 20, scrolling down draws from 339 back to 39, otherwise 39, 59 and
                            // so on up to 299.
                            for (int i = scrollDown ? height / step * step + y : y; (scrollDown ? i >= y : i < height) && i != -1; i += scrollDown ? -step : step)
                            {
                                g.DrawLine(linePen, new Point(0, i), new Point(this.ClientSize.Width, i));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }
        public bool enableColumnCurve;
        public Color ColumnForeColor;
    }
