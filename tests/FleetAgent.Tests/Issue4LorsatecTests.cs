using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

public class Issue4LorsatecTests : IClassFixture<SnmpAgent>
{
    /// <summary>
    /// Plugin assembly name; its DLL is loaded from TestEnv.PluginFolder under this same name.
    /// </summary>
    const string module = "FleetAgentModuleLorsatec";
    readonly SnmpAgent agent;
    readonly string services;

    public Issue4LorsatecTests(SnmpAgent agent)
    {
        // Reset comes first so the folders and variables set below are not cleared again.
        TestEnv.Reset();
        this.agent = agent;
        services = TestEnv.NewFolder("services");
        // Each file in this folder holds one service's state. All three start "Running", so a test
        // that stops one does it explicitly.
        Environment.SetEnvironmentVariable("SERVICE_STORE", services);
        foreach (string service in new[] { "SNMP", "AMS", "SMA" })
            File.WriteAllText(Path.Combine(services, service), "Running");
        // Sets the plugin's static cache_isKuas3 back to null before every test. Otherwise a
        // result from an earlier test in the same process would carry over and kuas3() would have
        // no effect.
        Assembly.LoadFrom(Path.Combine(TestEnv.PluginFolder(module), module + ".dll")).GetType("MissionLorsatec.computer_info")
            .GetField("cache_isKuas3", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>
    /// Writes the registry value that marks the machine as a KUAS 3 install. Tests that expect the
    /// hardware query must call this before Schedule.
    /// </summary>
    static void kuas3()
    {
        TestEnv.Reg(@"SOFTWARE\Elvizo\KUAS30", "KUAS Install Date", "2020-01-01");
    }

    const string hp = ".1.3.6.1.4.1.232.";

    /// <summary>an HP server's agent values: a controller, one logical drive over the disks, and the rest</summary>
    static List<string> server(int disks, int logicalSize, int secondDiskStatus = 2)
    {
        // Agent replies, one per line as "oid type value". The logical drive's octet list holds
        // one byte per disk, e.g. disks = 2 gives "00 01".
        List<string> lines = new List<string>
        {
            hp + "3.2.2.1.1.2.0 string Smart Array P408i-a", hp + "3.2.2.1.1.3.0 string 1.98", hp + "3.2.2.1.1.5.0 integer 0",
            hp + "3.2.2.1.1.6.0 integer 2", hp + "3.2.2.1.1.10.0 integer 2", hp + "3.2.2.1.1.15.0 string PEYHN0ARCA1234",
            hp + "3.2.3.1.1.3.0.1 integer 3", hp + "3.2.3.1.1.4.0.1 integer 2", hp + "3.2.3.1.1.11.0.1 integer 2",
            hp + "3.2.3.1.1.9.0.1 integer " + logicalSize, hp + "3.2.3.1.1.10.0.1 octet " + string.Join(" ", Enumerable.Range(0, disks).Select(i => i.ToString("X2"))),
            hp + "3.2.2.2.1.2.0 integer 3", hp + "3.2.2.2.1.5.0 integer 0", hp + "3.2.2.2.1.6.0 integer 2", hp + "3.2.2.2.1.9.0 integer 2",
            hp + "3.2.2.2.1.11.0 string PEYHN0ARCA1234", hp + "3.2.2.2.1.16.0 integer 2",
            hp + "6.2.6.7.1.3.0.1 integer 3", hp + "6.2.6.7.1.4.0.1 integer 3", hp + "6.2.6.7.1.9.0.1 integer 2",
            hp + "6.2.6.7.1.3.0.2 integer 3", hp + "6.2.6.7.1.4.0.2 integer 3", hp + "6.2.6.7.1.9.0.2 integer 2",
            hp + "6.2.6.8.1.3.0.1 integer 11", hp + "6.2.6.8.1.4.0.1 integer 21", hp + "6.2.6.8.1.5.0.1 integer 42", hp + "6.2.6.8.1.6.0.1 integer 2",
            hp + "6.2.14.3.0 integer 2", hp + "6.2.14.4.0 integer 2",
            hp + "6.2.14.13.1.7.0.1 integer 15", hp + "6.2.14.13.1.9.0.1 string HPE", hp + "6.2.14.13.1.10.0.1 string 815098-B21",
            hp + "6.2.14.13.1.13.0.1 string PROC 1 DIMM 8", hp + "6.2.14.13.1.19.0.1 integer 4", hp + "6.2.14.13.1.20.0.1 integer 2",
            hp + "1.2.6.1.0 string U30 v2.42", hp + "6.2.16.1.0 integer 2",
            hp + "9.2.2.1.0 string 03/22/2022", hp + "9.2.2.2.0 string 2.65", hp + "9.2.2.17.0 integer 2", hp + "9.2.2.21.0 integer 5", hp + "9.2.2.30.0 integer 1",
        };
        // Two power supplies, so every server reports a Pwr line for bay 2.
        for (int bay = 1; bay <= 2; bay++)
            lines.AddRange(new[] { hp + "6.2.9.3.1.2.0." + bay + " integer " + bay, hp + "6.2.9.3.1.3.0." + bay + " integer 3", hp + "6.2.9.3.1.4.0." + bay + " integer 2",
                hp + "6.2.9.3.1.5.0." + bay + " integer 1", hp + "6.2.9.3.1.10.0." + bay + " string 865408-B21", hp + "6.2.9.3.1.11.0." + bay + " string PSU" + bay });
        // Only disk 2 takes secondDiskStatus, which lets a test fail exactly one disk.
        for (int disk = 1; disk <= disks; disk++)
            lines.AddRange(new[] { hp + "3.2.5.1.1.3.0." + disk + " string EG0600JETKA", hp + "3.2.5.1.1.64.0." + disk + " string Port 1I Box 1 Bay " + disk,
                hp + "3.2.5.1.1.6.0." + disk + " integer " + (disk == 2 ? secondDiskStatus : 2), hp + "3.2.5.1.1.9.0." + disk + " integer 1200",
                hp + "3.2.5.1.1.51.0." + disk + " string S" + disk, hp + "3.2.5.1.1.60.0." + disk + " integer 4", hp + "3.2.5.1.1.59.0." + disk + " integer 3",
                hp + "3.2.5.1.1.45.0." + disk + " integer 572325" });
        return lines;
    }

    [Fact]
    public void AKuasServerReportsItsHardwareAndAFailedDiskMailsAfterTheHysteresis()
    {
        kuas3();
        agent.Serve(server(2, 572325));
        string first = TestEnv.Schedule(module);
        // The first run with data always mails.
        Assert.Contains("Lorsatec: SUCCESS, triggerMail=True", first);
        Assert.Contains("validateRaid Mirror detected", first);
        Assert.Contains("HP::SNMP::RaidCtrl=0|Smart Array P408i-a||2|Smart Array P408i-a|1.98|PEYHN0ARCA1234|2|0|3|2|2|572325|2", first);
        Assert.Contains("HP::SNMP::HD=Port 1I Box 1 Bay 2|0.2|3|Port 1I Box 1 Bay 2|2|1200|S2|4|EG0600JETKA|572325", first);
        Assert.Contains("HP::SNMP::Pwr=Power Supply 2|2|3|2|1|865408-B21|PSU2", first);
        foreach (string prefix in new[] { "Tmp=", "memCtrl=", "memMod=", "Fan=", "Cache=", "ILO=", "BIOS=" })
            Assert.Contains("HP::SNMP::" + prefix, first);
        // A second run with unchanged agent values reports no new data.
        Assert.Contains("Lorsatec: NO_NEW_DATA", TestEnv.Schedule(module));
        string ilo = System.Text.RegularExpressions.Regex.Match(first, @"HP::SNMP::ILO=(\S+)").Groups[1].Value;
        // The ILO value must round-trip unchanged through the plugin's ILO constructor and
        // ToString.
        Assert.Equal(ilo, Activator.CreateInstance(TestEnv.PluginType(module, "ILO"), ilo).ToString());

        // Disk 2's status changes here. The next two runs still report NO_NEW_DATA, and only the
        // third mails, with "counter maxed: 2".
        agent.Serve(server(2, 572325, secondDiskStatus: 3));
        Assert.Contains("Lorsatec: NO_NEW_DATA", TestEnv.Schedule(module));
        Assert.Contains("Lorsatec: NO_NEW_DATA", TestEnv.Schedule(module));
        string failed = TestEnv.Schedule(module);
        Assert.Contains("Hysteresis counter maxed: 2", failed);
        Assert.Contains("Lorsatec: SUCCESS, triggerMail=True", failed);
        Assert.Contains("HP::SNMP::HD=Port 1I Box 1 Bay 2|0.2|3|Port 1I Box 1 Bay 2|3|", failed);
    }

    [Fact]
    public void AMirrorOfTwiceTheDiskSizeIsReportedAsRaid10()
    {
        kuas3();
        // Four disks under a logical size of 2 × 572325 = 1144650 is classed as Raid10 rather than
        // a mirror.
        agent.Serve(server(4, 2 * 572325));
        string log = TestEnv.Schedule(module);
        Assert.Contains("validateRaid Raid10 detected.", log);
        // The last field follows the disk count: 2 in the two-disk server, 4 here.
        Assert.Contains("|PEYHN0ARCA1234|2|0|12|2|2|1144650|4", log);
    }

    static object registry(string key, string name) { return Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + key, name, null); }

    [Fact]
    public void AnAgentWithoutHpDataGetsItsServicesRepairedOncePerTwoHours()
    {
        kuas3();
        // An agent with no values at all makes the raid controller query fail, which triggers the
        // service repair.
        agent.Serve(new string[0]);
        File.WriteAllText(Path.Combine(services, "AMS"), "Stopped");
        // Start = 3 is logged and then rewritten to 2, which the log reports as Automatic.
        TestEnv.Reg(@"SYSTEM\CurrentControlSet\Services\AMS", "Start", 3);
        TestEnv.Reg(@"SYSTEM\CurrentControlSet\Services\SMA", "Start", 2);

        string first = TestEnv.Schedule(module);
        Assert.Contains("Failed to get raid controller info", first);
        Assert.Contains("AMS startup: 3", first);
        Assert.Contains("AMS service startup set to Automatic.", first);
        Assert.Contains("Success restarting services", first);
        Assert.Contains("Lorsatec: FAILURE", first);
        Assert.Equal(2, registry(@"SYSTEM\CurrentControlSet\Services\AMS", "Start"));
        Assert.Equal("Running", File.ReadAllText(Path.Combine(services, "AMS")));
        // The repair time is stored in the registry. It must be within two minutes of now.
        DateTime repaired = DateTime.Parse((string)registry(@"SOFTWARE\Elvizo\PatchReporter\Plugins", "LorsatecTimestamp"));
        Assert.True(Math.Abs((DateTime.UtcNow - repaired).TotalMinutes) < 2);

        // Stopping AMS again within the two-hour window must not restart it.
        File.WriteAllText(Path.Combine(services, "AMS"), "Stopped");
        string second = TestEnv.Schedule(module);
        Assert.Contains("We have tried fixing the services recently trying again every: 7200 seconds", second);
        Assert.Equal("Stopped", File.ReadAllText(Path.Combine(services, "AMS")));

        // Backdating the stored time by 3 hours puts it past the 7200-second window, so the next
        // run repairs again. The format matches what DateTime.Parse reads back.
        TestEnv.Reg(@"SOFTWARE\Elvizo\PatchReporter\Plugins", "LorsatecTimestamp", repaired.AddHours(-3).ToString("yyyy-MM-dd HH:mm:ss"));
        Assert.Contains("Success restarting services", TestEnv.Schedule(module));
    }

    [Fact]
    public void AnAgentThatDoesNotAnswerFallsBackToServer1McAndFails()
    {
        kuas3();
        // Stopping the agent also affects the shared class fixture, so the finally block restarts
        // it for the other tests.
        agent.Stop();
        try
        {
            string log = TestEnv.Schedule(module);
            Assert.Contains("Trying fallback host server1MC", log);
            Assert.Matches("SNMP: ?[^\\n]+", log);
            Assert.Contains("Success restarting services", log);
            Assert.Contains("Lorsatec: FAILURE", log);
            Assert.DoesNotContain("HP::SNMP::", log);
        }
        finally
        {
            agent.Start();
        }
    }

    [Fact]
    public void ANonKuasMachineIsNotAskedForHardware()
    {
        // No kuas3() call, so the module stops before asking the agent for anything.
        string log = TestEnv.Schedule(module);
        Assert.Contains("Computer is not a DALNERIO 3 server.", log);
        Assert.Contains("Lorsatec: FAILURE", log);
    }
}
