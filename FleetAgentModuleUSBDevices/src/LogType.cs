/// <summary>
/// Categories for log messages, with Normal as the zero default value.
/// </summary>
public enum LogType
{
    Normal = 0,
    Error = 1,
    Info = 2,
    Success = 3,
    Warning = 4
}
