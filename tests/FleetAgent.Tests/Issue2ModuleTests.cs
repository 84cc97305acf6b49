using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using Xunit;

public class Issue2ModuleTests
{
    public Issue2ModuleTests() { TestEnv.Reset(); }

    [Fact]
    public void AppVersionsReportsNoadAndSkyfileThenNoNewData()
    {
        // NOAD sits in the 32-bit view and Skyfile in the native one, and both must be found.
        TestEnv.Reg(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\NOAD", "DisplayVersion", "4.1");
        TestEnv.Reg(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SKYFILE", "DisplayVersion", "8.20");
        string first = TestEnv.Schedule("FleetAgentModuleAppVersions");
        Assert.Contains("FleetAgentModuleAppVersions: SUCCESS, triggerMail=True", first);
        Assert.Contains("AppVersion=NOAD|4.1", first);
        Assert.Contains("AppVersion=SkyFile|8.20", first);
        Assert.Contains("FleetAgentModuleAppVersions: NO_NEW_DATA", TestEnv.Schedule("FleetAgentModuleAppVersions"));
    }

    static void cpuHistory(int minutesAgo, int load)
    {
        // Each reading is a value named by its DMTF time, holding the load.
        TestEnv.Reg(@"SOFTWARE\Elvizo\PatchReporter\Plugins\cpu", ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now.AddMinutes(-minutesAgo)), load);
    }

    [Fact]
    public void CpuAveragesTheHistoryAndDropsReadingsOlderThanTwoHours()
    {
        cpuHistory(10, 40);
        cpuHistory(90, 70);
        cpuHistory(200, 10);
        string log = TestEnv.Schedule("FleetAgentModuleCPU");
        // Mono has no "% Idle Time": the current reading is 100
        Assert.Contains("cpuload=100|70|70|4", log);
        string[] kept = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Elvizo\PatchReporter\Plugins\cpu").GetValueNames();
        // The 10- and 90-minute readings and the new one remain; the 200-minute one is deleted.
        Assert.Equal(3, kept.Length);
    }

    [Fact]
    public void CpuFlipsOverNinetyFiveAndBackUnderEighty()
    {
        // A load of 100 goes over 95 and sets cpuOverflow to 1; with no change the next run
        // reports nothing new.
        cpuHistory(5, 100);
        Assert.Contains("FleetAgentModuleCPU: SUCCESS, triggerMail=True", TestEnv.Schedule("FleetAgentModuleCPU"));
        Assert.Equal(1, Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Elvizo\PatchReporter\Plugins", "cpuOverflow", null));
        Assert.Contains("FleetAgentModuleCPU: NO_NEW_DATA", TestEnv.Schedule("FleetAgentModuleCPU"));

        // Twenty readings of 10 bring the average under 80, which clears the flag and mails again.
        for (int i = 1; i <= 20; i++)
            cpuHistory(i, 10);
        Assert.Contains("FleetAgentModuleCPU: SUCCESS, triggerMail=True", TestEnv.Schedule("FleetAgentModuleCPU"));
        Assert.Equal(0, Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Elvizo\PatchReporter\Plugins", "cpuOverflow", null));
    }

    static void writeEvent(string source, EventLogEntryType type)
    {
        if (!EventLog.SourceExists(source))
            EventLog.CreateEventSource(source, "Application");
        EventLog.WriteEntry(source, "test", type, 1);
    }

    [Fact]
    public void EventLogCountsErrorsAndWarningsPerSourceOfTheLastSevenDays()
    {
        writeEvent("OldSource", EventLogEntryType.Error);
        // The variable reads local: followed by the folder, so six characters are cut.
        string application = Path.Combine(Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE").Substring(6), "Application");
        string oldEntry = Directory.GetFiles(application, "*.log").Single();
        // Backdate the entry by eight days so it falls outside the seven-day window.
        File.WriteAllText(oldEntry, File.ReadAllText(oldEntry).Replace("TimeGenerated: " + DateTime.Now.ToString("yyyyMMdd"),
            "TimeGenerated: " + DateTime.Now.AddDays(-8).ToString("yyyyMMdd")));
        writeEvent("Backup", EventLogEntryType.Error);
        writeEvent("Backup", EventLogEntryType.Warning);
        // Sources match without case: Backup and backup make 2 errors and 1 warning.
        writeEvent("backup", EventLogEntryType.Error);
        writeEvent("Disk", EventLogEntryType.Warning);
        writeEvent("Disk", EventLogEntryType.Information);

        string log = TestEnv.Schedule("FleetAgentModuleEventLog");
        Assert.Contains("FleetAgentModuleEventLog: SUCCESS", log);
        Assert.Contains("EventLog=Disk|0|1", log);
        Assert.Contains("EventLog=backup|2|1", log);
        Assert.DoesNotContain("OldSource", log);
        Assert.Contains("FleetAgentModuleEventLog: NO_NEW_DATA", TestEnv.Schedule("FleetAgentModuleEventLog"));
    }

    [Fact]
    public void LoggedOnUsersReportsInteractiveSessionsOfEnabledAccounts()
    {
        // Logon type 10 is remote interactive, 2 interactive and 5 service; old is disabled and
        // service is no interactive logon.
        TestEnv.WmiClass(@"root\cimv2", "Win32_LoggedOnUser",
            "Antecedent=\\\\.\\root\\cimv2:Win32_Account.Domain=\"SHIP\",Name=\"captain\"\nDependent=\\\\.\\root\\cimv2:Win32_LogonSession.LogonId=\"101\"",
            "Antecedent=\\\\.\\root\\cimv2:Win32_Account.Domain=\"SHIP\",Name=\"old\"\nDependent=\\\\.\\root\\cimv2:Win32_LogonSession.LogonId=\"102\"",
            "Antecedent=\\\\.\\root\\cimv2:Win32_Account.Domain=\"SHIP\",Name=\"service\"\nDependent=\\\\.\\root\\cimv2:Win32_LogonSession.LogonId=\"103\"");
        TestEnv.WmiClass(@"root\cimv2", "Win32_LogonSession", "LogonId=101\nLogonType=10", "LogonId=102\nLogonType=2", "LogonId=103\nLogonType=5");
        TestEnv.WmiClass(@"root\cimv2", "Win32_Account", "Domain=SHIP\nName=captain\nDisabled=False",
            "Domain=SHIP\nName=old\nDisabled=True", "Domain=SHIP\nName=service\nDisabled=False");

        string log = TestEnv.Schedule("FleetAgentModuleLoggedOnUsers");
        Assert.Contains("FleetAgentModuleLoggedOnUsers: SUCCESS, triggerMail=True", log);
        Assert.Contains("LoggedOnUser=captain", log);
        Assert.DoesNotContain("LoggedOnUser=old", log);
        Assert.DoesNotContain("LoggedOnUser=service", log);
    }

    [Fact]
    public void NetworkReportsThisMachinesInterfaces()
    {
        string log = TestEnv.Schedule("FleetAgentModuleNetwork");
        Assert.Contains("FleetAgentModuleNetwork: SUCCESS", log);
        Assert.Matches(@"Net=\d+\.\d+\.\d+\.\d+\|\d+\.\d+\.\d+\.\d+\|", log);
        Assert.Contains("FleetAgentModuleNetwork: NO_NEW_DATA", TestEnv.Schedule("FleetAgentModuleNetwork"));
    }

    static void usbDevices(params string[] ids)
    {
        TestEnv.WmiClass(@"root\cimv2", "Win32_PnPEntity", ids.Select(id =>
            "DeviceID=" + id + "\nName=Device " + id + "\nDescription=USB device\nPNPClass=USB\nHardwareID:string[]=" + id).ToArray());
        // The object path doubles each backslash in the device ID.
        TestEnv.WmiClass(@"root\cimv2", "Win32_USBControllerDevice", ids.Select(id =>
            "Dependent=\\\\SHIP\\root\\cimv2:Win32_PnPEntity.DeviceID=\"" + id.Replace("\\", "\\\\") + "\"").ToArray());
    }

    [Fact]
    public void UsbDevicesReportsPluggedDevicesButNotHumanInterfaceOnes()
    {
        usbDevices(@"USB\VID_0781&PID_5567\1", @"HID\VID_046D&PID_C077\2");
        string log = TestEnv.Schedule("FleetAgentModuleUSBDevices");
        Assert.Contains(@"USB=USB\VID_0781&PID_5567\1|Device USB\VID_0781&PID_5567\1|USB device|USB|USB\VID_0781&PID_5567\1", log);
        // The HID device is left out entirely.
        Assert.DoesNotContain("HID", log);
    }

    [Fact]
    public void AChangedHashIsReportedOnlyAfterItPersistsPastTheHysteresis()
    {
        usbDevices(@"USB\STICK\1");
        Assert.Contains("FleetAgentModuleUSBDevices: SUCCESS", TestEnv.Schedule("FleetAgentModuleUSBDevices"));
        // A changed device set is held back for two runs and reported on the third, with the
        // counter at 2.
        usbDevices(@"USB\STICK\2");
        Assert.Contains("FleetAgentModuleUSBDevices: NO_NEW_DATA", TestEnv.Schedule("FleetAgentModuleUSBDevices"));
        Assert.Contains("FleetAgentModuleUSBDevices: NO_NEW_DATA", TestEnv.Schedule("FleetAgentModuleUSBDevices"));
        string third = TestEnv.Schedule("FleetAgentModuleUSBDevices");
        Assert.Contains("Hysteresis counter maxed: 2", third);
        Assert.Contains("FleetAgentModuleUSBDevices: SUCCESS, triggerMail=True", third);
        Assert.Contains("FleetAgentModuleUSBDevices: NO_NEW_DATA", TestEnv.Schedule("FleetAgentModuleUSBDevices"));
    }
}
