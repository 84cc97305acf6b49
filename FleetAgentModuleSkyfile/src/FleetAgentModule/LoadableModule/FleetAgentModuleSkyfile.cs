/*
 * Finds the installed versions of two products from install folders stored in the registry, hashes
 * them and reports whether they changed since the last stored hash. run calls getVersions, turns
 * the result into the data string, hashes its ASCII bytes with SHA-256 and hands the string form
 * of the hash to checkIfDataChanged. On a change, or when forced, it sets triggerMail and writes
 * the hash to moduleReg under dataHashKey, so later runs compare against it. The outcome is
 * returned and also kept in executionResult.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace FleetAgentModule.LoadableModule
{
    public class FleetAgentModuleSkyfile : AFleetAgentModule
    {

        /// <summary>
        /// When the constuctor is called, set the object's metadata.
        /// </summary>
        public FleetAgentModuleSkyfile() : base()
        {
            FleetAgentModuleMetaData s = new FleetAgentModuleMetaData();
            metadata = s;
            s.APIVersion = 1;
            // The name comes from the runtime type, so for this class it is
            // "FleetAgentModuleSkyfile".
            s.name = this.GetType().Name;
        }

        /// <summary>
        /// The run method is called by the main Fleet app and executes the module logic.
        /// </summary>
        /// <returns></returns>
        public override ExecutionResult run(bool force)
        {
            if (logging != null) { logging(metadata + " started."); }

            var versions = getVersions();
            // executionResult is set as well as returned, so the field always matches what run
            // reports.
            if (versions == null) { executionResult = ExecutionResult.FAILURE; return ExecutionResult.FAILURE; }

            data = versions.ToString();

            string hash;

            string input = data;
            // ASCII encoding turns any non-ASCII character into '?'.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(input);
            var sha256 = new SHA256Managed();
            byte[] hashBytes = sha256.ComputeHash(bytes);
            hash = Module1.hashToString(hashBytes);

            // This stays the result unless a change is detected or the run is forced.
            executionResult = ExecutionResult.NO_NEW_DATA;
            //if data changed
            if (force == true || checkIfDataChanged(hash) == true)
            {
                // When force is true, checkIfDataChanged is not called at all. triggerMail is set
                // even if the hash write below fails.
                triggerMail = true;
                // The saved hash becomes the baseline for the next comparison.
                if (moduleReg.Write(dataHashKey, hash))
                {
                    executionResult = ExecutionResult.SUCCESS;
                }
                else
                {
                    if (logging != null) { logging(metadata.name + ", Failed to save hash to registry: " + moduleReg.Log); }
                    executionResult = ExecutionResult.FAILURE;
                }
            }

            return executionResult; //default to no new data
        }

        private SkyfileVersions getVersions()
        {
            var versions = new SkyfileVersions();
            _Registry reg = new _Registry("HKEY_LOCAL_MACHINE", @"SOFTWARE\Shamrock\Shamrock");
            string autosyncPath;
            string noadPath = reg.Read(@"NOAD");
            string skyfilePath = reg.Read(@"SKYFILE");
            // The method returns early only when both paths are empty; if one is present, it goes
            // on.
            if (String.IsNullOrEmpty(noadPath) && String.IsNullOrEmpty(skyfilePath))
            {
                if (logging != null) { logging(metadata + " unable to get install locations."); }
                return null;
            }

            //get filepath for NOAD version
            bool foundNoadVersion = false;
            string versionFile = System.IO.Path.Combine(noadPath, @"Version.txt");
            if (System.IO.File.Exists(versionFile))
            {
                using System.IO.StreamReader version = new System.IO.StreamReader(versionFile);
                // Only the first line of Version.txt is taken as the version.
                versions.NOAD = version.ReadLine();
                foundNoadVersion = true;
            }

            //get filepath for mail version
            autosyncPath = System.IO.Path.Combine(skyfilePath, @"AUTOSYNC.EXE");
            if (System.IO.File.Exists(autosyncPath))
            {
                System.Diagnostics.FileVersionInfo autosyncVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(autosyncPath);
                
                string version;
                version = autosyncVersionInfo.FileMajorPart + "." + autosyncVersionInfo.FileMinorPart + "." + autosyncVersionInfo.FileBuildPart;
                // The private part becomes a letter: 1 gives 'a' and 2 gives 'b'. For example,
                // 5.2.10 with private part 1 becomes "5.2.10a".
                if (autosyncVersionInfo.FilePrivatePart > 0) { version += (char)(autosyncVersionInfo.FilePrivatePart + 96); }

                versions.mail = version;
            } else if(foundNoadVersion == false) {
                if (logging != null) { logging(metadata + " unable to find versions."); }
                // The method gives up only when neither Version.txt nor AUTOSYNC.EXE was found.
                return null;
            }

            return versions;
        }
    }
}
