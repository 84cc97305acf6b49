/*
 * Collects the machine's Windows update state, turns it into a text report and detects whether it
 * changed since the last run. run calls getWindowsUpdates, getLatestKB and getHotFix, and writes
 * each result both into the report stored in data and into a separate string. That second string
 * is hashed with SHA-256, and checkIfDataChanged compares the hash with the stored one. When the
 * run is forced or the hash differs, triggerMail is set and the hash is saved with
 * writeHashToRegistry. getLatestKB and getHotFix both query Win32_QuickFixEngineering through
 * WmiHelper and read its flat result array.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace FleetAgentModule.LoadableModule
{
        public partial class FleetAgentModuleWindowsUpdates : AFleetAgentModule
        {
                public FleetAgentModuleWindowsUpdates()
                        : base()
                {
                        // The name comes from the runtime type, so a subclass would report its own
                        // class name here.
                        metadata.APIVersion = 1;
                        metadata.name = this.GetType().Name;
                }

                public override ExecutionResult run(bool force)
                {
                        // logging is a delegate that may be null, so every call to it in this
                        // method is guarded.
                        if (logging != null) { logging(metadata + " started."); }
                        List<WindowsUpdate> updates = null;
                        string update;
                        int latestKB;

                        try
                        {
                                updates = getWindowsUpdates();
                        }
                        catch (Exception ex)
                        {
                                log("Error getting windows updates: " + ex.ToString());
                        }
                        // A null list means getWindowsUpdates threw or returned nothing. An empty
                        // list stops the run before any KB or hotfix query is made.
                        if (updates == null) { return ExecutionResult.FAILURE; }
                        if (updates.Count == 0)
                        {
                                if (logging != null) { logging("No Windows updates found."); }
                                return ExecutionResult.NO_NEW_DATA;
                        }
                        string msg = "Found " + updates.Count + " updates.";
                        if (logging != null) { logging(msg); }

                        // sb builds the human-readable report; hashSB only feeds the change hash
                        // and never carries the "Update=" style labels.
                        StringBuilder sb = new StringBuilder();
                        StringBuilder hashSB = new StringBuilder();
                        foreach (WindowsUpdate windowsUpdate in updates)
                        {
                                update = windowsUpdate.ToString();
                                sb.Append("Update=").AppendLine(update);
                                // Defender and Endpoint Protection definition updates still appear
                                // in the report but are left out of the hash. A change in those
                                // alone therefore does not count as new data.
                                if (!update.Contains("Definition Update for Windows Defender Antivirus") && !update.Contains("Definition Update for Microsoft Endpoint Protection"))
                                {
                                        hashSB.Append(update);
                                }
                        }
                        // getLatestKB returns -1 when no HotFixID parsed, and that -1 is still
                        // reported and hashed.
                        latestKB = getLatestKB();
                        sb.Append("latestKB=").AppendLine(Convert.ToString(latestKB));
                        hashSB.Append(Convert.ToString(latestKB));

                        // getHotFix returns an empty list, not null, when the WMI query fails, so
                        // the loop just adds nothing.
                        List<WindowsHotFix> fixList = getHotFix();
                        foreach (WindowsHotFix fix in fixList)
                        {
                                string fixStr = fix.ToString();
                                sb.Append("HotFix=").AppendLine(fixStr);
                                hashSB.Append(fixStr);
                        }

                        data = sb.ToString();
                        string dataStr = hashSB.ToString();

                        // The hash input is encoded as ASCII, so any non-ASCII character becomes
                        // '?' before hashing.
                        byte[] sha256 = new SHA256Managed().ComputeHash(Encoding.ASCII.GetBytes(dataStr));
                        string hash = Module1.hashToString(sha256);
                        // Stays NO_NEW_DATA when the run is not forced and checkIfDataChanged
                        // reports no change.
                        executionResult = ExecutionResult.NO_NEW_DATA;
                        // force skips the comparison entirely. Because || short-circuits,
                        // checkIfDataChanged is not called at all on a forced run.
                        if (force || checkIfDataChanged(hash, 2))
                        {
                                triggerMail = true;
                                // The new hash is stored only on this path. If saving fails, the
                                // result is FAILURE even though data was already filled in.
                                if (writeHashToRegistry(hash))
                                {
                                        executionResult = ExecutionResult.SUCCESS;
                                }
                                else
                                {
                                        if (logging != null) { logging(metadata.name + ", Failed to save hash to registry: " + moduleReg.Log); }
                                        executionResult = ExecutionResult.FAILURE;
                                }
                        }

                        return executionResult;
                }

                /// <summary>
                /// Returns the largest numeric KB id among installed hotfixes. For example,
                /// "KB5034441" and "kb890830" give 5034441. Ids without a "kb" prefix are ignored,
                /// and the result is -1 when none parse or the query fails.
                /// </summary>
                private int getLatestKB()
                {
                        string[] result = null;
                        string[] props = new string[] { "HotFixID" };
                        WmiHelper wmiQuery = new WmiHelper();
                        int latestKB = -1;
                        string query = "SELECT * FROM Win32_QuickFixEngineering";
                        if (wmiQuery.query(wmiQuery.defaultNamespace, query, props, ref result, true))
                        {
                                for (int a = 0; a < result.Length; a++)
                                {
                                        string fix = result[a];
                                        // The prefix test is case-insensitive, and Substring(2)
                                        // then drops exactly those two characters.
                                        if (fix.ToLower().StartsWith("kb"))
                                        {
                                                fix = fix.Substring(2);
                                                // An unparsable remainder gets the -1 passed as
                                                // default, which can never exceed latestKB.
                                                int kb = Module1.parseIntOrDefault(fix, -1);
                                                if (kb > latestKB)
                                                {
                                                        latestKB = kb;
                                                }
                                        }
                                }
                        }
                        return latestKB;
                }

                /// <summary>
                /// Builds one WindowsHotFix per WMI object, or an empty list when the query reports
                /// failure.
                /// </summary>
                private List<WindowsHotFix> getHotFix()
                {
                        string[] result = null;
                        WindowsHotFix fix;
                        string[] props = new string[] { "Description", "HotFixID", "InstalledOn" };
                        WmiHelper wmiQuery = new WmiHelper();
                        List<WindowsHotFix> fixList = new List<WindowsHotFix>();
                        string query = "SELECT * FROM Win32_QuickFixEngineering";
                        if (wmiQuery.query(wmiQuery.defaultNamespace, query, props, ref result, true))
                        {
                                // The result array is flat, with three values per object in props
                                // order. Two hotfixes give six entries, read at i = 0 and i = 3.
                                for (int i = 0; i < result.Length; i += 3)
                                {
                                        fix = new WindowsHotFix();
                                        fix.Description = result[i];
                                        fix.HotFixID = result[i + 1];
                                        fix.InstalledOn = result[i + 2];
                                        fixList.Add(fix);
                                }
                        }
                        return fixList;
                }
        }
}
