using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>
/// paints a header panel with the dark gradient the log's column headers use
/// </summary>
public class _hlpPaint
{
    public Color[] colors = { Color.FromArgb(82, 82, 82), Color.FromArgb(60, 60, 60), Color.FromArgb(82, 82, 82) };

    public void FormPaint(Control control, ref PaintEventArgs e)
    {
        Rectangle rect = control.ClientRectangle;
        // LinearGradientBrush rejects an empty rectangle, so a zero-size control is not painted.
        if (rect.Width == 0 || rect.Height == 0)
            return;
        using (LinearGradientBrush brush = new LinearGradientBrush(rect, colors[0], colors[2], 90.0f))
        {
            // Three stops: colors[0] at the top, colors[1] at mid height, colors[2] at the bottom,
            // because the angle is 90.
            brush.InterpolationColors = new ColorBlend { Colors = colors, Positions = new[] { 0f, 0.5f, 1f } };
            e.Graphics.FillRectangle(brush, rect);
        }
    }
}
