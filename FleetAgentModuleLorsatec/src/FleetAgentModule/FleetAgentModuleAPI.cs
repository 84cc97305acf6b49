using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using FleetAgentModule;
using System.Diagnostics;

namespace FleetAgentModule
{
    /// <summary>
    /// container class for module name and version
    /// </summary>
    public class FleetAgentModuleMetaData
    {
        public string version;
        public int APIVersion;
        public string name;

        public FleetAgentModuleMetaData()
        {
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            version = myFileVersionInfo.FileMajorPart + "." + myFileVersionInfo.FileMinorPart + "." + myFileVersionInfo.FileBuildPart;
        }

        public override string ToString()
        {
            return (name + " - " + version + " - API " + APIVersion);
        }
    }

    public abstract class AFleetAgentModule
    {
        #region fields

        protected static string FleetAgentModuleRegKey = @"SOFTWARE\Elvizo\PatchReporter\Plugins";

        /// <summary>
        /// Interface for logger
        /// </summary>
        public LogMessage logging;


        /// <summary>
        /// contains the persistent part of the module
        /// </summary>
        protected _Registry moduleReg;


        /// <summary>
        /// key, where the hashvalue is stored
        /// </summary>
        protected string dataHashKey;

        /// <summary>
        /// contains the raw data
        /// </summary>
        protected String data;

        /// <summary>
        /// Metadata object 
        /// </summary>
        public FleetAgentModuleMetaData metadata;

        /// <summary>
        /// result of execution
        /// </summary>
        public ExecutionResult executionResult;


        /// <summary>
        /// set this to true, if the module should trigger sending of emails object 
        /// </summary>
        public bool triggerMail;

        /// <summary>
        /// set this to true by every submodule, which should always be included in the report (a bit hacky)
        /// </summary>
        public bool alwaysInclude;

        #endregion fields

        /// <summary>
        /// init all fields and call all static initializers
        /// </summary>
        public AFleetAgentModule()
        {
            metadata = new FleetAgentModuleMetaData();
            moduleReg = new _Registry("HKEY_LOCAL_MACHINE", FleetAgentModuleRegKey);
            // Named after the concrete type, e.g. "LorsatecHash", so each module keeps its own
            // value under the shared key.
            dataHashKey = this.GetType().Name + "Hash";
            triggerMail = false;
            alwaysInclude = false;
            executionResult = ExecutionResult.UNKNOWN;
        }

        /// <summary>
        /// abstract method for module run. Do not return data. Use protected field "data" for this purpose.
        /// </summary>
        /// <param name="force">force the module to run, even if dataHash says that nothing happened</param>
        /// <returns>the result of the execution</returns>
        public abstract ExecutionResult run(bool force);


        /// <summary>
        /// getter for protected field data
        /// </summary>
        /// <returns>protected field data</returns>
        public string getData()
        {
            return data;
        }


        /// <summary>
        /// log function using the external logger
        /// </summary>
        /// <param name="text"></param>
        protected void log(string text)
        {
            // When no logger is set, messages are dropped.
            if (logging != null)
                logging(text);
        }

        /// <summary>
        /// writes the given hash to the registry key of the module, with hysteresis
        /// </summary>
        /// <param name="hashedData">the hashvalue which should be stored in registry</param>
        /// <param name="counter">the value that the hysteresis counter should be set to</param>
        /// <returns></returns>
        protected bool writeHashToRegistry(string hashedData, int counter)
        {
            // Stored as "hash|counter", e.g. "ab12|1".
            return moduleReg.Write(dataHashKey, hashedData + "|" + counter.ToString());
        }

        /// <summary>
        /// writes the given hash to the registry key of the module, with counter = 0
        /// </summary>
        /// <param name="hashedData">the hashvalue which should be stored in registry</param>
        /// <returns></returns>
        protected bool writeHashToRegistry(string hashedData)
        {
            return moduleReg.Write(dataHashKey, hashedData + "|" + 0.ToString());
        }

        /// <summary>
        /// check, if the given hash differs from the hash stored in the registry,
        /// a hysteresis counter keeps track, how often this happens and
        /// returns true, if the change persisted for the given number of checks.
        /// </summary>
        /// <param name="newHash">the new hashvalue</param>
        /// <param name="hysteresis">the number of checks until data is sent anyway</param>
        /// <returns>true, if the hash is different and still different after "hysteresis" checks</returns>
        protected bool checkIfDataChanged(string newHash, int hysteresis)
        {
            // No stored value counts as changed, so the first run always reports.
            string oldHash = moduleReg.Read(dataHashKey);
            if (String.IsNullOrEmpty(oldHash))
                return true;
            int counter = 0;
            string[] oldHashArray = oldHash.Split('|');
            string currentHash = "";
            int length = oldHashArray.Length;
            // A stored value without '|' is read as counter 0.
            if (length == 1)
            {
                currentHash = oldHashArray[0];
                counter = 0;
            }
            if (length >= 2)
            {
                currentHash = oldHashArray[0];
                // A non-numeric counter is read as 0.
                counter = oldHashArray[1].parseIntOrDefault(0);
            }

            // When the hash matches again, a pending counter is reset to 0, so only consecutive
            // differences add up.
            bool hashEqual = currentHash.Equals(newHash);
            if (hashEqual)
            {
                if (counter > 0)
                    writeHashToRegistry(currentHash);
                return false;
            }
            else if (counter >= hysteresis)
            {
                log("Hysteresis counter maxed: " + counter);
                return true;
            }
            else
            {
                // The old hash stays stored, so each check compares against the last reported
                // data.
                writeHashToRegistry(currentHash, counter + 1);
                return false;
            }
        }


        protected bool checkIfDataChanged(string newHash)
        {
            // The default hysteresis is 2, so a change is reported on the third consecutive
            // differing check.
            return checkIfDataChanged(newHash, 2);
        }


        /// <summary>
        /// plugin communicates its current status
        /// </summary>
        /// <param name="name"></param>
        public delegate void LogMessage(String name);
    }
}
