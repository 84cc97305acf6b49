using System.Reflection;
using System.Windows.Forms;

public static class ReflectionHelper
{
    /// <summary>
    /// turns on the control's protected DoubleBuffered property, against flicker
    /// </summary>
    public static void enableDoubleBuffed(Control control)
    {
        // The lookup is on Control, so this works for any derived control.
        typeof(Control).GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(control, true, null);
    }
}
