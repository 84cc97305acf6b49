using System;
using System.IO;
using Xunit;

public class Issue5WindowsUpdatesTests
{
    public Issue5WindowsUpdatesTests()
    {
        TestEnv.Reset();
        // The module reads its update history from history.txt in this folder.
        Environment.SetEnvironmentVariable("WUA_HISTORY", TestEnv.NewFolder("wua"));
    }

    const string defender = "Definition Update for Windows Defender Antivirus - KB2267602 (Definition 1.381.1.0)";

    /// <summary>
    /// Each line is "time|operation|result|title".
    /// </summary>
    static void history(params string[] lines)
    {
        File.WriteAllLines(Path.Combine(Environment.GetEnvironmentVariable("WUA_HISTORY"), "history.txt"), lines);
    }

    static void hotFixes()
    {
        TestEnv.WmiClass(@"root\cimv2", "Win32_QuickFixEngineering",
            "Description=Update\nHotFixID=KB5001\nInstalledOn=3/2/2026",
            "Description=Security Update\nHotFixID=KB5034\nInstalledOn=11/20/2026");
    }

    [Fact]
    public void ReportsInstalledUpdatesTheLatestKbAndHotfixes()
    {
        // Only "Succeeded" entries count, so KB9999 is dropped and three updates are found.
        history("2026-11-20 03:00:00|Installation|Succeeded|2026-11 Cumulative Update (KB5034)",
            "2026-11-21 03:00:00|Installation|Succeeded|" + defender,
            "2026-03-02 03:00:00|Installation|Succeeded|Servicing Stack Update (KB5001)",
            "2026-03-03 03:00:00|Installation|Failed|Broken Update (KB9999)");
        hotFixes();

        string log = TestEnv.Schedule("FleetAgentModuleWindowsUpdates");
        Assert.Contains("FleetAgentModuleWindowsUpdates: SUCCESS, triggerMail=True", log);
        Assert.Contains("Found 3 updates.", log);
        Assert.Contains("Update=2026-11 Cumulative Update (KB5034)|2026-11-20 03:00:00", log);
        Assert.Contains("Update=" + defender + "|2026-11-21 03:00:00", log);
        Assert.DoesNotContain("KB9999", log);
        // latestKB is 5034 even though the Defender title carries a larger KB number, so that
        // title does not set it.
        Assert.Contains("latestKB=5034", log);
        Assert.Contains("HotFix=KB5001|Update|3/2/2026", log);
        Assert.Contains("HotFix=KB5034|Security Update|11/20/2026", log);

        // Besides dropping the failed line, this history differs only by a newer Defender
        // definition entry. The run must still count as no new data.
        history("2026-11-20 03:00:00|Installation|Succeeded|2026-11 Cumulative Update (KB5034)",
            "2026-11-21 03:00:00|Installation|Succeeded|" + defender,
            "2026-11-22 03:00:00|Installation|Succeeded|" + defender.Replace("1.381.1.0", "1.381.2.0"),
            "2026-03-02 03:00:00|Installation|Succeeded|Servicing Stack Update (KB5001)");
        Assert.Contains("FleetAgentModuleWindowsUpdates: NO_NEW_DATA", TestEnv.Schedule("FleetAgentModuleWindowsUpdates"));
    }

    [Fact]
    public void TheWmiHelperTakesOnlyRelatedTypesAsCompatible()
    {
        Type helper = TestEnv.PluginType("FleetAgentModuleWindowsUpdates", "WmiHelper");
        object wmi = Activator.CreateInstance(helper);
        Func<Type, Type, bool> compatible = (a, b) => (bool)helper.GetMethod("TypeCompare").Invoke(wmi, new object[] { a, b });
        // Related types count as compatible even when neither derives from the other, as with
        // ArgumentException and InvalidOperationException. Types that share only object, or two
        // unrelated interfaces, do not.
        Assert.True(compatible(typeof(ArgumentNullException), typeof(ArgumentException)));
        Assert.True(compatible(typeof(ArgumentException), typeof(InvalidOperationException)));
        Assert.False(compatible(typeof(string), typeof(Uri)));
        Assert.False(compatible(typeof(IDisposable), typeof(IComparable)));
    }

    [Fact]
    public void AnEmptyHistoryReportsNoNewData()
    {
        hotFixes();
        string log = TestEnv.Schedule("FleetAgentModuleWindowsUpdates");
        Assert.Contains("No Windows updates found.", log);
        Assert.Contains("FleetAgentModuleWindowsUpdates: NO_NEW_DATA", log);
    }
}
