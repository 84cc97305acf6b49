using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

internal class darkList : ListView
{
	public darkList(ListView listView1)
	{
		bool flag = false;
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
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				base.Dispose(true);
			}
		}
	}

	public darkList()
	{
		bool flag = false;
		try
		{
			this.init();
			flag = true;
		}
		finally
		{
			if (!flag)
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
		bool flag = !this.enabledCustomPaint;
		if (flag)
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
		Rectangle bounds = e.Bounds;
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
			Color black = Color.Black;
			Color black2 = Color.Black;
			using LinearGradientBrush linearGradientBrush = new LinearGradientBrush(e.Bounds, black2, black, 90.0f);
			ColorBlend colorBlend = new ColorBlend(this.ColumnsBackgroundColors.Length);
			int arg_5E_0 = 0;
			int num = this.ColumnsBackgroundColors.Length - 1;
			for (int i = arg_5E_0; i <= num; i++)
			{
				float num2 = (float)i / (float)num;
				colorBlend.Positions[i] = num2;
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
		Rectangle bounds2 = e.Bounds;
		if (bounds2.X > 0)
		{
			Rectangle bounds3 = e.Bounds;
			Rectangle bounds4 = e.Bounds;
			Point point = new Point(bounds4.X, bounds3.Y);
			Rectangle bounds5 = e.Bounds;
			Rectangle bounds6 = e.Bounds;
			Point point2 = new Point(bounds6.X, bounds5.Height);
			using Pen pen = new Pen(this.GridLinesColor);
			e.Graphics.DrawLine(pen, point, point2);
		}
		if (this.enableColumnCurve)
		{
			using SolidBrush brush = new SolidBrush(Color.FromArgb(25, 255, 255, 255));
			Rectangle bounds7 = e.Bounds;
			Rectangle bounds8 = e.Bounds;
			int num3 = bounds7.Width - 20;
			Point[] points = new Point[]
			{
				new Point(bounds8.X + num3, 0),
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
		bool flag = m.Msg == 522;
		if (flag)
		{
			this.scrollDown = ((int)m.WParam.ToInt64() < 0);
		}
		bool flag2 = m.Msg == 277;
		if (flag2)
		{
			int num = m.WParam.ToInt32() >> 16;
			this.scrollDown = (num > this.lastScroll);
			this.lastScroll = num;
		}
		base.WndProc(ref m);
		bool flag3 = m.Msg == 15 && this.GridLines && this.Items.Count > 0 && base.View == View.Details;
		if (flag3)
		{
			using Graphics graphics = this.CreateGraphics();
			using Pen pen = new Pen(this.GridLinesColor);
			int num2 = -Module1.GetScrollPos((int)m.HWnd.ToInt64(), 0);
			try
			{
				int num3 = 0;
				int num4 = this.Columns.Count - 1;
				int i;
				Point point;
				Point point2;
				int num5;
				int j;
				for (i = num3; i <= num4; i++)
				{
					num2 += this.Columns[i].Width;
					point = new Point(num2, this.ClientSize.Height);
					point2 = new Point(num2, 0);
					graphics.DrawLine(pen, point2, point);
				}
				bool flag4 = this.Items[0] == null;
				if (!flag4)
				{
					this.firstRowLine = this.Items[0].Bounds.Bottom - 1;
					this.lastRowLine = this.Height - this.Items[0].Bounds.Y;
					num5 = this.Items[0].Bounds.Height;
					this.rowHeight = num5;
					bool flag5 = this.scrollDown;
					if (flag5)
					{
						j = this.lastRowLine / num5 * num5 + this.firstRowLine;
					}
					else
					{
						j = this.firstRowLine;
					}
					while (flag5 ? (j >= this.firstRowLine) : (j < this.lastRowLine))
					{
						bool flag6 = j == -1;
						if (flag6)
						{
							break;
						}
						point = new Point(this.ClientSize.Width, j);
						point2 = new Point(0, j);
						graphics.DrawLine(pen, point2, point);
						flag5 = this.scrollDown;
						if (flag5)
						{
							j = -this.rowHeight + j;
						}
						else
						{
							j = this.rowHeight + j;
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

	public bool GridLines = false;

	public bool enableColumnCurve = false;

	protected int firstRowLine;

	protected int lastRowLine;

	protected int rowHeight;
}
