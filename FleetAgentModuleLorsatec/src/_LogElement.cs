public class _LogElement
{
    public string text;
    public string time;
    public string date;
    public System.Drawing.Color color;
    public System.Drawing.Color backcolor;
    public bool forward2irc;
    /// <summary>
    /// Typed as ValueType, so any boxed struct fits here.
    /// </summary>
    public System.ValueType Now;
    public System.ConsoleColor consoleColor;
    /// <summary>
    /// Any enum value can be stored, whatever its type.
    /// </summary>
    public System.Enum logType;
    public _LogElement()
    {
    }
};
