/// <summary>
/// Severity categories a log message can be tagged with.
/// </summary>
public enum LogType
{
    Normal,
    Error,
    Info,
    Success,
    Warning
}
