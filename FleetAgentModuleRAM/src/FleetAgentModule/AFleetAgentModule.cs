/*
 * Defines the shared base for loadable agent modules and the ExecutionResult values they report. A
 * subclass implements run(force), fills the protected data string that getData returns, and sets
 * executionResult, triggerMail and alwaysInclude for the host to read. Change detection keeps a
 * hash in the registry under a per-class key: checkIfDataChanged compares against it, and
 * writeHashToRegistry stores a new one.
 */
using System;

namespace FleetAgentModule
{
    public enum ExecutionResult
    {
        SUCCESS = 4,
        PARTIAL_SUCCESS = 3,
        NO_NEW_DATA = 2,
        FAILURE = 1, 
        UNKNOWN = 0
    }

    public abstract class AFleetAgentModule
    {
        /// <summary>
        /// Every module's moduleReg points at this key under HKEY_LOCAL_MACHINE, so each module's
        /// values share one registry location.
        /// </summary>
        static protected string FleetAgentModuleRegKey = @"SOFTWARE\Elvizo\PatchReporter\Plugins";
        protected _Registry moduleReg;
        public delegate void LogMessage(string name);
        public FleetAgentModuleMetaData metadata;
        public LogMessage logging;
        protected string dataHashKey;
        protected string data;
        public ExecutionResult executionResult;
        public bool triggerMail;
        public bool alwaysInclude;

        public AFleetAgentModule()
        {
            metadata = new FleetAgentModuleMetaData();
            moduleReg = new _Registry("HKEY_LOCAL_MACHINE", FleetAgentModuleRegKey);
            // The key is built from the concrete class name, e.g. "FleetAgentModuleRAMHash", so
            // each module keeps its own hash.
            dataHashKey = this.GetType().Name + "Hash";
            triggerMail = false;
            alwaysInclude = false;
            executionResult = ExecutionResult.UNKNOWN;
        }

        abstract public ExecutionResult run(bool force);

        public string getData()
        {
            return data;
        }

        protected void log(string text)
        {
            // logging is optional, so a module with no delegate assigned logs nothing.
            if (logging != null)
                logging(text);
        }

        protected bool writeHashToRegistry(string hashedData)
        {
            return moduleReg.Write(dataHashKey, hashedData);            
        }

        protected bool checkIfDataChanged(string newHash)
        {               
            string oldhash = moduleReg.Read(dataHashKey);
            // A missing or empty stored hash counts as changed, so the first run always reports
            // new data.
            if (string.IsNullOrEmpty(oldhash))
            {
                return true;
            }
            return (!oldhash.Equals(newHash)) ? true : false;
        }
    }
}
