/*
 * Dark-themed ListView that can take the place of an existing list view on its form. init sets the
 * colors. EnableCustomPaint switches to owner drawing with custom column headers, while rows keep
 * default drawing. enableDarkGridLines replaces the native grid with lines painted in WndProc
 * after each WM_PAINT. Wheel and scrollbar messages record the last scroll direction, which
 * decides whether horizontal lines are drawn from the bottom up or the top down.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

class darkList : ListView
{
	protected bool scrollDown;
	protected int lastScroll;
	protected bool enabledCustomPaint;
	protected Color[] ColumnsBackgroundColors;
	protected int firstLineY;
	protected int visibleHeight;
	protected int rowHeight;

	public Color GridLinesColor;
	public Color ColumnForeColor;
	public Color DefaultBackground;
	public Color DefaultTextColor;
	/// <summary>
	/// Hides ListView.GridLines. When true, WndProc paints its own lines in GridLinesColor; the
	/// native grid is switched off separately by enableDarkGridLines.
	/// </summary>
	public new bool GridLines;
	public bool enableColumnCurve;

	[DllImport("user32.dll")]
	static extern int GetScrollPos(int hWnd, int nBar);

	//takes the place of an existing list view on its parent
	public darkList(ListView listView1)
	{
		// The old list view must have a parent. Only its anchor, location, size and tab index are
		// copied; its columns, items and other settings are not carried over.
		Control parent = listView1.Parent;
		parent.Controls.Remove(listView1);
		this.Anchor = listView1.Anchor;
		this.Location = listView1.Location;
		this.Size = listView1.Size;
		this.TabIndex = listView1.TabIndex;
		parent.Controls.Add(this);
		init();
	}

	public darkList()
	{
		init();
	}

	public void enableDarkGridLines()
	{
		GridLines = true;
		base.GridLines = false;
	}

	public void EnableCustomPaint()
	{
		BackColor = DefaultBackground;
		// The flag keeps the handlers from being attached twice, so later calls only reapply the
		// background. Since BackColor comes from DefaultBackground, change that field before
		// calling.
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

	protected void init()
	{
		DoubleBuffered = true;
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
		this.Invalidate();
	}

	protected void View_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
	{
		// Rows and sub-items keep the standard rendering; only column headers are custom-drawn.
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

		// When ColumnsBackgroundColors is set, the header gets a top-to-bottom gradient through
		// those colors; otherwise it gets a flat dark fill.
		if (ColumnsBackgroundColors != null)
		{
			using LinearGradientBrush gradientBrush = new LinearGradientBrush(e.Bounds, Color.Black, Color.Black, 90f, false);
			ColorBlend blend = new ColorBlend(ColumnsBackgroundColors.Length);
			for (int i = 0; i <= ColumnsBackgroundColors.Length - 1; i++)
			{
				// Stops are spaced evenly from 0 to 1, e.g. three colors sit at 0, 0.5 and 1.
				blend.Positions[i] = (float)i / (float)(ColumnsBackgroundColors.Length - 1);
			}
			blend.Colors = ColumnsBackgroundColors;
			gradientBrush.InterpolationColors = blend;
			e.Graphics.FillRectangle(gradientBrush, e.Bounds);
		}
		else
		{
			using SolidBrush backgroundBrush = new SolidBrush(Color.FromArgb(51, 51, 51));
			e.Graphics.FillRectangle(backgroundBrush, e.Bounds);
		}

		using StringFormat format = new StringFormat();
		format.Alignment = StringAlignment.Near;
		format.LineAlignment = StringAlignment.Center;
		using SolidBrush textBrush = new SolidBrush(ColumnForeColor);
		Rectangle textBounds = e.Bounds;
		// Text is inset 5 pixels from the header's left edge and centered vertically.
		textBounds.X += 5;
		e.Graphics.DrawString(e.Header.Text, e.Font, textBrush, (RectangleF)textBounds, format);

		Rectangle bounds = e.Bounds;
		// A separator line is drawn at the left edge of every header except the first, whose X is
		// 0.
		if (bounds.X > 0)
		{
			Point top = new Point(bounds.X, bounds.Y);
			Point bottom = new Point(bounds.X, bounds.Height);
			using (Pen gridPen = new Pen(GridLinesColor)) e.Graphics.DrawLine(gridPen, top, bottom);
		}

		// Adds a faint white shape (alpha 25) around the header's right edge, filled as a closed
		// curve with tension -0.4.
		if (enableColumnCurve)
		{
			using SolidBrush curveBrush = new SolidBrush(Color.FromArgb(25, 255, 255, 255));
			Point[] points = new Point[5];
			points[0] = new Point(bounds.X + bounds.Width - 20, 0);
			points[1] = new Point(bounds.Width + bounds.X + 20, -20);
			points[2] = new Point(bounds.X + bounds.Width, bounds.Height);
			points[3] = new Point(bounds.X + bounds.Width - 20, bounds.Height + 20);
			points[4] = new Point(bounds.Width + bounds.X - 15, bounds.Height / 2);
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			e.Graphics.FillClosedCurve(curveBrush, points, FillMode.Winding, -0.4f);
		}
	}

	protected override void WndProc(ref Message m)
	{
		const int WM_PAINT = 0x000F;
		const int WM_VSCROLL = 0x0115;
		const int WM_MOUSEWHEEL = 0x020A;

		if (m.Msg == WM_MOUSEWHEEL)
		{
			// The high word of wParam is the wheel delta. Masking keeps it in the top bits, so a
			// negative result means the wheel turned toward the user, which is taken as scrolling
			// down.
			scrollDown = ((int)m.WParam.ToInt64() & -65536) < 0;
		}

		if (m.Msg == WM_VSCROLL)
		{
			// The high word is read as the thumb position; a larger value than last time counts as
			// scrolling down.
			int position = m.WParam.ToInt32() >> 16;
			scrollDown = position > lastScroll;
			lastScroll = position;
		}

		// The custom lines are drawn after the default paint so they appear on top of it.
		base.WndProc(ref m);

		if (m.Msg == WM_PAINT && GridLines && Items.Count > 0 && View == View.Details)
		{
			using Graphics graphics = this.CreateGraphics();
			using Pen pen = new Pen(GridLinesColor);
			// Starting at minus the horizontal scroll position (bar 0) keeps the vertical lines
			// aligned with scrolled columns. Each line sits at the running sum of the column
			// widths.
			int x = -GetScrollPos((int)m.HWnd.ToInt64(), 0);
			try
			{
				for (int i = 0; i < Columns.Count; i++)
				{
					x += Columns[i].Width;
					graphics.DrawLine(pen, new Point(x, 0), new Point(x, this.ClientSize.Height));
				}

				if (Items[0] == null)
					return;

				// Row geometry comes from the first item, so every row is treated as having its
				// height.
				firstLineY = Items[0].Bounds.Bottom - 1;
				visibleHeight = this.Height - Items[0].Bounds.Y;
				rowHeight = Items[0].Bounds.Height;

				bool down = scrollDown;
				// Scrolling down starts at the last whole row within the visible height and walks
				// up; otherwise drawing starts at the first row line and walks down. Example: with
				// firstLineY 40, rowHeight 17 and visibleHeight 200, the start is 200/17*17+40 =
				// 227, and lines run from 227 down to 40, or from 40 up to 193.
				int y = down ? visibleHeight / rowHeight * rowHeight + firstLineY : firstLineY;

				while (true)
				{
					// The loop ends once y leaves the range for its direction or reaches -1.
					bool inside = down ? y >= firstLineY : y < visibleHeight;
					if (!inside || y == -1)
						break;

					graphics.DrawLine(pen, new Point(0, y), new Point(this.ClientSize.Width, y));

					down = scrollDown;
					y += down ? -rowHeight : rowHeight;
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
