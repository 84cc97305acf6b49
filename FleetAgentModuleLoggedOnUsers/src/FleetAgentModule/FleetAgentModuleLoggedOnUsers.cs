/*
 * Collects the accounts of interactive logon sessions through WMI and reports them as text only
 * when they differ from the last reported run. The abstract base gives each module its metadata, a
 * log callback and a registry key under HKLM where a per-type hash of the last data is kept. A run
 * rebuilds the sorted user list, formats it into data, hashes it, and compares the hash with the
 * stored one. A change or force sets triggerMail and stores the new hash. getData exposes the text
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Text;

namespace FleetAgentModule
{
    public class FleetAgentModuleMetaData
    {
        public string version;
        public int APIVersion;
        public string name;

        public FleetAgentModuleMetaData()
        {
            FileVersionInfo Info = FileVersionInfo.GetVersionInfo(
                Assembly.GetExecutingAssembly().Location);
            // Version is major.minor.build of the executing assembly's file version, e.g. 2.5.31;
            // the revision part is dropped.
            this.version = Info.FileMajorPart + "." + Info.FileMinorPart + "." + Info.FileBuildPart;
        }

        public override string ToString()
        {
            return name + " - " + version + " - API " + APIVersion;
        }
    }

    public abstract class AFleetAgentModule
    {
        protected static string FleetAgentModuleRegKey = @"SOFTWARE\Elvizo\PatchReporter\Plugins";

        public delegate void LogMessage(string name);
        public LogMessage logging;

        protected _Registry moduleReg;
        protected string dataHashKey;
        protected string data;
        public FleetAgentModuleMetaData metadata;
        public ExecutionResult executionResult;
        public bool triggerMail;
        public bool alwaysInclude;

        public abstract ExecutionResult run(bool force);

        public AFleetAgentModule()
        {
            metadata = new FleetAgentModuleMetaData();
            moduleReg = new _Registry("HKEY_LOCAL_MACHINE", FleetAgentModuleRegKey);
            // One stored hash per concrete type, e.g. FleetAgentModuleLoggedOnUsersHash, so
            // modules sharing the plugin key keep separate values.
            dataHashKey = this.GetType().Name + "Hash";
            triggerMail = false;
            alwaysInclude = false;
            executionResult = ExecutionResult.UNKNOWN;
        }

        public string getData()
        {
            return data;
        }

        protected void log(string text)
        {
            // Copying the delegate first means a handler removed after the null check can't leave
            // a null to be invoked.
            LogMessage myLogMessage = logging;
            if (myLogMessage != null)
            {
                myLogMessage(text);
            }
        }

        protected bool writeHashToRegistry(string hashedData)
        {
            return moduleReg.Write(dataHashKey, hashedData);
        }

        protected bool checkIfDataChanged(string newHash)
        {
            string oldValue = moduleReg.Read(dataHashKey);
            // A missing value reads as empty and counts as changed, so the first run reports. A
            // read that throws returns "FAIL", which is compared like any other stored value.
            return String.IsNullOrEmpty(oldValue) || (!oldValue.Equals(newHash));
        }

    }
}

namespace FleetAgentModule.LoadableModule
{
    public class FleetAgentModuleLoggedOnUsers : AFleetAgentModule
    {
        protected List<string> users;

        public FleetAgentModuleLoggedOnUsers()
            : base()
        {
            // Replaces the instance the base constructor made, then fills in the fields only this
            // module sets.
            metadata = new FleetAgentModuleMetaData();
            metadata.APIVersion = 1;
            metadata.name = this.GetType().Name;
            users = new List<string>();
        }

        public override ExecutionResult run(bool force)
        {
            log(this.metadata + " started.");
            // Reset per run so a previous run's flag or users don't carry into this result.
            this.triggerMail = false;
            users.Clear();
            StringBuilder sb = new StringBuilder();

            // Querying WMI

            string[] entries = null;
            string[] sessions = null;
            _WMI wmi = new _WMI();

            // Each returned row yields Antecedent then Dependent, so entries alternates account
            // path and session path: row k sits at 2k and 2k+1.
            string[] props = new string[2];
            props[0] = "Antecedent";
            props[1] = "Dependent";

            if (wmi.query("SELECT * FROM Win32_LoggedOnUser", props, ref entries))
            {
                // Sessions are limited to logon types 2 and 10; each session adds one LogonId to
                // sessions.
                if (wmi.query("select * from Win32_LogonSession where logonType=2 or logonType = 10", new string[1] { "LogonId" }, ref sessions))
                {
                    foreach (string s in sessions)
                    {
                        for (int i = 0; i < entries.Length; i++)
                        {
                            // A Dependent naming this session matched, so entries[i - 1] is the
                            // Antecedent of the same row, the account's object path.
                            if (entries[i].Contains("Win32_LogonSession.LogonId=\"" + s + "\""))
                            {
                                try
                                {
                                    ManagementObject mo = new ManagementObject();

                                    ManagementPath mp = new ManagementPath(entries[i - 1]);

                                    mo.Path = mp;
                                    // Get loads the account object so Disabled and Name can be
                                    // read; disabled accounts are skipped.
                                    mo.Get();
                                    bool disabled = Boolean.Parse(mo["Disabled"].ToString());
                                    if (disabled == true)
                                        continue;

                                    string user = mo["Name"].ToString(); 
                                    log("User found in(xp) Win32_LogonSession : " + user);
                                    addUser(user);
                                }
                                catch (Exception)
                                {
                                    // Any failure loading or parsing this account skips only this
                                    // entry, not the whole run.
                                    continue;
                                }
                            }
                        }
                    }
                }
            }

            // Sorting makes the text, and so its hash, independent of the order WMI returns rows
            // in.
            users.Sort();

            foreach (string user in users)
            {
                sb.AppendLine("LoggedOnUser=" + user);
            }
            // If either WMI query fails, no users are added and data is empty, which is still
            // hashed and compared.
            data = sb.ToString();

            string newValue = Tools.createDataHash(ref data);
            executionResult = ExecutionResult.NO_NEW_DATA;

            // force reports even unchanged data. A failed hash write leaves the old hash in place,
            // so the same data counts as changed again on the next run.
            if (force || checkIfDataChanged(newValue))
            {
                triggerMail = true;
                if (writeHashToRegistry(newValue))
                {
                    executionResult = ExecutionResult.SUCCESS;
                }
                else
                {
                    log(metadata.name + ", Failed to save hash to registry: " + moduleReg.Log);
                    executionResult = ExecutionResult.FAILURE;
                }
            }
            return executionResult;

        }

        /// <summary>
        /// Duplicates are detected case-insensitively through ToLower and the first spelling is
        /// kept: adding "Admin" then "ADMIN" leaves only "Admin".
        /// </summary>
        protected void addUser(string user)
        {
            foreach (string myuser in users)
            {
                if (myuser.ToLower().Equals(user.ToLower()))
                {
                    return;
                }
            }
            users.Add(user);
        }

    }
}
