/// <summary>
/// Log message categories with fixed integer codes; Normal is the zero default.
/// </summary>
public enum LogType
{
	Error = 1,
	Warning = 4,
	Success = 3,
	Info = 2,
	Normal = 0
}
