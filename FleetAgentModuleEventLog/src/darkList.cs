/*
 * A ListView subclass that paints in dark colors. It can take the place of an existing ListView,
 * copying that control's position, size, anchor and tab index into the parent's controls.
 * EnableCustomPaint turns on owner drawing: items and subitems are drawn the default way, while
 * column headers get a custom fill, text, separator and an optional highlight curve. When the new
 * GridLines field is set, WndProc draws the grid itself after base painting, using scroll messages
 * to track the scroll direction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing.Drawing2D;

internal class darkList: ListView {
	protected bool scrollDown = false;
	protected int lastScroll = 0;

	/// <summary>
	/// Hides ListView.GridLines; enableDarkGridLines sets this field and turns the native grid off,
	/// so only the grid lines drawn in WndProc, in their own color, appear.
	/// </summary>
	public new bool GridLines = false;
	protected bool enabledCustomPaint = false;
	protected int firstItemBottom;
	protected int totalHeight;
	protected int lineHeight;

	public System.Drawing.Color GridLinesColor;
	public System.Drawing.Color ColumnForeColor;
	public System.Drawing.Color DefaultBackground;
	public System.Drawing.Color DefaultTextColor;
	/// <summary>
	/// Gradient stops for header backgrounds; null selects a flat fill.
	/// </summary>
	protected Color[] ColumnsBackgroundColors;
	public bool enableColumnCurve=false;

	public darkList(ListView listView1)
	{
		try
		{
			Control parent = listView1.Parent;
			// The original ListView is removed but not disposed, and its items and columns are not
			// copied; on any failure the new control disposes itself and rethrows.
			parent.Controls.Remove(listView1);
			this.Anchor = listView1.Anchor;
			this.Location = listView1.Location;
			this.Size = listView1.Size;
			this.TabIndex = listView1.TabIndex;
			parent.Controls.Add(this);
			init();
		}
		catch (Exception)
		{
			this.Dispose(true);
			throw;
		}
	}

	public darkList()
	{
		try
		{
			init();
		}
		catch (Exception)
		{
			this.Dispose(true);
			throw;
		}
	}

	public void enableDarkGridLines()
	{
		GridLines = true;
		base.GridLines = false;
	}
	
	public void EnableCustomPaint()
	{
		// BackColor is reapplied on every call, but the event handlers are attached only once.
		this.BackColor= DefaultBackground;
		if(!enabledCustomPaint) {
			OwnerDraw = true;
			DrawItem+= new DrawListViewItemEventHandler(listView_DrawItem);
			DrawSubItem+=new DrawListViewSubItemEventHandler(View_DrawSubItem);
			DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(listView_DrawColumnHeader);
			ColumnWidthChanged+=new ColumnWidthChangedEventHandler(listView_ColumnWidthChanged);
		}
		enabledCustomPaint = true;

	}

	protected void init()
	{
		DoubleBuffered = true;
		this.enabledCustomPaint = false;
		GridLinesColor = Color.FromArgb(63,63,70);
		DefaultBackground = Color.FromArgb(37,37,38);
		DefaultTextColor = Color.FromArgb(218,218,218);
		enableColumnCurve = false;
		ColumnForeColor = DefaultTextColor;
		ColumnsBackgroundColors = null;
	}

	protected void listView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
	{
		this.Invalidate();
	}

	protected void View_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
	{
		Rectangle rect = e.Bounds;
		e.DrawDefault = true;
	}

	protected void listView_DrawItem(object sender, DrawListViewItemEventArgs e)
	{
		e.DrawDefault = true;
	}

	protected void listView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
	{
		e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
      	e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
		if(ColumnsBackgroundColors!= null) {
			Color color2 = Color.Black;
			Color color1 = Color.Black;
			using LinearGradientBrush background_brush = new LinearGradientBrush(e.Bounds, color1, color2, 90, false);
			ColorBlend blend = new ColorBlend(ColumnsBackgroundColors.Length);
			for (int x = 0; x < ColumnsBackgroundColors.Length; x++)
			{
				// Spreads the stops evenly from 0 to 1, so three colors give 0, 0.5 and 1; with a
				// single color the position is 0/0, which is NaN in float arithmetic.
				float pos = (float)x / (ColumnsBackgroundColors.Length - 1);
				blend.Positions[x] = pos;
			}
			blend.Colors = ColumnsBackgroundColors;
			background_brush.InterpolationColors = blend;
			e.Graphics.FillRectangle(background_brush, e.Bounds);
		} else {
			using (SolidBrush background = new SolidBrush(Color.FromArgb(51, 51, 51))) e.Graphics.FillRectangle(background, e.Bounds);
		}
		using StringFormat format = new StringFormat();
		format.Alignment = StringAlignment.Near;
		format.LineAlignment = StringAlignment.Center;
		using SolidBrush brush = new SolidBrush(ColumnForeColor);
		Rectangle textRect = e.Bounds;
		textRect.X = textRect.X + 5;
		RectangleF rect = textRect;
		e.Graphics.DrawString(e.Header.Text, e.Font, brush, rect, format);
		
		Rectangle rect_st = e.Bounds;
		if(rect_st.X > 0) {
			Point point1_st = new Point(e.Bounds.X, e.Bounds.Y);
			Point point2_st = new Point(e.Bounds.X, e.Bounds.Height);
			using Pen p_st = new Pen(GridLinesColor);
			e.Graphics.DrawLine(p_st, point1_st, point2_st);
		}
		
		// The five points form a closed curve that straddles the header's right edge and reaches
		// 20 pixels past it, filled with white at alpha 25.
		if(enableColumnCurve) {
			//Make a collection of points that will make up the curves.
			Point[] points = 
			{
				new Point(e.Bounds.X + e.Bounds.Width - 20, 0),
				new Point(e.Bounds.Width + e.Bounds.X + 20, -20),
				new Point(e.Bounds.X + e.Bounds.Width,e.Bounds.Height),
				new Point(e.Bounds.Width + e.Bounds.X - 20, e.Bounds.Height + 20),
				new Point(e.Bounds.Width + e.Bounds.X - 15, e.Bounds.Height / 2)
			};
			
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			using (SolidBrush curve = new SolidBrush(Color.FromArgb(25, 255, 255, 255))) e.Graphics.FillClosedCurve(curve, points, System.Drawing.Drawing2D.FillMode.Winding, -0.4f);
		}
		
	}
  	
	protected override void WndProc(ref Message m) {
		// sniff m.Msg == WM_MOUSEWHEEL and distinguish between scroll down and scroll up.
		if (m.Msg == 522 ) {
			// The upper 16 bits of WParam hold the wheel delta, and the mask keeps them in place;
			// a negative result means the wheel turned toward the user, which is taken as
			// scrolling down.
			if (((int)m.WParam.ToInt64() & -65536) < 0) {
				this.scrollDown = true;
			}
			else {
				this.scrollDown = false;
			}
		}

      	// For message 0x115, the upper 16 bits of WParam are read as the scroll position, and the
      	// direction comes from comparing it with the previous position.
      	if (m.Msg == 0x115 ) {
            int y = m.WParam.ToInt32() >> 16;
         	if(y > lastScroll) {
            	scrollDown = true;	
         	} else {
            	scrollDown = false;
         	}
         	lastScroll = y;
      	}
 		base.WndProc(ref m);
		// The custom grid is drawn only after base handling of message 15, and only with the
		// custom GridLines on, at least one item and the Details view.
		if (m.Msg != 15 ||  !this.GridLines ||  this.Items.Count <= 0 ||  this.View != View.Details) {
			return;
		}
		using Graphics g = this.CreateGraphics();
		using Pen p = new Pen(this.GridLinesColor);
		// Starts at minus the horizontal scroll position, so each line falls on a column's visible
		// right edge; for example, widths 100 and 80 scrolled by 30 give lines at x = 70 and 150.
		int x = -Module1.GetScrollPos((int)m.HWnd.ToInt64(), 0);
		try {
			for (int i=0 ; i < Columns.Count ; i++) {
				x =  Columns[i].Width + x;
				Point point1 = new Point(x, this.ClientSize.Height);
				Point point2 = new Point(x, 0-0);
				g.DrawLine(p, point2, point1);
			}
			if (Items[0] == null) {
				return;
			}
			firstItemBottom = Items[0].Bounds.Bottom-1;
			totalHeight = this.Height - Items[0].Bounds.Y;
			lineHeight= Items[0].Bounds.Height;
			// Draws one line per row, in steps of one item height from the first item's bottom
			// edge; when scrolling down, the loop starts at the lowest row that fits and walks
			// upward. For example, firstItemBottom 20, totalHeight 200 and lineHeight 18 start at
			// 11*18+20 = 218 and end at 20. The y != -1 test stops the loop when the first item's
			// bottom edge is at 0.
			for (int y = scrollDown ? (totalHeight / lineHeight) * lineHeight + firstItemBottom:  firstItemBottom ; (scrollDown ? y >= firstItemBottom : y < totalHeight)  &&  y != -1; y += scrollDown ? -lineHeight:lineHeight) {
				Point point1_horizontal = new Point(this.ClientSize.Width, y);
				Point point2_horizontal = new Point(0, y);
				g.DrawLine(p, point2_horizontal, point1_horizontal);
			}
		}
		catch (Exception) {
		}
	}
}
