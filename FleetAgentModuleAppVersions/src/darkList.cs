/*
 * A ListView with a dark colour scheme that owner-draws only its column headers and paints its own
 * grid lines. After construction, EnableCustomPaint hooks the drawing events, so items keep
 * default drawing while headers get a solid or gradient background, padded text, a left divider
 * and an optional highlight curve. enableDarkGridLines swaps the native grid for lines drawn in
 * WndProc after message 0x000F is handled. Those lines run in the scroll direction tracked from
 * wheel and vertical scroll messages.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

class darkList : ListView {

        //http://stackoverflow.com/questions/460553/how-to-implement-follow-tail-in-a-net-listview-control
        protected bool scrollDown = false;
        /// <summary>
        /// Last vertical scroll position seen, compared with the next one to decide whether the
        /// view moved down.
        /// </summary>
        protected int lastScroll=0;

        /// <summary>
        /// Guards EnableCustomPaint so the drawing handlers are attached once.
        /// </summary>
        protected bool enabledCustomPaint = false;
        /// <summary>
        /// Gradient stops for the header background; when null the header gets a solid fill.
        /// </summary>
        protected System.Drawing.Color[] ColumnsBackgroundColors = null;

        /// <summary>
        /// Row geometry read from the first item on each grid paint: the y of the first line, the
        /// height to stop at, and the row height.
        /// </summary>
        protected int yAxisHeader = 0;
        protected int clipY = 0;     //Max Height
        protected int itemH = 0;
        public System.Drawing.Color GridLinesColor = System.Drawing.Color.FromArgb(063, 063, 070);
        public System.Drawing.Color ColumnForeColor = System.Drawing.Color.FromArgb(218, 218, 218);
        public System.Drawing.Color DefaultBackground = System.Drawing.Color.FromArgb(037, 037, 038);
        public System.Drawing.Color DefaultTextColor = System.Drawing.Color.FromArgb(218, 218, 218);
        /// <summary>
        /// Hides ListView.GridLines; true makes WndProc draw the dark grid.
        /// </summary>
        public bool GridLines = false;
        public bool enableColumnCurve = false;

        //initialise from existing listView
        public darkList(System.Windows.Forms.ListView listView1) {
            // Only anchor, location, size and tab index carry over from the replaced ListView; if
            // any step throws, including on a null parent, this control is disposed and the
            // exception propagates.
            bool success = false;
            try {
                Control parent = listView1.Parent;
                //Remove existing Control from UI
                parent.Controls.Remove(listView1);
                //Clone Information from Old Control to the new one
                this.Anchor = listView1.Anchor;
                this.Location = listView1.Location;
                this.Size = listView1.Size;
                this.TabIndex = listView1.TabIndex;
                //Add new Control to UI
                parent.Controls.Add(this);
                init();
                success = true;
            } finally {
                if (!success) {
                    this.Dispose(true);
                }
            }
        }

        /// <summary>
        /// If init throws, the control disposes itself before the exception leaves.
        /// </summary>
        public darkList() {
            bool success = false;
            try {
                init();
                success = true;
            } finally {
                if (!success) {
                    this.Dispose(true);
                }
            }
        }

        public void enableDarkGridLines() {
            GridLines = true;
            // The native grid is turned off so only the lines drawn in WndProc, in GridLinesColor,
            // appear.
            base.GridLines = false;
        }

        /// <summary>
        /// The back colour is set on every call, but the handlers are attached only on the first,
        /// so repeated calls never subscribe twice.
        /// </summary>
        public void EnableCustomPaint() {
            this.BackColor = DefaultBackground;
            if (!enabledCustomPaint) {
                this.OwnerDraw = true;
                this.DrawItem += new DrawListViewItemEventHandler(listView_DrawItem);
                this.DrawSubItem += new DrawListViewSubItemEventHandler(View_DrawSubItem);
                this.DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(listView_DrawColumnHeader);
                this.ColumnWidthChanged += new ColumnWidthChangedEventHandler(listView_ColumnWidthChanged);
            }
            enabledCustomPaint = true;
        }

        protected void init() {
            this.DoubleBuffered = true;
            enabledCustomPaint = false;
            GridLinesColor = System.Drawing.Color.FromArgb(063, 063, 070);
            DefaultBackground = System.Drawing.Color.FromArgb(037, 037, 038);
            DefaultTextColor = System.Drawing.Color.FromArgb(218, 218, 218);
            enableColumnCurve = false;
            ColumnForeColor = DefaultTextColor;
            ColumnsBackgroundColors = null;
        }


        /// <summary>
        /// Redraws the whole control so the grid lines follow the new column edges.
        /// </summary>
        protected void listView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e) {
            this.Invalidate();
        }

        protected void View_DrawSubItem(object sender, DrawListViewSubItemEventArgs e) {
            e.DrawDefault = true;
        }

        protected void listView_DrawItem(object sender, DrawListViewItemEventArgs e) {
            // Items and subitems keep default drawing, so owner drawing only changes the headers.
            e.DrawDefault = true;
        }

        protected void listView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e) {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;

                if (ColumnsBackgroundColors != null) {
                    //Apply Gradient if possible
                    Color lastHeaderBGColor = Color.Black;
                    Color firstHeaderBGColor = Color.Black;
                    // An angle of 90 runs the gradient from the top of the header to its bottom.
                    using(LinearGradientBrush BGGradient = new LinearGradientBrush(e.Bounds,firstHeaderBGColor,lastHeaderBGColor,90,false)){
                        ColorBlend cB = new ColorBlend(ColumnsBackgroundColors.Length);

                        for (int i = 0; i < ColumnsBackgroundColors.Length; i++) {
                            // Stops are spread evenly from 0 to 1; three colours get positions 0,
                            // 0.5 and 1.
                            float f = (float)i / (ColumnsBackgroundColors.Length - 1);
                            cB.Positions[i] = f;
                        }

                        cB.Colors = ColumnsBackgroundColors;
                        BGGradient.InterpolationColors = cB;
                        e.Graphics.FillRectangle(BGGradient, e.Bounds);
                    }
                } else {
                    //Alternatively Render as regular
                    using(SolidBrush BGSolid = new SolidBrush(Color.FromArgb(051, 051, 051))){
                        e.Graphics.FillRectangle(BGSolid, e.Bounds);
                    }
                }

                using (StringFormat sf = new StringFormat()) {
                    sf.Alignment = StringAlignment.Near;
                    sf.LineAlignment = StringAlignment.Center;

                    // Draw the text with a padding of 5
                    using (SolidBrush standardBrush = new SolidBrush(this.ColumnForeColor)) {
                        System.Drawing.Rectangle recText = e.Bounds;
                        // Text starts 5 pixels inside the left edge and is centred vertically.
                        recText.X += 5;
                        RectangleF rectF = recText;

                        e.Graphics.DrawString(e.Header.Text,
                            e.Font, standardBrush, rectF, sf);

                        // Draw a grid line at the left of all columns lines if left column is not fake
                        Rectangle rec = e.Bounds;
                        // A divider is drawn on the left edge of every header except one starting
                        // at x 0.
                        if(rec.X > 0 )using (Pen gridPen = new Pen(GridLinesColor)) e.Graphics.DrawLine(gridPen, new Point(e.Bounds.X, e.Bounds.Y), new Point(e.Bounds.X, e.Bounds.Height));

                        //Adding Hightlight curve

                        if (enableColumnCurve == true) {
                            using SolidBrush highlight = new SolidBrush(Color.FromArgb(25, 255, 255, 255));

                            // Five points around the right edge, some outside the header, form a
                            // closed curve with tension -0.4 filled in white at alpha 25 of 255.
                            Point[] highlightPoints = {new Point( e.Bounds.X + (e.Bounds.Width-20), 0),
                                                       new Point( e.Bounds.Width + e.Bounds.X + 20, 0-20),
                                                       new Point( e.Bounds.X + (e.Bounds.Width), e.Bounds.Height),
                                                       new Point( e.Bounds.Width + e.Bounds.X-20, e.Bounds.Height + 20),
                                                       new Point( e.Bounds.Width + e.Bounds.X-15, (e.Bounds.Height/2)),

                            };
                            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                            e.Graphics.FillClosedCurve(highlight, highlightPoints, System.Drawing.Drawing2D.FillMode.Winding, -0.4f);
                        }
                    }//standardBrush

            }//sf
        }

        protected override void WndProc(ref Message m) {

            //Following Tail
            if (m.Msg == 0x20A) {       //WM_MOUSEWHEEL
                IntPtr wordParameter = m.WParam;
                // The wheel delta is the high word of WParam; a negative delta sets the sign bit,
                // so the masked value is negative and scrollDown becomes true.
                scrollDown = (((int)wordParameter.ToInt64() & -65536) < 0);
            }

            if(m.Msg == 0x0115){ //WM_VSCROLL        
                IntPtr wordParameter = m.WParam;
                // The high 16 bits of WParam are taken as the scroll position, and a larger
                // position than last time counts as scrolling down.
                int wParamVerticalScrollPosition = wordParameter.ToInt32() >> 16;
                scrollDown = (wParamVerticalScrollPosition > lastScroll);
                lastScroll=wParamVerticalScrollPosition;
            }

            base.WndProc(ref m);

            // Runs after the base has handled the message, and only with dark grid lines on, at
            // least one item and Details view.
            if (m.Msg == 0x000F && GridLines && this.Items.Count > 0 && View == System.Windows.Forms.View.Details) {
                using Graphics g = this.CreateGraphics();
                using Pen p = new Pen(GridLinesColor);

                IntPtr vs = m.HWnd;

                //0==SB_HORZ
                //1==SB_VERT
                int horzScrollPos = -Module1.GetScrollPos((int)vs.ToInt64(), 0);


                // Any exception while drawing, a zero row height in the division below included,
                // is swallowed, leaving the lines drawn so far.
                try { 
                    for (int i = 0; i < this.Columns.Count; i++ ) {
                        // Each vertical line sits at the running sum of column widths shifted by
                        // the horizontal scroll; with scroll 30 and widths 100 and 50 the lines
                        // fall at x 70 and 120.
                        horzScrollPos = this.Columns[i].Width + horzScrollPos;//Scroll pos. is zero after transform
                        Point t = new Point(horzScrollPos, this.ClientSize.Height);
                        Point l = new Point(horzScrollPos, 0);
                        g.DrawLine(p, l, t);
                    }


                    if (this.Items[0] != null) {
                        yAxisHeader = this.Items[0].Bounds.Bottom - 1;
                        clipY = this.Height - this.Items[0].Bounds.Y;
                        itemH = this.Items[0].Bounds.Height;
                    } else {
                        return;
                    }

                    int listStartPoint = yAxisHeader;

                    // When scrolling down, rows are drawn upward from the last whole row that
                    // fits: clipY 105 and itemH 20 start at 100 plus yAxisHeader.
                    if (scrollDown) listStartPoint = (clipY / itemH * itemH) + yAxisHeader; //scrolling down

                    int verticalY = listStartPoint;	//start after header

                    while ((scrollDown) ? (verticalY >= yAxisHeader) : (verticalY < clipY)) {
                        // The loop stops at y -1, the value yAxisHeader takes when the first
                        // item's bottom is at 0.
                        if (verticalY == -1) break;
                        Point t = new Point(this.ClientSize.Width, verticalY);
                        Point l = new Point(0, verticalY);
                        g.DrawLine(p, l, t);
                        verticalY += (scrollDown) ? -itemH : itemH; //horizontalY

                    }
                } catch (Exception) {
                }
            }
        }

}
