using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CSharp;
using Xunit;

public class Issue9LoggingTests
{
    public Issue9LoggingTests() { TestEnv.Reset(); }

    static ListView listForm(_GUIlog log)
    {
        Form form = new Form();
        ListView list = new ListView { Width = 400, Height = 200 };
        form.Controls.Add(list);
        form.Show();
        // begin binds the log to the list and adds the Time and Entry columns.
        log.begin(list);
        return list;
    }

    static void pump(Func<bool> done)
    {
        // Waits at most 300 × 10 ms = 3 s for lines from other threads to reach the list.
        for (int i = 0; i < 300 && !done(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void AListViewLogShowsLinesFromTheUiAndAWorkerThreadInOrderAndColour()
    {
        _GUIlog log = new _GUIlog();
        ListView list = listForm(log);
        log.write("from the window", LogType.Error);
        // Writes from a worker thread reach the list only once the UI thread pumps messages, hence
        // the pump below.
        Thread worker = new Thread(() => log.write("from a worker", LogType.Success));
        worker.Start();
        worker.Join();
        pump(() => list.Items.Count == 2);

        Assert.Equal(new[] { "Time", "Entry" }, list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
        Assert.Equal("from the window", list.Items[0].SubItems[1].Text);
        Assert.Matches(@"^\d\d:\d\d:\d\d$", list.Items[0].Text);
        Assert.Equal(Color.Red, list.Items[0].ForeColor);
        Assert.Equal("from a worker", list.Items[1].SubItems[1].Text);
        Assert.Equal(Color.Green, list.Items[1].ForeColor);
        Assert.Equal(new[] { "Copy to clipboard", "Save log to file...", "Clear Log" }, list.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));

        list.Items[0].Selected = true;
        list.ContextMenuStrip.Items[0].PerformClick();
        Assert.Equal(list.Items[0].Text + " from the window\r\n", Clipboard.GetText());
        list.ContextMenuStrip.Items[2].PerformClick();
        Assert.Equal(0, list.Items.Count);
    }

    [Fact]
    public void AListViewLogKeepsTheLastRotationCountRowsNewestFirstWhenReversed()
    {
        _GUIlog log = new _GUIlog();
        ListView list = listForm(log);
        log.setReversed(true);
        for (int i = 1; i <= 805; i++)
            log.write("line " + i);
        Assert.Equal(800, list.Items.Count);
        Assert.Equal("line 805", list.Items[0].SubItems[1].Text);
        Assert.Equal("line 6", list.Items[799].SubItems[1].Text);
    }

    [Fact]
    public void LinesFromSeveralWorkersAtOnceAreAllShown()
    {
        _GUIlog log = new _GUIlog();
        ListView list = listForm(log);
        Thread[] workers = Enumerable.Range(0, 4).Select(w => new Thread(() => { for (int i = 0; i < 150; i++) log.write("worker " + w + " line " + i); })).ToArray();
        foreach (Thread worker in workers)
            worker.Start();
        foreach (Thread worker in workers)
            worker.Join();
        pump(() => list.Items.Count == 600);
        // 4 × 150 = 600 distinct texts: no line may be lost or duplicated when threads write at
        // once.
        Assert.Equal(600, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).Distinct().Count());
    }

    /// <summary>four threads each add one 200 times under the lock; returns how many additions were lost</summary>
    static int lostUnder(object gate)
    {
        // The lock is reached through reflection, so the same check can run on the plugin's own
        // lock_class.
        MethodInfo wait = gate.GetType().GetMethod("waitForRelease", Type.EmptyTypes), release = gate.GetType().GetMethod("release");
        int counter = 0;
        Thread[] threads = Enumerable.Range(0, 4).Select(t => new Thread(() =>
        {
            for (int i = 0; i < 200; i++)
            {
                wait.Invoke(gate, null);
                int seen = counter;
                // Yields between read and write. Without mutual exclusion, another thread's
                // increment is overwritten and the count falls below 800.
                Thread.Sleep(0);
                counter = seen + 1;
                release.Invoke(gate, null);
            }
        })).ToArray();
        foreach (Thread thread in threads)
            thread.Start();
        foreach (Thread thread in threads)
            thread.Join();
        // 4 threads × 200 additions = 800 expected.
        return 800 - counter;
    }

    [Fact]
    public void ALockLetsOneHolderInAtATime()
    {
        Assert.Equal(0, lostUnder(new lock_class()));
        Assert.Equal(0, lostUnder(Activator.CreateInstance(TestEnv.PluginType("FleetAgentModuleUSBDevices", "lock_class"))));
    }

    [Fact]
    public void AFloodFromAnotherThreadIsMutedAtAThousandQueuedLines()
    {
        _GUIlog log = new _GUIlog();
        ListView list = listForm(log);
        Thread worker = new Thread(() => { for (int i = 1; i <= 1200; i++) log.write("flood " + i); });
        worker.Start();
        worker.Join();
        pump(() => list.Items.Count == 800);
        // Gives late messages time to arrive, so the absence of flood 1000 is not just timing.
        Thread.Sleep(600);
        Application.DoEvents();

        string[] rows = list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray();
        Assert.Equal(800, rows.Length);
        Assert.Contains("Flood detected.... (muting lines)..", rows);
        Assert.DoesNotContain("flood 1000", rows);
        Assert.Equal("flood 999", rows.Last(r => r.StartsWith("flood ")));
    }

    [Fact]
    public void DarkModeSwapsInTheDarkListWithGridlinesAndHeaderPainting()
    {
        _GUIlog log = new _GUIlog();
        ListView list = listForm(log);
        Form form = list.FindForm();
        // goDark replaces the list with a darkList on the same form and disposes the old one.
        // Later writes go to the new list.
        log.goDark();
        log.write("dark line", LogType.Warning);
        ListView dark = log.getListView();
        Application.DoEvents();

        Assert.NotSame(list, dark);
        Assert.Equal("darkList", dark.GetType().Name);
        Assert.Same(form, dark.FindForm());
        Assert.True(list.IsDisposed);
        Assert.Equal(Color.FromArgb(37, 37, 38), dark.BackColor);
        Assert.True(dark.OwnerDraw);
        Assert.True((bool)dark.GetType().GetField("GridLines").GetValue(dark));
        Assert.Equal("dark line", dark.Items[0].SubItems[1].Text);
        Assert.Equal(Color.DarkOrange, dark.Items[0].ForeColor);
        dark.Refresh();

        foreach (string plugin in new[] { "FleetAgentModuleCPU", "FleetAgentModuleEventLog" })
        {
            ListView other = (ListView)Activator.CreateInstance(TestEnv.PluginType(plugin, "darkList"));
            other.GetType().GetMethod("EnableCustomPaint").Invoke(other, null);
            other.Columns.Add("Time");
            other.Columns.Add("Entry");
            other.Items.Add("12:00:00").SubItems.Add("dark line");
            // The same paint check runs against the darkList types in two plugins.
            Assert.NotEqual(Color.Red.ToArgb(), subItemPaint(other).ToArgb());
        }
        Assert.NotEqual(Color.Red.ToArgb(), subItemPaint(dark).ToArgb());
    }

    /// <summary>what the list's own paint of its first row's entry cell leaves in the middle of the cell</summary>
    static Color subItemPaint(ListView list)
    {
        using (Bitmap cell = new Bitmap(40, 10))
        using (Graphics graphics = Graphics.FromImage(cell))
        {
            // Calls the list's own OnDrawSubItem for row 0, column 1 into a 40 × 10 bitmap, then
            // samples its centre pixel.
            typeof(ListView).GetMethod("OnDrawSubItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new DrawListViewSubItemEventArgs(
                graphics, new Rectangle(0, 0, 40, 10), list.Items[0], list.Items[0].SubItems[1], 0, 1, list.Columns[1], 0) });
            return cell.GetPixel(20, 5);
        }
    }

    [Fact]
    public void AFileLogRotatesIntoNumberedFilesAndErrorsGoToTheErrorLog()
    {
        string folder = TestEnv.NewFolder("logs");
        _GUIlog log = new _GUIlog();
        // Both limits are static and shared by every log, so the originals are saved here and
        // restored in finally.
        int maxSize = _GUIlog.MAX_LOG_SIZE, history = _GUIlog.logHistoryCount;
        _GUIlog.MAX_LOG_SIZE = 300;
        _GUIlog.logHistoryCount = 3;
        try
        {
            Assert.True(log.enableFileLog(folder, "agent.log"));
            // Pid naming puts the process id before ".log", e.g. "agent.<pid>.log".
            log.enablePidNaming();
            log.ErrorFileLog = true;
            for (int i = 1; i <= 40; i++)
                log.write("file line " + i);
            log.errorWrite("disk failure");
        }
        finally
        {
            _GUIlog.MAX_LOG_SIZE = maxSize;
            _GUIlog.logHistoryCount = history;
        }
        string pid = "." + Process.GetCurrentProcess().Id + ".log";
        // A 300-byte limit with history 3 gives the current file plus .0, .1 and .2. Ordinal order
        // sorts "agent_Error" last because '_' comes after '.'.
        Assert.Equal(new[] { "agent" + pid, "agent" + pid + ".0", "agent" + pid + ".1", "agent" + pid + ".2", "agent_Error" + pid },
            Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
        // errorWrite goes to both the main log and the separate error log.
        Assert.Contains("] disk failure", File.ReadAllText(Path.Combine(folder, "agent" + pid)));
        Assert.Contains("] disk failure", File.ReadAllText(Path.Combine(folder, "agent_Error" + pid)));
        Assert.Contains("LogFile Created/Rotated, rotate at: 300", File.ReadAllText(Path.Combine(folder, "agent" + pid + ".0")));
    }

    [Fact]
    public void AnEventWrittenToTheApplicationLogIsReadBackAndCustomLogsComeAndGo()
    {
        _GUIlog log = new _GUIlog();
        Assert.True(log.write2Eventlog("backup finished", "FleetAgentTest", EventLogEntryType.Warning, 7, true));
        // Single fails if this source has written more than one entry, so the log must not hold
        // earlier entries from it.
        EventLogEntry entry = new EventLog("Application").Entries.Cast<EventLogEntry>().Single(e => e.Source == "FleetAgentTest");
        Assert.Equal("backup finished", entry.Message);
        Assert.Equal(EventLogEntryType.Warning, entry.EntryType);

        log.CreateCustomEventLog("FleetAgentSource", "FleetAgent");
        Assert.True(EventLog.Exists("FleetAgent"));
        // Clearing a custom log removes the log itself.
        log.ClearCustomEventLog("FleetAgent");
        Assert.False(EventLog.Exists("FleetAgent"));
    }

    [Fact]
    public void ADumpHoldsTheLinesAndIsSavedToAFile()
    {
        _GUIlog log = new _GUIlog();
        log.write("before the dump");
        // Lines written before startDump are not in the dump.
        log.startDump();
        log.write("first");
        log.write("second", LogType.Info);
        // Each line is "date::time text". Lines are joined by \n with no trailing newline.
        Assert.Matches(@"^\d\d/\d\d/\d{4}::\d\d:\d\d:\d\d first\n\d\d/\d\d/\d{4}::\d\d:\d\d:\d\d second$", log.getLogDump());
        string file = TestEnv.NewFolder("dump") + @"\dump.txt";
        Assert.True(log.SaveDump(file));
        Assert.EndsWith(" second", File.ReadAllLines(file).Last());
        // SaveDump creates the missing "new" folder.
        string slashed = Path.Combine(TestEnv.NewFolder("dump"), "new", "dump.txt");
        Assert.True(log.SaveDump(slashed));
        Assert.EndsWith(" second", File.ReadAllLines(slashed).Last());
    }

    [Fact]
    public void WriteMaxMutesOutputAfterItsLimit()
    {
        _GUIlog log = new _GUIlog();
        log.startDump();
        Assert.True(log.writeMax("one", 2, Color.Black));
        Assert.True(log.writeMax("two", 2, Color.Black));
        // Past the limit of 2, writeMax returns false. The mute notice is added only once, right
        // after "two".
        Assert.False(log.writeMax("three", 2, Color.Black));
        Assert.False(log.writeMax("four", 2, Color.Black));
        Assert.EndsWith("two\n" + log.getLogDump().Split('\n').Last(), log.getLogDump());
        Assert.EndsWith("Max loglines reached....... muting output.", log.getLogDump());
    }

    [Fact]
    public void ANewConsoleWritesToTheProcessStdout()
    {
        string program = Path.Combine(TestEnv.Bin, "plugins", "newconsole.exe");
        // Built into the plugins folder so BaseDirectory finds FleetAgentModuleAppVersions.dll
        // beside it.
        CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = program, GenerateExecutable = true },
            @"class P { static void Main() {
                var type = System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, ""FleetAgentModuleAppVersions.dll"")).GetType(""Win32Console"");
                object console = System.Activator.CreateInstance(type, true);
                type.GetMethod(""CallingConsole"").Invoke(console, null);
                type.GetMethod(""newConsole"").Invoke(console, null);
                System.Console.WriteLine(""hello from the new console"");
            } }");
        Assert.False(results.Errors.HasErrors);
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + program + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
        using (Process process = Process.Start(start))
        {
            // Reads all output before WaitForExit so a full pipe cannot block the child.
            Assert.Equal("hello from the new console", process.StandardOutput.ReadToEnd().Trim());
            process.WaitForExit();
        }
    }
}
