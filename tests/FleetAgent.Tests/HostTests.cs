using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class HostTests
{
    public HostTests() { TestEnv.Reset(); }

    static string RunSchedule()
    {
        // Runs the built agent under Mono with /schedule from its own folder; any non-zero exit
        // fails the test.
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnv.Bin, "GUI Patch Reporter.exe") + "\" /schedule")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            WorkingDirectory = TestEnv.Bin,
        };
        using (Process process = Process.Start(start))
        {
            // Read all output before waiting, or a full redirected stdout pipe would block the
            // child and the wait would never end.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }
    }

    [Fact]
    public void ScheduleRunsEveryPluginAndWritesItsResultToTheConsole()
    {
        TestEnv.Reg(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\NOAD", "DisplayVersion", "4.1");
        string first = RunSchedule();
        foreach (string module in new[] { "Antivirus", "AppVersions", "CPU", "EventLog", "LoggedOnUsers", "Network", "RAM", "USBDevices", "WindowsUpdates" })
            Assert.Matches(@"FleetAgentModule" + module + @": (SUCCESS|NO_NEW_DATA)", first);
        Assert.Contains("AppVersion=NOAD|4.1", first);
        // No install locations are registered, so this module fails.
        Assert.Contains("FleetAgentModuleSkyfile: FAILURE", first);
        Assert.Matches(@"::\d\d:\d\d:\d\d cpuload=\d+\|", first);

        // Nothing changed since the first run, so these modules must see the same data and report
        // nothing new.
        string second = RunSchedule();
        Assert.Contains("FleetAgentModuleAppVersions: NO_NEW_DATA", second);
        Assert.Contains("FleetAgentModuleNetwork: NO_NEW_DATA", second);
    }
}
