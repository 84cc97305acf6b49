using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GUIPatchReporter;
using Microsoft.Win32;
using Xunit;

public class Issue6ConfigurationTests
{
    const string key = @"SOFTWARE\Elvizo\PatchReporter";
    readonly string tasks;

    public Issue6ConfigurationTests()
    {
        TestEnv.Reset();
        // Clears the static "single" field so a Config_class instance left by an earlier test is
        // not reused.
        typeof(Config_class).GetField("single", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        tasks = TestEnv.NewFolder("tasks");
        Environment.SetEnvironmentVariable("TASK_STORE", tasks);
    }

    static TextBox box(Form form, string name) { return (TextBox)form.Controls.Find(name, true).Single(); }

    static Configuration openWindow()
    {
        Configuration window = new Configuration();
        window.Show();
        // Lets the form's pending messages run so its fields are filled from the registry before
        // the test reads them.
        Application.DoEvents();
        return window;
    }

    static void type(Form window, string imo)
    {
        box(window, "txtCallSign").Text = "LAXY7";
        box(window, "txtcustContactEmail").Text = "it@shipping.example";
        box(window, "txtcustContactPerson").Text = "Kari";
        box(window, "txtcustName").Text = "Nordic Shipping";
        box(window, "txtIMO").Text = imo;
        box(window, "txtvesselName").Text = "Nordic Star";
    }

    static object saved(string name) { return Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + key, name, null); }

    [Fact]
    public void TheWindowOpensWithTheSavedValuesAndOkSavesAndCloses()
    {
        TestEnv.Reg(key, "vesselName", "Old Star");
        Configuration window = openWindow();
        Assert.Equal("Fleet Agent Configuration", window.Text);
        Assert.Equal("Old Star", box(window, "txtvesselName").Text);

        type(window, "9123456");
        ((Button)window.Controls.Find("btnSave", true).Single()).PerformClick();
        // The close only completes once messages are pumped; IsDisposed is checked after that.
        Application.DoEvents();
        Assert.True(window.IsDisposed);
        Assert.Equal("9123456", saved("IMO"));
        Assert.Equal("Nordic Star", saved("vesselName"));
        Assert.Equal("LAXY7", saved("callSign"));
    }

    [Fact]
    public void AShortImoShowsTheMessageAndKeepsTheWindowOpen()
    {
        Configuration window = openWindow();
        type(window, "91234");
        box(window, "txtcustName").Text = "";
        string shown = null;
        // Save shows a modal message box that blocks PerformClick. The timer ticks inside that
        // modal loop, finds the box by its title (the same title as the window, hence f != window)
        // and closes it, so the click returns.
        Timer closer = new Timer { Interval = 200 };
        closer.Tick += (s, e) =>
        {
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != window && f.Text == "Fleet Agent Configuration");
            if (box != null)
            {
                shown = box.Text;
                closer.Stop();
                box.Close();
            }
        };
        closer.Start();
        ((Button)window.Controls.Find("btnSave", true).Single()).PerformClick();
        Application.DoEvents();

        Assert.Equal("Fleet Agent Configuration", shown);
        Assert.Contains("Customer name is missing.", window.config.invalidMetadata);
        Assert.Contains("IMO must be a 7 digit number.", window.config.invalidMetadata);
        Assert.False(window.IsDisposed);
        // Invalid metadata must leave the registry untouched.
        Assert.Null(saved("IMO"));
        window.Close();
    }

    static string task(string folder, string name) { return File.ReadAllText(Path.Combine(folder, name + ".task")); }

    [Fact]
    public void BootTaskRunsTheInstalledProgramWithBootup()
    {
        string target = TestEnv.NewFolder("target");
        File.WriteAllText(Path.Combine(target, "GUI Patch Reporter.exe"), "");
        TestEnv.Reg(key, "TARGETDIR", target);
        new Configuration().scheduleTaskBoot();
        string boot = task(tasks, "Fleet Agent LogBootTime");
        Assert.Contains("Exec=\"" + target + "\\GUI Patch Reporter.exe\" /bootup", boot);
        Assert.Contains("Trigger=BootTrigger|", boot);
    }

    [Fact]
    public void StartTasksRunTheScheduleTheUpdateAndTheRunKey()
    {
        string target = TestEnv.NewFolder("target");
        File.WriteAllText(Path.Combine(target, "GUI Patch Reporter.exe"), "");
        TestEnv.Reg(key, "TARGETDIR", target);
        // Interval in minutes: 30 becomes a 00:30:00 trigger. The update task always repeats every
        // 01:01:00.
        new Configuration().scheduleTaskStart(30);

        string schedule = task(tasks, "Fleet Agent");
        Assert.Contains("GUI Patch Reporter.exe\" /schedule", schedule);
        Assert.Contains("Trigger=TimeTrigger|", schedule);
        Assert.Contains("|00:30:00|", schedule);
        string update = task(tasks, "Fleet Agent Update");
        Assert.Contains("GUI Patch Reporter.exe\" /updateonly", update);
        Assert.Contains("|01:01:00|", update);
        Assert.Contains("User=Users", update);
        Assert.Contains("LogonType=Group", update);
        Assert.Equal("\"" + target + "\\GUI Patch Reporter.exe\" /updateonly",
            Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "FleetAgentUpdate", null));
    }

    [Fact]
    public void StartIntervalIsClampedAndAMissingProgramFallsBackToTheRunningOne()
    {
        TestEnv.Reg(key, "TARGETDIR", TestEnv.NewFolder("empty"));
        // Starts capturing log lines so the fallback warning can be asserted.
        _GUIlog.getInstance().startDump();
        // 0 is raised to one minute. The program is missing from TARGETDIR, so the running
        // executable is scheduled instead and a warning is logged.
        new Configuration().scheduleTaskStart(0);
        Assert.Contains("|00:01:00|", task(tasks, "Fleet Agent"));
        Assert.Contains("Exec=\"" + Application.ExecutablePath + "\" /schedule", task(tasks, "Fleet Agent"));
        Assert.Contains("WARNING: Task file missing", _GUIlog.getInstance().getLogDump());
        Assert.Equal("\"" + Application.ExecutablePath + "\" /updateonly",
            Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "FleetAgentUpdate", null));

        // 20000 minutes (about 13.9 days) is capped at 7 days.
        new Configuration().scheduleTaskStart(20000);
        Assert.Contains("|7.00:00:00|", task(tasks, "Fleet Agent"));
    }
}
