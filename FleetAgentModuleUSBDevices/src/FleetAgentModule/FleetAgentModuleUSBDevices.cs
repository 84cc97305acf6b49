/*
 * Defines a plug-in base class that keeps a hash of each module's collected data in the registry
 * and reports a change only after it persists. It also defines a module that lists USB-attached
 * PnP devices. FleetAgentModuleUSBDevices.run reads a flag from the parent registry key, builds
 * one "USB=" line per device from getUSBDevices, hashes the text with SHA-256 and asks
 * checkIfDataChanged whether to report it. Reporting sets triggerMail (unless disabled) and
 * rewrites the stored hash with a zero counter; the outcome lands in executionResult and the text
 * stays readable through getData. USBDevice carries the five WMI fields and converts to and from a
 * pipe-separated line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using Microsoft.Win32;
using System.Reflection;
using System.Security.Cryptography;
using System.Linq.Expressions;
using System.Management;
using System.Xml.Serialization;


namespace FleetAgentModule
{
    /// <summary>
    /// Describes a module; name and APIVersion are left for the subclass to set, and version is
    /// filled in here.
    /// </summary>
    public class FleetAgentModuleMetaData
    {
        public string version;
        public int APIVersion;
        public string name;

        public FleetAgentModuleMetaData()
        {
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            this.version = versionInfo.FileMajorPart + "." + versionInfo.FileMinorPart + "." + versionInfo.FileBuildPart;
        }

        public override string ToString()
        {
            return this.name + " - " + this.version + " - API " + this.APIVersion;
        }
    }
    /// <summary>
    /// Base for loadable modules: subclasses implement run, and the helpers below let them persist
    /// one hash per module type under the plugin key.
    /// </summary>
    public abstract class AFleetAgentModule
    {
        public delegate void LogMessage(string name);
        protected static string FleetAgentModuleRegKey = "SOFTWARE\\Elvizo\\PatchReporter\\Plugins";
        public AFleetAgentModule.LogMessage logging;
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
            this.metadata = new FleetAgentModuleMetaData();
            this.moduleReg = new _Registry("HKEY_LOCAL_MACHINE", AFleetAgentModule.FleetAgentModuleRegKey);
            // GetType returns the runtime type even when called through base, so each subclass
            // gets its own value name, e.g. FleetAgentModuleUSBDevicesHash.
            this.dataHashKey = base.GetType().Name + "Hash";
            this.triggerMail = false;
            this.alwaysInclude = false;
            this.executionResult = ExecutionResult.UNKNOWN;
        }
        public string getData()
        {
            return this.data;
        }
        protected void log(string text)
        {
            // Copying the delegate first means a handler removed between the check and the call
            // can't leave a null to invoke.
            AFleetAgentModule.LogMessage handler = this.logging;
            if (handler != null)
            {
                handler(text);
            }
        }
        protected bool writeHashToRegistry(string hashedData, int counter)
        {
            // Stored as "hash|counter" in one string value; checkIfDataChanged splits on the pipe
            // to read it back.
            return this.moduleReg.Write(this.dataHashKey, hashedData + "|" + counter);
        }
        protected bool writeHashToRegistry(string hashedData)
        {
            return this.moduleReg.Write(this.dataHashKey, hashedData + "|" + 0);
        }
        /// <summary>
        /// Returns true when newHash should be reported: when the stored value is missing or empty,
        /// or when a differing hash arrives once the stored counter has reached hysteresis.
        /// Otherwise a differing hash only bumps the counter kept beside the old hash. With
        /// hysteresis 2 and stored "A|0", new hash B gives false and "A|1", then false and "A|2",
        /// then true on the third run. A matching hash does not reset the counter.
        /// </summary>
        protected bool checkIfDataChanged(string newHash, int hysteresis)
        {
            int counter = 0;
            string value = this.moduleReg.Read(this.dataHashKey);
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }
            // A value without a pipe is read as a bare hash with counter 0.
            string[] array = value.Split(new char[] { '|' });
            int count = array.Length;
            string oldHash;
            if (count != 1)
            {
                if (count < 2)
                {
                    return true;
                }
                oldHash = array[0];
                // The second field is handed to Module1.parseIntOrDefault with 0 as the default.
                counter = Module1.parseIntOrDefault(array[1], 0);
            }
            else
            {
                oldHash = array[0];
                counter = 0;
            }
            if (oldHash.Equals(newHash))
            {
                return false;
            }
            if (counter >= hysteresis)
            {
                this.log("Hysteresis counter maxed: " + counter);
                return true;
            }
            // Keeps the old hash so later runs still compare against the last reported data.
            this.writeHashToRegistry(oldHash, counter + 1);
            return false;
        }
        protected bool checkIfDataChanged(string newHash)
        {
            return this.checkIfDataChanged(newHash, 2);
        }
    }
}

/// <summary>
/// One device record; ToString and the string constructor use the same order (id, name,
/// description, pnpClass, HardwareID) joined by '|', so a field containing '|' shifts the others
/// when read back.
/// </summary>
public class USBDevice
{
    public string id;
    public string name;
    public string description;
    public string pnpClass;
    public string HardwareID;
    public USBDevice(String data)
    {
        fromString(data);
    }
    public USBDevice()
    {
    }
    public override string ToString()
    {
        var separator = "|";
        return id + separator + name + separator + description + separator + pnpClass + separator + HardwareID;
    }

    /// <summary>
    /// Fewer than five parts leaves every field null; parts past the fifth are ignored.
    /// </summary>
    private void fromString(string @string)
    {
        string[] array = @string.Split(new char[]
        {
                '|'
        });
        if (array.Length >= 5)
        {
            this.id = array[0];
            this.name = array[1];
            this.description = array[2];
            this.pnpClass = array[3];
            this.HardwareID = array[4];
        }
    }
}

namespace FleetAgentModule.LoadableModule
{
    public class FleetAgentModuleUSBDevices : AFleetAgentModule
    {
        public FleetAgentModuleUSBDevices()
        {
            this.metadata.APIVersion = 1;
            this.metadata.name = base.GetType().Name;
        }

        public override ExecutionResult run(bool force)
        {
            if (this.logging != null)
            {
                this.logging(this.metadata + " started.");
            }
            // The flag lives in the parent key, so subKey is switched for this read and reset
            // restores the plugin key before writeHashToRegistry; without reset the hash would be
            // written to the parent key.
            moduleReg.subKey = "SOFTWARE\\Elvizo\\PatchReporter";
            // ReadW falls back to 0 when the value is missing or not a DWORD, which leaves the
            // trigger on.
            bool disableUSBTrigger = moduleReg.ReadW("disableUSBTrigger",0) > 0;
            moduleReg.reset();
            StringBuilder builder = new StringBuilder();
            
            foreach (USBDevice device in getUSBDevices())
            {
                builder.AppendLine("USB="+device.ToString());
            }
            this.data = builder.ToString();
            // Encoding.ASCII turns non-ASCII characters into '?', so names that differ only in
            // those characters hash the same.
            string newHash = Module1.hashToString(new SHA256Managed().ComputeHash(Encoding.ASCII.GetBytes(this.data)));
            this.executionResult = ExecutionResult.NO_NEW_DATA;
            // force skips the hysteresis check, so the hash is rewritten and the result reported
            // even when nothing changed.
            if (force || this.checkIfDataChanged(newHash, 2))
            {
                if(!disableUSBTrigger)
                    this.triggerMail = true;
                if (this.writeHashToRegistry(newHash, 0))
                {
                    this.executionResult = ExecutionResult.SUCCESS;
                }
                else
                {
                    if (this.logging != null)
                    {
                        this.logging(this.metadata.name + ", Failed to save hash to registry: " + this.moduleReg.Log);
                    }
                    this.executionResult = ExecutionResult.FAILURE;
                }
            }
            return this.executionResult;
        }

        /// <summary>
        /// Collects every PnP entity keyed by device ID, then keeps only those named as Dependent
        /// in the USB controller-device associations. The first query fills one flat array with
        /// properties.Length values per device in property order, so a stride of five walks it
        /// record by record.
        /// </summary>
        private List<USBDevice> getUSBDevices()
        {
            _WMI wmi = new _WMI();
            Dictionary<string, USBDevice> devices = new Dictionary<string, USBDevice>();
            string[] properties = {
                "DeviceID","Name","Description","PNPClass","HardwareID"
            };
            string[] array = new string[0];
            if (wmi.query(wmi.defaultNamespace, "SELECT * FROM Win32_PnPEntity", properties, ref array, true))
            {
                for (int k = 0; k < array.Length; k += properties.Length)
                {
                    USBDevice item = new USBDevice();
                    item.id = array[k];
                    item.name = array[k + 1];
                    item.description = array[k + 2];
                    item.pnpClass = array[k + 3];
                    item.HardwareID = array[k + 4];
                    devices.Add(item.id, item);
                }
            }
            List<USBDevice> usbDevices = new List<USBDevice>();

            string[] dependentProperties = { "Dependent" };
            string[] dependents=null;
            if (wmi.query(wmi.defaultNamespace, "SELECT * FROM Win32_USBControllerDevice", dependentProperties, ref dependents, true))
            {
                foreach (var raw in dependents)
                {
                    // The Dependent value is an object path whose device ID sits between the first
                    // and last double quote with backslashes doubled; text DeviceID="USB\\ROOT"
                    // yields USB\ROOT.
                    var start = raw.IndexOf('"');
                    var end=raw.LastIndexOf('"');
                    var id = raw.Substring(start+1,end-start-1).Replace("\\\\","\\");
                    // IDs starting with SWD\ or HID\ are dropped, as are IDs not found among the
                    // PnP entities; the result follows the order of the association rows.
                    if (!id.StartsWith("SWD\\") && !id.StartsWith("HID\\"))
                    {
                        if (devices.ContainsKey(id))
                        {
                            usbDevices.Add(devices[id]);
                        }
                    }
                }
            }

            return usbDevices;
        }
        /// <summary>
        /// Same quote-and-backslash extraction as the loop in getUSBDevices.
        /// </summary>
        private string getIDFromDependent(string dependent)
        {
            var start = dependent.IndexOf('"');
            var end = dependent.LastIndexOf('"');
            return dependent.Substring(start + 1, end - start - 1).Replace("\\\\", "\\");
        }
    }
}
