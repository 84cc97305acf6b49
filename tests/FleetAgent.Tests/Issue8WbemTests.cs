using System.Linq;
using Xunit;

public class Issue8WbemTests
{
    public Issue8WbemTests()
    {
        TestEnv.Reset();
        TestEnv.Reg(@"SOFTWARE\Microsoft\Internet Explorer", "Version", "11.0.9600");
        // The OS classes are always present, so the five os lines appear even without the HP
        // namespace.
        TestEnv.WmiClass(@"root\cimv2", "CIM_OperatingSystem", "Caption=Windows Server 2019\nBuildNumber=17763\nVersion=10.0.17763\nProductType=3");
        TestEnv.WmiClass(@"root\cimv2", "CIM_ComputerSystem", "Model=ProLiant DL380 Gen10\nSystemType=x64-based PC\nTotalPhysicalMemory=34359738368\nManufacturer=HPE");
        TestEnv.WmiClass(@"root\cimv2", "CIM_Processor", "Name=Intel Xeon Silver 4110\nNumberOfCores=8\nNumberOfLogicalProcessors=16\nMaxClockSpeed=2100");
        TestEnv.WmiClass(@"root\cimv2", "Win32_SystemEnclosure", "SerialNumber=CZJ1234567");
    }

    static void hpServer(string fanHealth)
    {
        // The BIOS line takes its version from this registry value, not from HP_BIOSElement's
        // "version".
        TestEnv.Reg(@"HARDWARE\DESCRIPTION\System\BIOS", "BIOSVersion", "U30 v2.42");
        TestEnv.WmiClass(@"root\HPQ", "HP_StorageVolume", "ElementName=Logical Volume 1\nOperationalStatus=2\nDeviceID=LV1\nOSName=C:\nFaultTolerance=4\nSystemCreationClassName=HPSA_ArrayController\nSystemName=PEYHN0ARCA1234",
            "ElementName=Logical Volume 2\nOperationalStatus=2\nDeviceID=LV2\nOSName=D:\nFaultTolerance=0\nSystemCreationClassName=HPSA_ArrayController\nSystemName=PEYHN0ARCA1234");
        // The second controller has no firmware of its own. Its name selects nothing in the
        // firmware list, and only one RaidCtrlEx line is expected.
        TestEnv.WmiClass(@"root\HPQ", "HPSA_ArrayController",
            "ElementName=Smart Array P408i-a\nName=PEYHN0ARCA1234\nAcceleratorBackupPowerSource=2\nBatteryStatus=1\nCacheHasBattery=True\nCacheOperationalStatus=2\nCacheSerialNumber=PEYHN0ARCA1234\nCacheState=2\nCacheStatus=2",
            "ElementName=Other Controller\nName=OTHER");
        // Firmware is matched by the controller name inside InstanceID, so 1.98 is reported even
        // though the OTHER entry comes first.
        TestEnv.WmiClass(@"root\HPQ", "HPSA_Firmware", "InstanceID=HPSA:Firmware:OTHER\nVersionString=0.1", "InstanceID=HPSA:Firmware:PEYHN0ARCA1234\nVersionString=1.98");
        TestEnv.WmiClass(@"root\HPQ", "CIM_PhysicalPackage", "Manufacturer=HPE\nModel=EG0600JETKA\nSerialNumber=S1\nTag=Disk 1", "Manufacturer=HPE\nModel=EG0600JETKA\nSerialNumber=S2\nTag=Disk 2");
        TestEnv.WmiClass(@"root\HPQ", "CIM_DiskDrive", "Name=Disk 1\nElementName=Port 1I Box 1 Bay 1\nOperationalStatus=2\nDescription=SAS\nDriveRotationalSpeed=10000\nDeviceID=1\nTotalPowerOnHours=1200",
            "Name=Disk 2\nElementName=Port 1I Box 1 Bay 2\nOperationalStatus=2\nDescription=SAS\nDriveRotationalSpeed=10000\nDeviceID=2\nTotalPowerOnHours=1200");
        TestEnv.WmiClass(@"root\HPQ", "HP_WinNumericSensor", "Name=01-Inlet Ambient\nHealthState=5\nCurrentReading=21\nOperationalStatus=2\nUpperThresholdCritical=42");
        TestEnv.WmiClass(@"root\HPQ", "HP_Memory", "Name=System Memory\nHealthState=5\nOperationalStatus=2");
        TestEnv.WmiClass(@"root\HPQ", "HP_MemoryModule", "Name=PROC 1 DIMM 8\nHealthState=5\nOperationalStatus=2");
        TestEnv.WmiClass(@"root\HPQ", "Cim_PowerSupply", "Name=Power Supply 1\nHealthState=5\nOperationalStatus=2\nPowerSupplyType=2", "Name=Power Supply 2\nHealthState=5\nOperationalStatus=2\nPowerSupplyType=2");
        TestEnv.WmiClass(@"root\HPQ", "HP_Fan", "DeviceID=Fan 1\nHealthState=" + fanHealth + "\nFanType=1");
        TestEnv.WmiClass(@"root\HPQ", "HP_MPFirmware", "VersionString=2.10\nName=iLO 5\nOperationalStatus=2\nHealthState=5");
        TestEnv.WmiClass(@"root\HPQ", "HP_BIOSElement", "version=unused\nOperationalStatus=2\nHealthState=5");
    }

    static _wbem_hp report()
    {
        return new _wbem_hp(new _Registry("HKEY_LOCAL_MACHINE", @"SOFTWARE\Elvizo\PatchReporter"));
    }

    [Fact]
    public void AnHpServerIsReportedAndItsTriggerChangeTold()
    {
        hpServer("5");
        _wbem_hp first = report();
        Assert.True(first.begin());
        string[] lines = first.ReportLog.Split('\n');
        // Each line is "Hover:<name>=<value>"; the substring from 6 to '=' gives the name, e.g.
        // "Hover:os4=11.0.9600" gives "os4".
        Assert.Equal(new[] { "os1", "os2", "os3", "os4", "os5", "RaidCtrl", "RaidCtrl", "RaidCtrlEx", "HD", "HD", "Tmp", "memCtrl", "memMod", "Pwr", "Pwr", "Fan", "Cache", "Cache", "ILO", "BIOS" },
            lines.Where(l => l.Length > 0).Select(l => l.Substring(6, l.IndexOf('=') - 6)));
        Assert.Contains("Hover:os4=11.0.9600", lines);
        Assert.Contains("Hover:RaidCtrl=Logical Volume 1|2|LV1|C:|4", lines);
        Assert.Contains("Hover:RaidCtrl=Logical Volume 2|2|LV2|D:|0", lines);
        Assert.Contains("Hover:RaidCtrlEx=Smart Array P408i-a|1.98", lines);
        Assert.Contains("Hover:BIOS=U30 v2.42|2|5", lines);
        Assert.Contains("Hover:Fan=Fan 1|5|1", lines);
        Assert.True(first.hpqDetected);

        // Unchanged values make begin return false. A new fan health (5 to 25) makes it return
        // true again.
        Assert.False(report().begin());
        hpServer("25");
        Assert.True(report().begin());
    }

    [Fact]
    public void WithoutHpWbemOnlyTheOsIsReported()
    {
        _GUIlog.getInstance().startDump();
        _wbem_hp wbem = report();
        // Without the HP classes, begin still succeeds, logs the disabled notice and reports only
        // the os lines.
        Assert.True(wbem.begin());
        Assert.Contains("HP WBEM Not working, HP server HW monitoring disabled.", _GUIlog.getInstance().getLogDump());
        Assert.False(wbem.hpqDetected);
        Assert.Equal(new[] { "os1", "os2", "os3", "os4", "os5" },
            wbem.ReportLog.Split('\n').Where(l => l.Length > 0).Select(l => l.Substring(6, l.IndexOf('=') - 6)));
    }
}
