/// <summary>
/// Two integer-backed enums: severities for log messages, and outcome codes for a module run, with
/// values rising from unknown to full success.
/// </summary>
public enum LogType : int
{
        Normal = 0,
        Error = 1,
        Info = 2,
        Success = 3,
        Warning = 4,
}

namespace FleetAgentModule
{
        public enum ExecutionResult : int
        {
                UNKNOWN = 0,
                FAILURE = 1,
                NO_NEW_DATA = 2,
                PARTIAL_SUCCESS = 3,
                SUCCESS = 4,
        }
}
