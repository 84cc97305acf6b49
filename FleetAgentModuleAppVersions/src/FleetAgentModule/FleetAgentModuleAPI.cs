using System;
using System.Reflection;
using System.Diagnostics;

namespace FleetAgentModule {
    /// <summary>
    /// MetaData of FleetAgentModule
    /// </summary>
    public class FleetAgentModuleMetaData {
        public String version;
        public int APIVersion;
        public String name;
        public FleetAgentModuleMetaData() {
            FileVersionInfo fi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            version = fi.FileMajorPart + "." + fi.FileMinorPart + "." + fi.FileBuildPart;
        }
        public override string ToString() {
            return name + " - " + version + " - API " + APIVersion;
        }
    }

    /// <summary>
    /// Abstract class representing FleetAgentModuleAble
    /// </summary>
    public abstract class AFleetAgentModule {

        /// <summary>
        /// Function to propagate logging messages.
        /// </summary>
        /// <param name="name">the message</param>
        public delegate void LogMessage(string name);

        public LogMessage logging;
        protected _Registry moduleReg;
        protected static string FleetAgentModuleRegKey = @"SOFTWARE\Elvizo\PatchReporter\Plugins";
        protected string dataHashKey;
        protected string data;
        public FleetAgentModuleMetaData metadata;
        public ExecutionResult executionResult;
        public bool triggerMail;
        public bool alwaysInclude;

        public AFleetAgentModule() {
            metadata = new FleetAgentModuleMetaData();
            moduleReg = new _Registry("HKEY_LOCAL_MACHINE", FleetAgentModuleRegKey);
            // GetType() yields the concrete subclass, so a module class named Foo stores its hash
            // under "FooHash".
            dataHashKey = this.GetType().Name + "Hash";
            triggerMail = false;
            alwaysInclude = false;
            executionResult = ExecutionResult.UNKNOWN;
        }

        /// <summary>
        /// Fires the execution of your FleetAgentModuleAble
        /// </summary>
        /// <param name="force">Forces the FleetAgentModuleAble to execute.</param>
        /// <returns>SUCCESS (new data was found and written to registry), NO_NEW_DATA, FAILURE</returns>
        public abstract ExecutionResult run(bool force);

        /// <summary>
        /// Called by the Framework to get Data of your FleetAgentModuleAble
        /// </summary>
        /// <returns>data collected by your FleetAgentModuleAble</returns>
        public String getData() {
            // Returns null until a subclass assigns data.
            return data;
        }

        /// <summary>
        /// Sends a string to the log
        /// </summary>
        /// <param name="text">the log message</param>
        protected void log(String text) {
            // The delegate is copied first so that a handler removed between the null check and
            // the call cannot cause a null invocation.
            LogMessage writeLog = logging;
            if (writeLog != null) {
                writeLog(text);
            }
        }

        /// <summary>
        /// Writes the hashed result of getData() into the Registry. This allows the PatchReporter to check if something
        /// was changed after the execution of your FleetAgentModuleAble.
        /// </summary>
        /// <returns>false if error writing to registry</returns>
        protected bool writeHashToRegistry(String hashedData) {
            return moduleReg.Write(dataHashKey, hashedData);
        }

        /// <summary>
        /// Checks if new data was found.
        /// </summary>
        /// <param name="newHash">hash of the current data</param>
        /// <returns>true if no hash is stored or the stored hash differs</returns>
        protected bool checkIfDataChanged(String newHash) {
            String oldHash = moduleReg.Read(dataHashKey);
            // A missing or empty stored hash counts as changed, so the first run always reports
            // new data.
            if (String.IsNullOrEmpty(oldHash)) return true;
            // String.Equals here is ordinal and case-sensitive, so hashes differing only in letter
            // case count as changed.
            return !oldHash.Equals(newHash);
        }

    } //End of class

    /// <summary>
    /// Result of Module Execution
    /// </summary>
    public enum ExecutionResult {
        SUCCESS=4,              // new data was found and the hash was written to registry
        PARTIAL_SUCCESS=3,
        NO_NEW_DATA=2,          // no new data was found
        FAILURE=1,              // error writing to registry or something else
        UNKNOWN=0               // Nothing executed
    }

}
