/*
 * Defines numeric codes for module run results and for log severity.
 */
namespace FleetAgentModule
{
	public enum ExecutionResult : int
	{
		SUCCESS = 4,
		PARTIAL_SUCCESS = 3,
		NO_NEW_DATA = 2,
		FAILURE = 1,
		UNKNOWN = 0
	}
}

public enum LogType : int
{
	Warning = 4,
	Success = 3,
	Info = 2,
	Error = 1,
	Normal = 0
}
