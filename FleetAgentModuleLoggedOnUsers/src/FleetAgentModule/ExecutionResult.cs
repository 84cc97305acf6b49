/*
 * Outcome codes a module's run reports, from UNKNOWN to SUCCESS.
 */
namespace FleetAgentModule
{
    public enum ExecutionResult
    {
        UNKNOWN = 0,
        FAILURE = 1,
        NO_NEW_DATA = 2,
        PARTIAL_SUCCESS = 3,
        SUCCESS = 4
    }
}
