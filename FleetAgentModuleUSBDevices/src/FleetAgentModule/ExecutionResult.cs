/*
 * Outcome codes for an execution, numbered from UNKNOWN (0) to SUCCESS (4).
 */
namespace FleetAgentModule
{
    using Microsoft.Win32;

    public enum ExecutionResult
    {
        SUCCESS = 4,
        PARTIAL_SUCCESS = 3,
        NO_NEW_DATA = 2,
        FAILURE = 1,
        UNKNOWN = 0
    }
}
