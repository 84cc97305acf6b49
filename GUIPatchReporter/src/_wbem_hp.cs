/*
 * Collects OS and hardware inventory through WMI queries, logs each value to the GUI log, and
 * builds a ReportLog of "Hover:tag=value|value" lines. It also decides whether the monitored state
 * changed since the last run. Each get* method sets the shared Properties array and runs a query
 * that fills the shared result array with flat rows of Properties.Length values; StatusPrint then
 * logs and reports those rows, and addTrigger appends chosen columns to TriggerList. begin()
 * drives the scan, and checkLastStatus compares a SHA1 of TriggerList with the hash saved in the
 * registry. Every query overwrites Properties and result, so StatusPrint and addTrigger must run
 * right after the query whose data they read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Management;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Security.Cryptography;
using System.Threading;
using System.Net.NetworkInformation;
using Microsoft.Win32;


using System.Xml.Xsl;
using System.Xml.XPath;

using System.Security.Cryptography.X509Certificates;
using System.Net.Security;



using FileManagementLP;
using utils;
using Chilkat;



public class _wbem_hp
{

    private _GUIlog log;
    private _WMI wmi;
    private _Registry reg;
    /// <summary>
    /// Column names of the last query, and also the row width used to slice result, so it must
    /// match the array passed to that query.
    /// </summary>
    string[] Properties;
    bool HWchanged = false;
    
    /// <summary>
    /// Values of the trigger columns from every query in a run, each followed by '|'; its SHA1 is
    /// the change fingerprint. Nothing here clears it, so a second begin() on the same instance
    /// hashes both runs together.
    /// </summary>
    string TriggerList = "";
    
    

    /// <summary>
    /// One line per row, "Hover:&lt;tag&gt;=" followed by the row's values joined by '|', appended
    /// by StatusPrint and getControllerStatus.
    /// </summary>
    public string ReportLog = "";
    /// <summary>
    /// Flat buffer filled by _WMI.query through ref: row i, column k sits at i * Properties.Length
    /// + k.
    /// </summary>
    public string[] result;
    

    public string wbemNamespace = "root/hpq";
    /// <summary>
    /// Set only by checkHPQnamespace on a successful probe; nothing here sets it back to false.
    /// </summary>
    public bool hpqDetected = false;

    public _wbem_hp(_Registry reg)
    {
        this.reg = reg;
        this.log = _GUIlog.getInstance();
        this.wmi = new _WMI();

        
    }

    /// <summary>
    /// Reads the fingerprint saved by the previous run, writes the current one in its place, then
    /// reports true when they differ. Because the write comes before the compare, a second call
    /// with no new triggers returns false.
    /// </summary>
    public bool checkLastStatus()
    {

        String SHA1 = this.reg.Read("LorsatecSHA1");
        
        String TriggerSHA1 = HashUtil.getSHA1(ref TriggerList);
        this.reg.Write("LorsatecSHA1", TriggerSHA1);
        

        return !TriggerSHA1.Equals(SHA1);


    }

    public bool isVMware()
    {
        return false;
   }

    /// <summary>
    /// Runs the whole scan and returns whether the fingerprint changed. Application.DoEvents
    /// between steps lets the form process pending messages, because the queries run on the calling
    /// thread. If the namespace probe fails, only OS data feeds TriggerList, so the hash then
    /// reflects OS data alone.
    /// </summary>
    public bool begin()
    {
        Application.DoEvents();

        log.write("Lorsatec detected normal bare metal mode.", Color.Blue);
        getServerMetadata();
        if (checkHPQnamespace())
        {
            Application.DoEvents();
            // The order of these calls fixes the order of values in TriggerList. Reordering them
            // changes the hash, so the next run reports one change.
            getControllerStatus();
            
            Application.DoEvents();
            getHardDiskStatus();
            Application.DoEvents();
            getTemperaturesStatus();
            Application.DoEvents();
            getMemoryStatus();
            Application.DoEvents();
            getPowerStatus();
            Application.DoEvents();
            getFanStatus();
            Application.DoEvents();
            getCacheStatus();
            Application.DoEvents();
            getMPFirmware();
            Application.DoEvents();
            getBIOS();
            Application.DoEvents();
        }
        else
        {
            this.log.write("HP WBEM Not working, HP server HW monitoring disabled.",Color.Blue);
        }


        bool hpqChanged=checkLastStatus();
        this.HWchanged = hpqChanged;
        return hpqChanged;
    }





    /// <summary>
    /// Treats a successful listing of child namespaces under root\HPQ as the provider being
    /// present. It leaves Properties and result holding this probe's data, which the next query
    /// overwrites.
    /// </summary>
    public bool checkHPQnamespace()
    {
        String[] pr = {"default"};
        Properties = pr;
        
        if (this.wmi.query("\\\\localhost\\root\\HPQ", "select * from __NAMESPACE", pr, ref result, false))
        {
            this.hpqDetected = true;
            return true;
        }
        
        
        
        return false;
    }

    //////////////////////////////////////
    // Procedure that Read and Prints
    // WBEM objects
    /////////////////////////////////////
    public void StatusPrint(String tag)
    {
        String RepLog;

        if (this.result == null)
        {
            this.log.write("StatusPrint:: Error result missing", Color.Red);
            return ;

        }

        int numProp = Properties.Length;
        // Row count comes from integer division. For example, 14 properties and 28 values give 2
        // rows, and a trailing partial row is ignored.
        int numRes = this.result.Length / numProp;

        Color prntcolor = Color.Black;

        if (0 < numRes)
        {
            int crow=0;

            for (int i = 0; i < numRes; i++, crow+=numProp)
            {
                RepLog = "Hover:" +tag+ "=";

                for (int k = 0; k < numProp; k++)
                {
                    

                    // The first column of each row is logged green as a row label. An
                    // OperationalStatus value other than "2" is logged red, whatever its column.
                    if (k == 0)
                        prntcolor = Color.Green;
                    else
                        prntcolor = Color.Black;
                    if (Properties[k].Equals ("OperationalStatus")) 
                    {
                        if (!this.result[crow+k].Equals("2"))
                            prntcolor = Color.Red;
                    }
                    RepLog += this.result[k+crow];
                    if (k < numProp - 1)
                        RepLog += "|";
                    log.write("Property: " + Properties[k] + "=" + this.result[k+crow], prntcolor);


                }


                // Trim only strips surrounding whitespace; empty values still leave their '|'
                // separators in place.
                ReportLog += RepLog.Trim() + "\n";


                
                
            }
        }

        Application.DoEvents();

    }


    /// <summary>
    /// For every row, appends the values of the columns listed in MailTriggers in column order,
    /// each followed by '|'. For example, indices {1,2} over two rows of {Name, HealthState,
    /// OperationalStatus} add four values. A duplicated index appends its value twice, and an index
    /// outside 0..numProp-1 never matches.
    /// </summary>
    public void addTrigger(int[] MailTriggers)
    {
        int n;
        int numProp = Properties.Length;
        int numRes = this.result.Length / numProp;

        if (0 < numRes)
        {
            int crow = 0;

            for (int i = 0; i < numRes; i++, crow += numProp)
            {
                for (int k = 0; k < numProp; k++)
                {

                    

                    for (n = 0; n < MailTriggers.Length; n++)
                    {
                        if (k == MailTriggers[n])
                        {
                        


                            TriggerList += this.result[crow + k] +"|";
                        }
                    }


                }
            }
        }
    }


    /// <summary>
    /// Gathers OS, computer system, processor, browser version and enclosure data. The enclosure
    /// serial is reported but does not feed TriggerList.
    /// </summary>
    public void getServerMetadata()
    {
        this.log.write("Hover Monitor: OS info:", Color.Blue);
        String[] pr1 = {"Caption","BuildNumber","CSDVersion",
            "Version","ServicePackMajorVersion","SerialNumber",
            "Manufacturer","InstallDate","WindowsDirectory",
            "ProductType","Organization","RegisteredUser",
            "OperatingSystemSKU","Description"};
        this.Properties = pr1;

        if (this.wmi.query("select * from CIM_OperatingSystem", pr1, ref result))
        {
            this.StatusPrint("os1");
            // Indices into pr1: BuildNumber, CSDVersion, Version, ServicePackMajorVersion,
            // ProductType, Organization and RegisteredUser.
            int[] Trigger1 = { 1,2,3,4,9,10,11 };
            this.addTrigger(Trigger1);
        }

        String[] pr7 = { "Model", "SystemType", "TotalPhysicalMemory", "Manufacturer" };
        this.Properties = pr7;
        if (this.wmi.query("select * from CIM_ComputerSystem", pr7, ref result))
        {
            this.StatusPrint("os2");
            String[] cs_result = this.result;
            if (cs_result.Length > 0)
            {
                // cs_result[0] is the Model of the first row. When it contains "virtual" in any
                // case, TotalPhysicalMemory (index 2) is kept out of the fingerprint.
                if (!cs_result[0].ToLower().Contains("virtual"))
                {
                    int[] Trigger2 = { 2};
                    this.addTrigger(Trigger2);
                }
            }
        }

        
        String[] pr2 = {"Name","NumberOfCores","NumberOfLogicalProcessors",
        "MaxClockSpeed"};
        this.Properties = pr2;
        if (this.wmi.query(this.wmi.defaultNamespace, "select * from CIM_Processor", pr2, ref result, false))
        {
            this.StatusPrint("os3");
            // NumberOfCores, NumberOfLogicalProcessors and MaxClockSpeed; the processor Name is
            // reported only.
            int[] Trigger3 = { 1, 2, 3 };
            this.addTrigger(Trigger3);
        }

        getIE();

        String[] pr30 = {"SerialNumber"};
        this.Properties = pr30;
        if (this.wmi.query(this.wmi.defaultNamespace, "select * from Win32_SystemEnclosure", pr30, ref result, false))
        {
            this.StatusPrint("os5");
        }


    }

    /// <summary>
    /// Reads the browser version from the registry and loads it into Properties and result as a
    /// one-row, one-column result. StatusPrint and addTrigger then handle it like any query.
    /// </summary>
    public void getIE()
    {
        _Registry reg = new _Registry("HKEY_LOCAL_MACHINE", "SOFTWARE\\Microsoft\\Internet Explorer");
        String version = reg.Read("Version");

        String[] pr1 = { "Version"};
        this.Properties = pr1;
        String[] re = { version};
        this.result = re;

        this.StatusPrint("os4");
        int[] Trigger1 = { 0 };
        this.addTrigger(Trigger1);
    }
    public void getTemperaturesStatus()
    {
        String[] pr3 = {"Name","HealthState","CurrentReading","OperationalStatus","UpperThresholdCritical"};
        this.Properties = pr3;
        if (this.wmi.query("\\\\localhost\\root\\HPQ", "select * from HP_WinNumericSensor", pr3, ref result,true))
        {
            log.write("Temperature status:",Color.Blue);
            this.StatusPrint("Tmp");
            // HealthState and OperationalStatus only; CurrentReading (index 2) is not tracked, so
            // changing readings alone do not alter the fingerprint.
            int[] Trigger = {1,3};
            this.addTrigger(Trigger);
        }
    }

    public void getMemoryStatus()
    {
        String[] pr4 = {"Name","HealthState","OperationalStatus"};
        this.Properties = pr4;
        if (this.wmi.query("\\\\localhost\\root\\HPQ", "select * from HP_Memory", pr4, ref result, true))
        {
            log.write("Memory status:", Color.Blue);
            this.StatusPrint("memCtrl");
            // In both memory passes, HealthState and OperationalStatus feed the fingerprint and
            // Name is reported only.
            int[] Trigger = { 1, 2 };
            this.addTrigger(Trigger);
        }
        String[] pr5 = { "Name", "HealthState", "OperationalStatus" };
        this.Properties = pr5;
        if (this.wmi.query("\\\\localhost\\root\\HPQ", "select * from HP_MemoryModule", pr5, ref result, true))
        {
            log.write("MemoryModule status:", Color.Blue);
            this.StatusPrint("memMod");
            int[] Trigger = { 1, 2 };
            this.addTrigger(Trigger);
        }
    }

    public void getPowerStatus()
    {
        String[] pr4 = {"Name","HealthState","OperationalStatus","PowerSupplyType"};
        this.Properties = pr4;
        if (this.wmi.query("\\\\localhost\\root\\HPQ", "select * from Cim_PowerSupply", pr4, ref result, true))
        {
            log.write("Power Status:", Color.Blue);
            this.StatusPrint("Pwr");
            // HealthState, OperationalStatus and PowerSupplyType.
            int[] Trigger = { 1,2,3};
            this.addTrigger(Trigger);
        }
    }

    public void getFanStatus()
    {
        String[] pr5 = { "DeviceID", "HealthState", "FanType" };
        this.Properties = pr5;
        if (this.wmi.query("\\\\localhost\\root\\HPQ", "select * from HP_Fan", pr5, ref result, true))
        {
            log.write("Fan status:", Color.Blue);
            this.StatusPrint("Fan");
            // HealthState and FanType. The class has no OperationalStatus column, so StatusPrint
            // never logs a fan value in red.
            int[] Trigger = { 1, 2 };
            this.addTrigger(Trigger);
        }
    }

    public void getCacheStatus()
    {
        String[] pr = { "AcceleratorBackupPowerSource", "BatteryStatus", 
        "CacheHasBattery","CacheOperationalStatus",
        "CacheSerialNumber","CacheState","CacheStatus" };
        this.Properties = pr;
        
        if (this.wmi.query("\\\\localhost\\root\\HPQ", "select * from HPSA_ArrayController", pr, ref result, false))
        {
            log.write("Cache status:",Color.Blue);
            this.StatusPrint("Cache");
            // AcceleratorBackupPowerSource, BatteryStatus, CacheHasBattery, CacheSerialNumber and
            // CacheStatus.
            int[] Trigger = { 0, 1, 2,4,6 };
            this.addTrigger(Trigger);
        }
    }
    
    public void getMPFirmware()
    {
        String[] pr4 = { "VersionString", "Name", "OperationalStatus", "HealthState" };
        this.Properties = pr4;
                
        if (this.wmi.query("\\\\localhost\\root\\HPQ", "select * from HP_MPFirmware",
            pr4, ref result, false))
        {
            log.write("ILO status:",Color.Blue);
            this.StatusPrint("ILO");
            // VersionString, OperationalStatus and HealthState; Name is reported only.
            int[] Trigger = {0,2,3};
            this.addTrigger(Trigger);
        }
    }

    public void getBIOS()
    {
        String[] pr4 = {"version","OperationalStatus", "HealthState"};
        this.Properties = pr4;
        if (this.wmi.query("\\\\localhost\\root\\HPQ", "select * from HP_BIOSElement", pr4, ref result, false))
        {
            _Registry reg = new _Registry("HKEY_LOCAL_MACHINE", "HARDWARE\\DESCRIPTION\\System\\BIOS");
            String version = reg.Read("BIOSVersion");
            // Overwrites the version column of the first row only with the registry BIOSVersion;
            // any further rows keep their WMI value.
            this.result[0] = version;
            
            log.write("BIOS status:",Color.Blue);
            this.StatusPrint("BIOS");
            int[] Trigger = { 0,1,2 };
            this.addTrigger(Trigger);
        }
    }

    /// <summary>
    /// Reports storage volumes, then uses SystemCreationClassName and SystemName from the first
    /// volume row to query the owning controller's name and firmware version. Both end up on one
    /// RaidCtrlEx report line.
    /// </summary>
    public void getControllerStatus()
    {
        String[] pr1 = { "ElementName", "OperationalStatus", "DeviceID",
                                "OSName", "FaultTolerance", 
                                "SystemCreationClassName", 
                                "SystemName" };
        String systemCreationClassName = null;
        String systemName = null;
        this.Properties = pr1;

        if (this.wmi.query("\\\\localhost\\root\\HPQ",
            "SELECT * FROM HP_StorageVolume",
            pr1, ref result,true))
        {
            log.write("Disk Controller status:", Color.Blue);
            String[] res = this.result;

            if (res.Length < 6)
            {
                log.write("ERROR: getting data from WMI: HP_StorageVolume", Color.Red);
                return;
            }
            else
            {
                // Positions 5 and 6 are the last two columns of the first row in pr1.
                systemCreationClassName = res[5];
                systemName = res[6];

                log.write("SystemCreationClassName: " + systemCreationClassName ,Color.Blue);
                log.write("SystemName: " + systemName, Color.Blue);

                // Drops the last two columns from every row: with 7 properties, positions whose
                // index mod 7 is 5 or 6 are removed, leaving 5 values per row. The filter must run
                // before Properties is shrunk, because it reads the old length.
                this.result = res.Where((value, index) => index % Properties.Length < Properties.Length - 2).ToArray();
                Array.Resize(ref Properties, Properties.Length - 2);
                this.StatusPrint("RaidCtrl");
                int[] Trigger = {1};
                this.addTrigger(Trigger);
            }
        }

        // Also reached when the volume query failed, because the class name was never set.
        if (systemCreationClassName == null)
        {
            log.write("ERROR: getting data from WMI: SystemCreationClassName", Color.Red);
            return;
        }
        else
        {
            char[] charSeparators = new char[] { '_' };
            // The part before the first '_' becomes the firmware class prefix. For example, "X_Y"
            // yields "X" and queries X_Firmware; a name without '_' skips the lookup.
            String[] res1 = systemCreationClassName.Split(charSeparators);
            if (res1.Length >= 2)
            {
                String type = res1[0];

                log.write("Class Type: " + type, Color.Blue);

                String[] pr5 = { "ElementName", "Name" };
                this.Properties = pr5;
                if (!this.wmi.query("\\\\localhost\\root\\HPQ",
                    "Select * from " + systemCreationClassName + " WHERE Name = \"" + systemName + "\"",
                                                                        pr5, ref result,true))
                {
                    log.write("Error getting raid controller name.", Color.Red);
                    return;
                }

                String[] _res = this.result;

                if (_res.Length == 0)
                {
                    log.write("Error getting Controller Name.", Color.Red);
                    return;
                }

                // ElementName of the first matching controller row.
                String name = _res[0];

                log.write("Raid Controller name = " + name, Color.Blue);

                String[] pr6 = { "VersionString" };
                this.Properties = pr6;
                if (!this.wmi.query("\\\\localhost\\root\\HPQ",
                   "Select * from " + type + "_Firmware WHERE InstanceID  like \"%" + systemName + "\"",
                              pr6, ref result,true))
                {
                    log.write("Error getting raid controller firmware version.", Color.Red);
                    return;
                }
                if (this.result.Length == 0)
                {
                    log.write("Error getting Controller firmware version.", Color.Red);
                    return;
                }

                String[] versionResult = this.result;

                // result still holds the firmware rows here, so index 0 tracks VersionString of
                // each row.
                int[] Trigger = { 0 };
                this.addTrigger(Trigger);

                String version = versionResult[0];

                log.write("Raid Controller firmware version = " + version, Color.Blue);


                // Unlike StatusPrint output, this line combines values from two separate queries.
                String RepLog = "Hover:RaidCtrlEx=" + name + "|" + version;
                log.write(RepLog);
                ReportLog += RepLog + "\n"; 
            }
        }
    }

    /// <summary>
    /// Reads manufacturer, model, serial and tag per physical package into HDModels records, then
    /// reports disk drives. Of the drive data, only OperationalStatus (index 2) feeds TriggerList.
    /// </summary>
    public void getHardDiskStatus()
    {
        // Kolla HDD före drive status
        // för att Modell och serienummer
        String[] pr0 = { "Manufacturer", "Model", "SerialNumber" ,"Tag"};
        this.Properties = pr0;
        List<HDModels> HDDList = new List<HDModels>();


        if (this.wmi.query("\\\\localhost\\root\\HPQ",
            "select * from CIM_PhysicalPackage",
            pr0, ref result, true))
        {
            
            int numProp = Properties.Length;
            int numRes = this.result.Length / numProp;
            if (0 < numRes)
            {
                // crow starts at 2, on SerialNumber, so crow-2 to crow+1 cover one row's four
                // columns. For example, the second row uses positions 4 to 7.
                int crow = 2;

                for (int i = 0; i < numRes; i++, crow += numProp)
                {
                    HDModels T = new HDModels();
                    T.Manufacturer = this.result[crow-2];
                    T.Model = this.result[crow-1];
                    T.SerialNumber = this.result[crow];
                    T.Tag = this.result[crow + 1];

                    HDDList.Add(T);


                    
                }
            }
        }



        String[] pr1 = { "Name", "ElementName", "OperationalStatus", "Description",
                                "DriveRotationalSpeed","DeviceID" ,"TotalPowerOnHours"};
        this.Properties = pr1;

        if (this.wmi.query("\\\\localhost\\root\\HPQ",
            "SELECT * FROM CIM_DiskDrive",
            pr1, ref result,true))
        {
            log.write("Disk status:", Color.Blue);
            this.StatusPrint("HD");
            int[] Trigger = {2};
                this.addTrigger(Trigger);
        }
    }

}
