/*
 * Reports the installed versions of two applications, read from their uninstall registry entries,
 * as module data. run gathers the versions and renders them as "AppVersion=name|version" lines. It
 * hashes that text with SHA-256 and compares the hash with the one kept in the registry under
 * dataHashKey. A changed hash, or force, sets triggerMail and stores the new hash, so a later run
 * with nothing changed reports NO_NEW_DATA.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace FleetAgentModule.LoadableModule {
    public class FleetAgentModuleAppVersions : AFleetAgentModule {

        /// <summary>
        /// Filled by getNOAD and then getSkyFile, holding only applications whose version was
        /// found.
        /// </summary>
        private List<AppVersion> applications;

        public FleetAgentModuleAppVersions() {
            // Replaces the base metadata so APIVersion and name can be set; the start log line in
            // run prints this object.
            metadata = new FleetAgentModuleMetaData();
            metadata.APIVersion = 1;
            metadata.name = this.GetType().Name;
            this.applications = new List<AppVersion>();
        }

        public override ExecutionResult run(bool force) {
            if (logging != null) {
                logging(metadata + " started.");
            }
            getNOAD();
            getSkyFile();

            StringBuilder builder = new StringBuilder();
            foreach (AppVersion app in applications) {
                // An installed NOAD version "1.2" gives the line "AppVersion=NOAD|1.2" followed by
                // a newline.
                builder.Append("AppVersion=").AppendLine(app.ToString());
            }
            data = builder.ToString();

            string hash = Module1.hashToString(new SHA256Managed().ComputeHash(Encoding.ASCII.GetBytes(data)));
            executionResult = ExecutionResult.NO_NEW_DATA;
            // Without force, an unchanged hash leaves the result at NO_NEW_DATA and triggerMail
            // untouched.
            if (force || checkIfDataChanged(hash)) {
                triggerMail = true;  //new data overview mail should be sent
                if (moduleReg.Write(dataHashKey, hash)) {
                    executionResult = ExecutionResult.SUCCESS;
                } else {
                    if (logging != null) {
                        logging(metadata.name + ", Failed to save hash to registry: " + moduleReg.Log);
                    }
                    executionResult = ExecutionResult.FAILURE;
                }
            }
            return executionResult;
        }

        protected void getNOAD() {
            AppVersion app = new AppVersion("NOAD");
            // We are running as 32bit process, ask for WOW6432Node
            _Registry reg = new _Registry("HKEY_LOCAL_MACHINE", @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\NOAD");
            string version = reg.Read("DisplayVersion", "");
            app.version = version;
            // Read with an empty default returns "" both for a missing value and for a read error,
            // so either case tries the second path.
            if (version.Length == 0) {  //Try lookup on different location, maybe we are running on a 64bit system
                reg.subKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\NOAD";
                app.version = reg.Read("DisplayVersion", "");
            }            
            if (app.version.Length > 0) applications.Add(app);
        }

        protected void getSkyFile() {
            AppVersion app = new AppVersion("SkyFile");
            // We are running as 32bit process, ask for WOW6432Node
            _Registry reg = new _Registry("HKEY_LOCAL_MACHINE", @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\SKYFILE");
            string version = reg.Read("DisplayVersion", "");
            app.version = version;
            if (version.Length == 0) {  //Try lookup on different location, maybe we are running on a 64bit system
                reg.subKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SKYFILE";
                app.version = reg.Read("DisplayVersion", "");
            }
            if (app.version.Length > 0) applications.Add(app);
        }

    }
}
