using System;
using System.IO;
using System.Management;
using Microsoft.Win32;
using Xunit;

public class Issue3ModuleTests
{
    public Issue3ModuleTests() { TestEnv.Reset(); }

    static readonly DateTime ideDate = new DateTime(2026, 11, 30, 8, 0, 0), vdlDate = new DateTime(2026, 12, 1, 10, 0, 0);

    static void sophosFolder()
    {
        string folder = TestEnv.NewFolder("Sophos Anti-Virus");
        TestEnv.Reg(@"SOFTWARE\Sophos\SAVService\Application", "Path", folder);
        // veex.dll is cut to three parts, 3.79.0; WSCClient keeps all four.
        TestEnv.VersionedFile(Path.Combine(folder, "veex.dll"), "3.79.0.5");
        TestEnv.VersionedFile(Path.Combine(folder, "WSCClient.exe"), "10.8.4.227");
        // Version 333.7 is reported as 333.7.0, while the date is copied as text.
        File.WriteAllText(Path.Combine(folder, "vvf.xml"), "<vvf>\n  <VirusData Version=\"333.7\" WeeklyIDEVersion=\"387\" Date=\"05 Mar 2016\" IDEVersion=\"388\">\n</vvf>\n");
        File.WriteAllText(Path.Combine(folder, "a.ide"), "");
        File.SetLastWriteTime(Path.Combine(folder, "a.ide"), ideDate);
        File.WriteAllText(Path.Combine(folder, "vdl.dat"), "");
        File.SetLastWriteTime(Path.Combine(folder, "vdl.dat"), vdlDate);
    }

    static string product(string name, int state)
    {
        // The state also serves as the GUID, so each product gets a distinct one.
        return "displayName=" + name + "\ninstanceGuid={" + state + "}\npathToSignedProductExe=av.exe\npathToSignedReportingExe=report.exe\nproductState=" + state + "\ntimestamp=Tue, 01 Dec 2026 09:00:00 GMT";
    }

    [Fact]
    public void AntivirusReportsTheActiveProductsWithTheirUpdateDatesAndSophos()
    {
        sophosFolder();
        TestEnv.WmiClass(@"root\SecurityCenter2", "AntiVirusProduct",
            product("Windows Defender", 0x061100), product("Sophos Anti-Virus", 0x051000), product("Old AV", 0x040000));
        DateTime defenderDate = new DateTime(2026, 12, 2, 7, 30, 0);
        TestEnv.WmiClass(@"root\microsoft\windows\defender", "MSFT_MpComputerStatus",
            "NISEnabled=True\nNISSignatureLastUpdated=" + ManagementDateTimeConverter.ToDmtfDateTime(defenderDate) + "\nNISSignatureVersion=1.1");

        string log = TestEnv.Schedule("FleetAgentModuleAntivirus");
        Assert.Contains("FleetAgentModuleAntivirus: SUCCESS", log);
        // Defender's date comes from its signature update time, not from the product timestamp.
        string defender = "Windows Defender|" + 0x061100 + "|report.exe|" + ManagementDateTimeConverter.ToDmtfDateTime(defenderDate) + "|0";
        Assert.Contains("Gen::AvClient=" + defender, log);
        // The line must parse back through avModel and print identically.
        object readBack = Activator.CreateInstance(TestEnv.PluginType("FleetAgentModuleAntivirus", "avModel"));
        Assert.True((bool)readBack.GetType().GetMethod("fromString").Invoke(readBack, new object[] { defender }));
        Assert.Equal(defender, readBack.ToString());
        // Sophos takes its date from the write time of vdl.dat.
        Assert.Contains("Gen::AvClient=Sophos Anti-Virus|" + 0x051000 + "|report.exe|" + ManagementDateTimeConverter.ToDmtfDateTime(vdlDate) + "|0", log);
        Assert.DoesNotContain("Old AV", log);
        Assert.Contains("AV::Sophos=10.8.4.227|3.79.0|333.7.0|05 Mar 2016|2026-12-01T10:00:00", log);
        Assert.Contains("FleetAgentModuleAntivirus: NO_NEW_DATA", TestEnv.Schedule("FleetAgentModuleAntivirus"));
    }

    [Fact]
    public void AntivirusReportsEveryProductWhenNoneIsActive()
    {
        TestEnv.WmiClass(@"root\SecurityCenter2", "AntiVirusProduct", product("First AV", 0x040000), product("Second AV", 0x060000));
        string log = TestEnv.Schedule("FleetAgentModuleAntivirus");
        // With no active product, every product is reported, dated by its own timestamp.
        Assert.Contains("Gen::AvClient=First AV|" + 0x040000 + "|report.exe|" + ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Parse("Tue, 01 Dec 2026 09:00:00 GMT")) + "|0", log);
        Assert.Contains("Gen::AvClient=Second AV|", log);
    }

    [Fact]
    public void AntivirusWithoutProductsLogsTheErrorAndStillReportsSophos()
    {
        sophosFolder();
        string log = TestEnv.Schedule("FleetAgentModuleAntivirus");
        // Without products the error is logged but Sophos is still read.
        Assert.Contains("Error no antivirus software detected", log);
        Assert.DoesNotContain("Gen::AvClient=", log);
        Assert.Contains("AV::Sophos=10.8.4.227|", log);
    }

    static void memory(long total, long free)
    {
        TestEnv.WmiClass(@"root\cimv2", "Win32_OperatingSystem", "TotalVisibleMemorySize=" + total + "\nFreePhysicalMemory=" + free
            + "\nSizeStoredInPagingFiles=4000000\nFreeSpaceInPagingFiles=3000000\nTotalVirtualMemorySize=12000000\nFreeVirtualMemory=5000000");
        TestEnv.WmiClass(@"root\cimv2", "Win32_PerfFormattedData_PerfOS_Memory", "PageFaultsPersec=120\nPagesInputPersec=3");
    }

    static object memoryOverflow()
    {
        return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Elvizo\PatchReporter\Plugins", "memoryOverflow", null);
    }

    [Fact]
    public void RamReportsTheWmiFiguresAndFlipsOverNinetyFiveAndUnderEighty()
    {
        memory(8000000, 4000000);
        // Used is (8000000 - 4000000) / 8000000 = 50 percent.
        Assert.Contains("RAM=50|8000000|4000000|4000000|3000000|12000000|5000000|0|120|3", TestEnv.Schedule("FleetAgentModuleRAM"));
        Assert.Contains("FleetAgentModuleRAM: NO_NEW_DATA, triggerMail=False", TestEnv.Schedule("FleetAgentModuleRAM"));

        // 200000 free means 97.5 percent used, over 95, so the flag becomes 1.
        memory(8000000, 200000);
        Assert.Contains("FleetAgentModuleRAM: SUCCESS, triggerMail=True", TestEnv.Schedule("FleetAgentModuleRAM"));
        Assert.Equal(1, memoryOverflow());
        Assert.Contains("FleetAgentModuleRAM: NO_NEW_DATA, triggerMail=False", TestEnv.Schedule("FleetAgentModuleRAM"));

        // 87.5 percent used lies between 80 and 95, so the flag stays 1 and nothing is sent.
        memory(8000000, 1000000);
        Assert.Contains("FleetAgentModuleRAM: NO_NEW_DATA, triggerMail=False", TestEnv.Schedule("FleetAgentModuleRAM"));
        Assert.Equal(1, memoryOverflow());

        // 75 percent used is under 80 and clears the flag.
        memory(8000000, 2000000);
        Assert.Contains("FleetAgentModuleRAM: SUCCESS, triggerMail=True", TestEnv.Schedule("FleetAgentModuleRAM"));
        Assert.Equal(0, memoryOverflow());
        Assert.Contains("FleetAgentModuleRAM: NO_NEW_DATA, triggerMail=False", TestEnv.Schedule("FleetAgentModuleRAM"));
    }

    [Fact]
    public void SkyfileReportsTheNoadAndMailVersions()
    {
        string noad = TestEnv.NewFolder("NOAD"), skyfile = TestEnv.NewFolder("SKYFILE");
        File.WriteAllText(Path.Combine(noad, "Version.txt"), "5.2.1\n");
        TestEnv.VersionedFile(Path.Combine(skyfile, "AUTOSYNC.EXE"), "8.20.1.0");
        TestEnv.Reg(@"SOFTWARE\Shamrock\Shamrock", "NOAD", noad);
        TestEnv.Reg(@"SOFTWARE\Shamrock\Shamrock", "SKYFILE", skyfile);

        string log = TestEnv.Schedule("FleetAgentModuleSkyfile");
        Assert.Contains("FleetAgentModuleSkyfile: SUCCESS, triggerMail=True", log);
        Assert.Contains("Skyfile=5.2.1|8.20.1", log);

        TestEnv.VersionedFile(Path.Combine(skyfile, "AUTOSYNC.EXE"), "8.20.1.2");
        Assert.Contains("Skyfile=5.2.1|8.20.1b", TestEnv.Schedule("FleetAgentModuleSkyfile"));
    }

    [Fact]
    public void SkyfileWithoutInstallLocationsFails()
    {
        // With no Shamrock locations registered, the module fails.
        string log = TestEnv.Schedule("FleetAgentModuleSkyfile");
        Assert.Contains("unable to get install locations", log);
        Assert.Contains("FleetAgentModuleSkyfile: FAILURE", log);
    }
}
