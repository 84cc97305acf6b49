/*
 * A ListView with a dark color scheme, custom-drawn column headers and grid lines painted in
 * GridLinesColor, and it can take an existing ListView's place in its parent. enableDarkGridLines
 * turns off the native lines and sets this class's own GridLines field. WndProc checks that field
 * after message 15 and draws the column and row lines itself. Scroll messages update scrollDown,
 * which sets the direction the row lines are walked.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal class darkList : ListView
{
	/// <summary>
	/// Takes over the old control's parent slot, anchor, location, size and tab index, but not its
	/// columns or items. If any step throws, the new control disposes itself before the exception
	/// propagates.
	/// </summary>
	public darkList(ListView listView1)
	{
		bool success = false;
		try
		{
			Control parent = listView1.Parent;
			parent.Controls.Remove(listView1);
			this.Anchor = listView1.Anchor;
			Point location = listView1.Location;
			this.Location = location;
			Size size = listView1.Size;
			this.Size = size;
			this.TabIndex = listView1.TabIndex;
			parent.Controls.Add(this);
			this.init();
			success = true;
		}
		finally
		{
			if (!success)
			{
				base.Dispose(true);
			}
		}
	}

	public darkList()
	{
		bool success = false;
		try
		{
			this.init();
			success = true;
		}
		finally
		{
			if (!success)
			{
				base.Dispose(true);
			}
		}
	}

	public void enableDarkGridLines()
	{
		this.GridLines = true;
		base.GridLines = false;
	}

	public void EnableCustomPaint()
	{
		base.BackColor = this.DefaultBackground;
		// The flag stops repeated calls from subscribing the handlers more than once; only the
		// background is reapplied.
		if (!this.enabledCustomPaint)
		{
			this.OwnerDraw = true;
			this.DrawItem += this.listView_DrawItem;
			this.DrawSubItem += this.View_DrawSubItem;
			this.DrawColumnHeader += this.listView_DrawColumnHeader;
			this.ColumnWidthChanged += this.listView_ColumnWidthChanged;
		}
		this.enabledCustomPaint = true;
	}

	protected void init()
	{
		base.DoubleBuffered = true;
		this.enabledCustomPaint = false;
		this.DefaultBackground = Color.FromArgb(37, 37, 38);
		this.DefaultTextColor = Color.FromArgb(218, 218, 218);
		this.enableColumnCurve = false;
		this.ColumnForeColor = this.DefaultTextColor;
		this.ColumnsBackgroundColors = null;
		this.GridLinesColor = Color.FromArgb(63, 63, 70);
	}

	protected void listView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
	{
		base.Invalidate();
	}

	protected void View_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
	{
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
		if (this.ColumnsBackgroundColors != null)
		{
			using LinearGradientBrush linearGradientBrush = new LinearGradientBrush(e.Bounds, Color.Black, Color.Black, 90.0f);
			ColorBlend colorBlend = new ColorBlend(this.ColumnsBackgroundColors.Length);
			// Gradient stops are spaced evenly from 0 to 1, so three colors sit at 0, 0.5 and 1.
			int last = this.ColumnsBackgroundColors.Length - 1;
			for (int i = 0; i <= last; i++)
			{
				float position = (float)i / (float)last;
				colorBlend.Positions[i] = position;
			}
			colorBlend.Colors = this.ColumnsBackgroundColors;
			linearGradientBrush.InterpolationColors = colorBlend;
			e.Graphics.FillRectangle(linearGradientBrush, e.Bounds);
		}
		else
		{
			using (SolidBrush background = new SolidBrush(Color.FromArgb(51, 51, 51))) e.Graphics.FillRectangle(background, e.Bounds);
		}
		using StringFormat stringFormat = new StringFormat();
		stringFormat.Alignment = StringAlignment.Near;
		stringFormat.LineAlignment = StringAlignment.Center;
		using SolidBrush textBrush = new SolidBrush(this.ColumnForeColor);
		Rectangle bounds = e.Bounds;
		bounds.X += 5;
		RectangleF layoutRectangle = bounds;
		e.Graphics.DrawString(e.Header.Text, e.Font, textBrush, layoutRectangle, stringFormat);
		// A separator is drawn at each header's left edge, except for the header whose X is 0.
		if (e.Bounds.X > 0)
		{
			Point point = new Point(e.Bounds.X, e.Bounds.Y);
			Point point2 = new Point(e.Bounds.X, e.Bounds.Height);
			using Pen pen = new Pen(this.GridLinesColor);
			e.Graphics.DrawLine(pen, point, point2);
		}
		if (this.enableColumnCurve)
		{
			using SolidBrush brush = new SolidBrush(Color.FromArgb(25, 255, 255, 255));
			Point[] points = new Point[]
			{
				new Point(e.Bounds.X + e.Bounds.Width - 20, 0),
				new Point(e.Bounds.Width + e.Bounds.X + 20, -20),
				new Point(e.Bounds.X + e.Bounds.Width, e.Bounds.Height),
				new Point(e.Bounds.X + e.Bounds.Width - 20, e.Bounds.Height + 20),
				new Point(e.Bounds.Width + e.Bounds.X - 15, e.Bounds.Height / 2)
			};
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			e.Graphics.FillClosedCurve(brush, points, FillMode.Winding, -0.4f);
		}
	}

	protected override void WndProc(ref Message m)
	{
		// For message 522 the sign of WParam sets scrollDown. For message 277 the high 16 bits of
		// WParam are compared with the last value seen.
		if (m.Msg == 522)
		{
			this.scrollDown = ((int)m.WParam.ToInt64() < 0);
		}
		if (m.Msg == 277)
		{
			int position = m.WParam.ToInt32() >> 16;
			this.scrollDown = (position > this.lastScroll);
			this.lastScroll = position;
		}
		base.WndProc(ref m);
		if (m.Msg == 15 && this.GridLines && this.Items.Count > 0 && base.View == View.Details)
		{
			using Graphics graphics = this.CreateGraphics();
			using Pen pen = new Pen(this.GridLinesColor);
			// Column lines go at the running sum of column widths, offset by the negated value
			// from Module1.GetScrollPos.
			int x = -Module1.GetScrollPos((int)m.HWnd.ToInt64(), 0);
			// Exceptions while drawing these lines are caught and ignored; the base class has
			// already handled the message by this point.
			try
			{
				Point point;
				Point point2;
				int height;
				int y;
				for (int i = 0; i < this.Columns.Count; i++)
				{
					x += this.Columns[i].Width;
					point = new Point(x, this.ClientSize.Height);
					point2 = new Point(x, 0);
					graphics.DrawLine(pen, point2, point);
				}
				if (this.Items[0] != null)
				{
					this.firstRowLine = this.Items[0].Bounds.Bottom - 1;
					this.lastRowLine = this.Height - this.Items[0].Bounds.Y;
					height = this.Items[0].Bounds.Height;
					this.rowHeight = height;
					// Row lines start at the first row's bottom edge and are spaced by rowHeight.
					// They are walked upward from the far end when scrolling down and downward
					// otherwise. Example: first item at Y 20, height 17, control height 200 gives
					// firstRowLine 36 and lastRowLine 180. Scrolling down starts at 180 / 17 * 17
					// + 36 = 206 and draws 206, 189 and so on down to 36; otherwise it draws 36,
					// 53 and so on up to 172.
					if (this.scrollDown)
					{
						y = this.lastRowLine / height * height + this.firstRowLine;
					}
					else
					{
						y = this.firstRowLine;
					}
					while (this.scrollDown ? (y >= this.firstRowLine) : (y < this.lastRowLine))
					{
						// A y of -1 ends the walk, and firstRowLine is -1 when the first item's
						// bottom edge is at 0.
						if (y == -1)
						{
							break;
						}
						point = new Point(this.ClientSize.Width, y);
						point2 = new Point(0, y);
						graphics.DrawLine(pen, point2, point);
						if (this.scrollDown)
						{
							y = -this.rowHeight + y;
						}
						else
						{
							y = this.rowHeight + y;
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}

	protected bool scrollDown = false;

	protected int lastScroll = 0;

	protected bool enabledCustomPaint = false;

	public Color GridLinesColor = Color.FromArgb(63, 63, 70);

	public Color ColumnForeColor;

	public Color DefaultBackground = Color.FromArgb(37, 37, 38);

	public Color DefaultTextColor = Color.FromArgb(218, 218, 218);

	protected Color[] ColumnsBackgroundColors;

	/// <summary>
	/// Hides ListView.GridLines. Setting it asks WndProc to draw the lines, separate from the
	/// native setting on base.GridLines.
	/// </summary>
	public bool GridLines = false;

	public bool enableColumnCurve = false;

	protected int firstRowLine;

	protected int lastRowLine;

	protected int rowHeight;
}
