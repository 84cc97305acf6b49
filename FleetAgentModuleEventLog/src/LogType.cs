/// <summary>
/// Log severity levels, numbered from Normal at 0 up to Warning at 4.
/// </summary>
public enum LogType : int
{
	Warning = 4,
	Success = 3,
	Info = 2,
	Error = 1,
	Normal = 0
}
