/*
 * Sends log text to a WinForms ListView, rolling log files, the console, an in-memory dump, an
 * append-only text file and the Windows event log, through one shared instance from getInstance.
 * Writes from other threads are queued in InvokeTextList and drained on the UI thread by
 * writeList. writeList is posted with BeginInvoke either by the queuing call or by a 500 ms
 * thread-pool timer, with BeginInvokesQueued and invokationBlock coordinating the two sides.
 * Console output goes through consoleQueue to a background thread started by EnableConsolePrint.
 * File output is appended by WriteLogFile, which rotates a file into numbered backups once it
 * passes MAX_LOG_SIZE. begin must be given a ListView before any entry can be queued for display.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Drawing2D;

public partial class _GUIlog : IDisposable
{
    /// <summary>
    /// Backing instance for getInstance; every dispose path sets it back to null, so the next
    /// getInstance call builds a new logger.
    /// </summary>
    protected static _GUIlog single = null;

    /// <summary>
    /// Set once EnableCustomPaint has attached the owner-draw handlers; while true, later calls
    /// attach nothing.
    /// </summary>
    protected bool enabledCustomPaint = false;

    /// <summary>
    /// Size in bytes above which WriteLogFile rotates a file before appending: 2097152 is 2 × 1024
    /// × 1024. It is static, so it applies to the normal and error files of every instance.
    /// </summary>
    public static int MAX_LOG_SIZE = 2097152; //2MB
    public static int logHistoryCount = 5;

    /// <summary>
    /// True while a BeginInvoke of writeList is pending; writeList clears it after draining, and
    /// the queuing methods also clear it after more than 10 further writes so that a new invoke
    /// gets posted again.
    /// </summary>
    protected bool BeginInvokesQueued = false;

    /// <summary>
    /// Opened by EnableConsolePrint; console lines are written to it as UTF-8 bytes instead of
    /// through Console.Write.
    /// </summary>
    protected Stream stdOut;
    protected UTF8Encoding TextEncoder;

    /// <summary>
    /// The callback runs TickFlushLog on a thread-pool thread, where listViewLog.InvokeRequired is
    /// true.
    /// </summary>
    protected TimerCallback timerFlushLogCB;
    protected System.Threading.Timer timerFlushLog;

    /// <summary>
    /// Static locks are shared by all instances and replaced each time the constructor runs;
    /// waitForRelease and release calls are always paired around the guarded work.
    /// </summary>
    protected static lock_class fileLock;
    protected static lock_class dumpLock;

    protected Thread consoleThread;
    protected static lock_class consoleLock;
    /// <summary>
    /// Entries waiting for the console thread; reads and removals happen while consoleLock is held.
    /// </summary>
    protected List<_LogElement> consoleQueue;

    /// <summary>
    /// Makes configureRightClick build the context menu only once per list; goDark resets it so the
    /// replacement list gets its own menu.
    /// </summary>
    protected bool rightClickLoaded = false;

    protected int pid;
    protected string LogFile;
    protected bool FileLog;
    private int LogLinesRotate;
    private string LastLine;
    private bool reversed;

    /// <summary>
    /// Entries waiting to be drawn on the UI thread; every access locks on the list itself, and the
    /// flood check keeps it near 1000 entries.
    /// </summary>
    private List<_LogElement> InvokeTextList;
    /// <summary>
    /// True while writeList is draining the queue; producers spin in 1 ms sleeps until it clears
    /// before they lock the list.
    /// </summary>
    private bool invokationBlock;

    /// <summary>
    /// Counts writes made while an invoke is already pending, so the pending flag can be reset
    /// after more than 10 of them.
    /// </summary>
    private int invokeCounter = 0;

    private bool dumpEnabled;

    //Public

    public StringDelegate EventOutMessage; //1st param text 

    public string ErrorLogFile;
    public bool SilentLog;
    public bool ErrorFileLog;
    public bool DebugPrint;
    public bool ConsolePrint;
    /// <summary>
    /// PrepareListViewLog overwrites these two colours with the list's own colours, and goDark then
    /// sets its dark values.
    /// </summary>
    public Color DefaultTextColor;
    public Color DefaultBackground;
    public ListView listViewLog;
    /// <summary>
    /// Filled by writeToDump while not null; startDump replaces it under dumpLock, and SaveDump and
    /// getLogDump read it.
    /// </summary>
    public List<_LogElement> dump;
    public string ircFile;
    public string ircPrefix;

    /// <summary>
    /// Incremented by each WriteLogFile call before the lock is taken, and shared by the normal and
    /// error files, so numbering in one file can skip values.
    /// </summary>
    public uint lineCounter;

    /// <summary>
    /// Gradient stops for the column headers, top to bottom; entry i is placed at i / (Length − 1)
    /// of the header height.
    /// </summary>
    public Color[] ColumnsBackgroundColors;

    public Color ColumnForeColor;

    /// <summary>
    /// Number of writeMax calls so far; a caller has to set it back to zero to let writeMax print
    /// again.
    /// </summary>
    public int WriteMaxCallCurrent = 0;

    public string GetLastLogLine
    {
        get { return LastLine; }
    }

    public string LogLocation
    {
        get { return LogFile; }
    }

    public bool IsLoggingToFile
    {
        get { return FileLog; }
    }

    //end props

    public _GUIlog()
    {
        dump = new List<_LogElement>();
        dumpEnabled = false;
        // These assignments replace the static locks, so a second instance swaps the locks used by
        // the first.
        dumpLock = new lock_class();

        consoleQueue = new List<_LogElement>();
        consoleLock = new lock_class();

        ConsolePrint = false;
        SilentLog = false;
        DebugPrint = false;
        FileLog = false;
        ErrorFileLog = false;
        LogLinesRotate = 800;

        fileLock = new lock_class();

        // Default paths are "<startup>\logs\<product>.log" and
        // "<startup>\logs\<product>_Error.log"; FileLog stays false until an enableFileLog
        // overload succeeds.
        string _logsPath = Application.StartupPath + @"\logs";
        LogFile = _logsPath + @"\" + Application.ProductName + ".log";
        ErrorLogFile = _logsPath + @"\" + Application.ProductName + "_Error.log";

        DefaultTextColor = Color.Black;

        DefaultBackground = Color.White;

        reversed = false;

        lineCounter = 0;

        // The default target of write2irc lies beside the startup folder; write2irc appends only
        // if this file already exists.
        ircFile = Application.StartupPath + @"\..\windrop\socket.log";
        ircPrefix = Application.ProductName;
        ColumnForeColor = Color.White;
        ColumnsBackgroundColors = new[]
        {
            Color.FromArgb(82, 82, 82), //top
            Color.FromArgb(60, 60, 60), //mid
            Color.FromArgb(82, 82, 82) //btm
        };

        enabledCustomPaint = false;

        WriteMaxCallCurrent = 0;

        InvokeTextList = new List<_LogElement>();
        invokationBlock = false;
        BeginInvokesQueued = false;
        invokeCounter = 0;

        timerFlushLogCB = new TimerCallback(TickFlushLog);
        // Due time 0 makes the first tick run right away; after that the timer fires every 500 ms
        // for the life of the object.
        timerFlushLog = new System.Threading.Timer(timerFlushLogCB, null, 0, 500);

        rightClickLoaded = false;
    }

    /// <summary>
    /// Called for Dispose(true): clears the singleton, flushes any pending console lines through
    /// DisableConsolePrint and then disposes the standard output stream.
    /// </summary>
    private void disposeManaged()
    {
        single = null;

        if (ConsolePrint)
        {
            DisableConsolePrint();
        }

        if (stdOut != null)
        {
            stdOut.Dispose();
        }
    }

    /// <summary>
    /// Runs the same steps as disposeManaged for Dispose(false).
    /// </summary>
    private void disposeUnmanaged()
    {
        single = null;

        if (ConsolePrint)
        {
            DisableConsolePrint();
        }

        if (stdOut != null)
        {
            stdOut.Dispose();
        }
    }

    /// <summary>
    /// Creates the instance on the first call and returns that same object on later calls, until a
    /// dispose path clears it.
    /// </summary>
    public static _GUIlog getInstance()
    {
        if (single == null)
        {
            single = new _GUIlog();
        }
        return single;
    }

    /// <summary>
    /// Must be called before list output is possible: writeToInvokationList returns false while
    /// listViewLog is null.
    /// </summary>
    public void begin(ListView listPoint)
    {
        listViewLog = listPoint;
        PrepareListViewLog();
    }

    /// <summary>
    /// Builds the darkList from the current list before that list is disposed, then prepares the
    /// new list as a fresh one.
    /// </summary>
    public void goDark()
    {
        darkList newList = new darkList(listViewLog);

        if (listViewLog != null)
        {
            listViewLog.Dispose();
        }

        listViewLog = newList;
        // Cleared so PrepareListViewLog attaches a context menu to the new control.
        rightClickLoaded = false;
        PrepareListViewLog();
        newList.enableDarkGridLines();
        newList.EnableCustomPaint();

        // Set after PrepareListViewLog, which copies the list's own colours into these fields; in
        // the other order the dark values would be overwritten.
        DefaultBackground = System.Drawing.Color.FromArgb(37, 37, 38);
        DefaultTextColor = System.Drawing.Color.FromArgb(218, 218, 218);
    }

    public ListView getListView()
    {
        return listViewLog;
    }

    public void setReversed(bool reversed)
    {
        this.reversed = reversed;
    }

    /// <summary>
    /// Switches the list to owner draw; listView1_DrawItem lets items draw themselves, so only the
    /// column headers get custom painting.
    /// </summary>
    public void EnableCustomPaint()
    {
        if (!enabledCustomPaint)
        {
            listViewLog.OwnerDraw = true;
            listViewLog.DrawItem += new DrawListViewItemEventHandler(
                listView1_DrawItem);
            listViewLog.DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(
                listView1_DrawColumnHeader);
        }
        enabledCustomPaint = true;
    }

    /// <summary>
    /// Replace acts on every ".log" in the path: with process id 1234, "Agent.log" becomes
    /// "Agent.1234.log" and "Agent_Error.log" becomes "Agent_Error.1234.log". The enableFileLog
    /// overloads rebuild both paths, so call this after them.
    /// </summary>
    public void enablePidNaming()
    {
        int processId = System.Diagnostics.Process.GetCurrentProcess().Id;
        pid = processId;
        string pidEnding = "." + processId + ".log";
        LogFile = LogFile.Replace(".log", pidEnding);
        ErrorLogFile = ErrorLogFile.Replace(".log", pidEnding);
    }

    public bool enableFolderLog(string folder)
    {
        return enableFileLog(folder, Application.ProductName);
    }

    /// <summary>
    /// Leaves FileLog false and the paths unchanged if the folder can't be created. A
    /// case-insensitive ".log" suffix is cut first, so prefix "Agent.LOG" in "D:\logs" gives
    /// "D:\logs\Agent.log" and "D:\logs\Agent_Error.log".
    /// </summary>
    public bool enableFileLog(string folder, string logPrefixName)
    {
        if (!createDir(folder))
        {
            FileLog = false;
            return false;
        }

        logPrefixName = logPrefixName.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase) ? logPrefixName.Substring(0, logPrefixName.Length - 4) : logPrefixName;
        LogFile = folder + "\\" + logPrefixName + ".log";
        ErrorLogFile = folder + "\\" + logPrefixName + "_Error.log";
        FileLog = true;
        return true;
    }

    /// <summary>
    /// A path ending in a separator is treated as a folder and given the product name. Otherwise
    /// slashes become backslashes and the path is split at the last one: "D:/logs/agent.log" gives
    /// folder "D:\logs" and prefix "agent.log", which is then trimmed to "agent". A bare
    /// "agent.log" goes to the startup folder.
    /// </summary>
    public bool enableFileLog(string file)
    {
        if (!file.EndsWith(@"\", StringComparison.Ordinal) && !file.EndsWith("/", StringComparison.Ordinal))
        {
            file = file.Replace("/", @"\");

            int lastSlash = file.LastIndexOf(@"\", StringComparison.Ordinal);
            if (lastSlash > 2)
            {
                string appName = file.Substring(lastSlash + 1);
                string dir = file.Substring(0, lastSlash);
                return enableFileLog(dir, appName);
            }
            return enableFileLog(Application.StartupPath, file);
        }
        return enableFileLog(file, Application.ProductName);
    }

    public bool enableFileLog()
    {
        // The trailing backslash is removed again by createDir before the folder is checked.
        return enableFileLog(Application.StartupPath + @"\" + logFolder + @"\", Application.ProductName);
    }

    public void DisableFileLog()
    {
        FileLog = false;
    }

    /// <summary>
    /// Setting OutputEncoding can throw when no console is available; the exception is ignored so
    /// console logging still starts.
    /// </summary>
    public void EnableConsolePrint()
    {
        Module1.AttachConsole(uint.MaxValue);
        ConsolePrint = true;
        try
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
        }
        catch (Exception)
        {
            // ignored
        }
        stdOut = Console.OpenStandardOutput();
        TextEncoder = new System.Text.UTF8Encoding();

        // The console writer is a background thread, so it does not keep the process alive; it
        // runs until ConsolePrint turns false.
        consoleThread = new Thread(new ThreadStart(backgroundThreadConsoleLog));
        consoleThread.IsBackground = true;
        consoleThread.Start();
    }

    public void DisableConsolePrint()
    {
        // Cleared first, so backgroundThreadConsoleLog leaves its loop after its current pass.
        ConsolePrint = false;
        if (stdOut != null)
        {
            Thread.Sleep(1);
            // After a short wait for the console thread to release the lock, entries still queued
            // are written directly, in order, with their colours.
            consoleLock.waitForRelease(100);

            foreach (_LogElement element in consoleQueue)
            {
                Console.ForegroundColor = element.consoleColor;
                byte[] info = TextEncoder.GetBytes(element.date + "::" + element.time + " " + element.text + "\n");
                stdOut.Write(info, 0, info.Length);
                Console.ResetColor();
            }
        }
        Module1.FreeConsole();
    }


    /// <summary>
    /// Shows an information box with the fixed title "Information" only for non-empty text.
    /// </summary>
    public static void msgbox(string text, int timeout)
    {
        if (text != "")
        {
            MessageBox.Show(text, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    public static void msgbox(string title, string text)
    {
        if (text != "")
        {
            MessageBox.Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    public void write(string textmessage, Color farge, Color bakgrunn, bool forward2irc, Enum logType)
    {
        write(textmessage, farge, bakgrunn, forward2irc, logType, null);
    }

    /// <summary>
    /// Yellow text on a white background is changed to yellow on blue before forwarding.
    /// forward2irc is passed as false whatever the element holds.
    /// </summary>
    public void write(_LogElement element)
    {
        if (element.color == System.Drawing.Color.Yellow && element.backcolor == System.Drawing.Color.White)
        {
            element.backcolor = System.Drawing.Color.Blue;
        }
        write(element.text, element.color, element.backcolor, false, element.logType, element.Now);
    }

    public void write(string textmessage, Color farge, Color bakgrunn)
    {
        write(textmessage, farge, bakgrunn, false, null, null);
    }

    /// <summary>
    /// The text colour comes from getColorListview; for example LogType.Warning gives DarkOrange,
    /// on the default background.
    /// </summary>
    public void write(string textmessage, LogType logType, bool forward2irc)
    {
        Color color = getColorListview(logType);
        write(textmessage, color, DefaultBackground, forward2irc, logType, null);
    }

    public void write(string textmessage, LogType logType)
    {
        Color color = getColorListview(logType);
        write(textmessage, color, DefaultBackground, false, logType, null);
    }

    /// <summary>
    /// Each byte becomes two upper-case hex digits and a space, so {0x0A, 0xFF} appends "0A FF "
    /// directly after the text.
    /// </summary>
    public void write(string textmessage, byte[] bytes, Color color)
    {
        StringBuilder sb = new StringBuilder();

        for (int x = 0; x < bytes.Length; x++)
        {
            sb.Append(string.Format("{0:X2} ", bytes[x]));
        }
        write(textmessage + sb.ToString(), color, DefaultBackground, false, null, null);
    }

    public void write(string textmessage, Color farge, bool forward2irc)
    {
        write(textmessage, farge, DefaultBackground, forward2irc, null, null);
    }

    public void write(string textmessage, Color farge)
    {
        write(textmessage, farge, DefaultBackground, false, null, null);
    }

    public void write(string textmessage)
    {
        write(textmessage, DefaultTextColor, DefaultBackground, false, null, null);
    }

    /// <summary>
    /// Scans to the terminating zero byte and casts each byte to one char, so no text encoding is
    /// applied. A string whose first byte is zero leaves stringValue null, and null is passed on as
    /// the text.
    /// </summary>
    public unsafe void write(sbyte* textmessage, Color Color)
    {
        var eol = textmessage;
        while (*eol != 0) eol++;
        string stringValue = null;
        if (eol - textmessage > 0)
        {
            uint i;
            for (i = 0; i < eol - textmessage; i++) stringValue += (char)textmessage[i];
        }
        write(stringValue, Color, DefaultBackground, false, null, null);
    }

    public unsafe void write(sbyte* textmessage)
    {
        write(textmessage, DefaultTextColor);
    }

    public void write(int val, Color Color)
    {
        write(val.ToString(), Color, DefaultBackground, false, null, null);
    }

    public void write(int val)
    {
        write(val.ToString(), DefaultTextColor, DefaultBackground, false, null, null);
    }

    /// <summary>
    /// Splits on CRLF before CR and LF, so "a\r\nb" gives two lines rather than three. Empty lines
    /// are kept, and each line is written with the colour that getColorListview would give. Null
    /// text writes nothing.
    /// </summary>
    public void writeMultiLine(string textmessage, LogType type)
    {
        if (textmessage != null)
        {
            foreach (string txt in textmessage.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
            {
                Color color = Color.Gray;
                if (type == LogType.Error)
                    color = Color.Red;
                else if (type == LogType.Success)
                    color = Color.Green;
                else if (type == LogType.Info)
                    color = Color.FromArgb(86, 156, 220);
                else if (type == LogType.Warning)
                    color = Color.DarkOrange;
                write(txt, color, DefaultBackground, false, type, null);
            }
        }
    }

    public void writeMultiLine(string textmessage)
    {
        writeMultiLine(textmessage, LogType.Normal);
    }

    /// <summary>
    /// With max = 3, the first three calls write and return true. The fourth call (call == 3)
    /// writes the muting notice, increments the counter and returns false; later calls return false
    /// without writing anything.
    /// </summary>
    public bool writeMax(string text, int max, Color farge)
    {
        int call = WriteMaxCallCurrent;
        if (call < max)
        {
            write(text, farge, DefaultBackground, false, null, null);
            WriteMaxCallCurrent++;
            return true;
        }
        if (call == max)
        {
            write("Max loglines reached....... muting output.");
            WriteMaxCallCurrent++;
        }
        return false;
    }

    /// <summary>
    /// Critical errors are drawn red on black, others red on the default background. The message is
    /// also appended to ErrorLogFile, dated dd/MM/yyyy and HH:mm:ss, when ErrorFileLog is set.
    /// </summary>
    public void errorWrite(string textMessage, bool critical)
    {
        if (critical)
        {
            write(textMessage, Color.Red, Color.Black, false, null, null);
        }
        else
        {
            write(textMessage, Color.Red, DefaultBackground, false, null, null);
        }

        DateTime theTimeNow = DateTime.Now;
        string txtNow = theTimeNow.ToString("HH:mm:ss");
        string date = theTimeNow.ToString("dd/MM/yyyy");

        if (ErrorFileLog)
        {
            WriteLogFile(ErrorLogFile, date, txtNow, textMessage);
        }
    }

    public void errorWrite(string textMessage)
    {
        errorWrite(textMessage, false);
    }

    /// <summary>
    /// Returns false when no list is attached. Otherwise the entry is queued for writeList, and the
    /// call only posts an invoke when it runs off the UI thread; entries queued on the UI thread
    /// wait for the next timer tick.
    /// </summary>
    public bool writeToInvokationList(string textmessage, Color farge, Color background, Enum logType, ValueType now)
    {
        if (listViewLog == null)
            return false;

        _LogElement element = new _LogElement();
        element.text = textmessage;
        element.color = farge;
        element.backcolor = background;
        element.logType = logType;
        element.Now = now;


        try
        {
            while (invokationBlock)
            {
                Thread.Sleep(1);
            }

            lock (InvokeTextList)
            {
                // At exactly 999 queued entries this element's text is replaced by the flood
                // notice and it is added; the <= 1000 test then adds it a second time, so the list
                // reaches 1001 and further entries are dropped until writeList drains it.
                if (InvokeTextList.Count == 999)
                {
                    element.text = "Flood detected.... (muting lines)..";
                    InvokeTextList.Add(element);
                }

                if (InvokeTextList.Count <= 1000)
                    InvokeTextList.Add(element);
            }

            // After an invoke has been posted, each later call increments the counter; the 11th
            // call clears the flag, so the call after that posts a new invoke.
            if (!BeginInvokesQueued)
            {
                if (listViewLog.InvokeRequired)
                {
                    listViewLog.BeginInvoke(new VoidEvent(writeList));
                    BeginInvokesQueued = true;
                    invokeCounter = 0;
                }
            }
            else
            {
                if (++invokeCounter > 10)
                {
                    BeginInvokesQueued = false;
                    invokeCounter = 0;
                }
            }
        }
        catch (Exception ex)
        {
            write("Error Log Invoke self: " + ex.Message + " stack: " + ex.StackTrace, LogType.Error);
            return false;
        }
        return true;
    }

    public bool writeToInvokationList(_LogElement element)
    {
        return writeToInvokationList(element.text, element.color, element.backcolor, element.logType, element.Now);
    }

    /// <summary>
    /// FileInfo.Length throws FileNotFoundException for a missing file; WriteLogFile checks
    /// File.Exists before calling this.
    /// </summary>
    public static long GetFileSize(string file)
    {
        FileInfo fileInfo = new FileInfo(file);
        return fileInfo.Length;
    }

    /// <summary>
    /// Returns false without error when the source is missing, which rotateLogFiles relies on for
    /// backups that don't exist yet. An existing destination is deleted first because File.Move
    /// fails if the target exists. Failures are reported to the Windows event log with verbose
    /// false, so a failing event log write stays silent.
    /// </summary>
    public bool moveFile(string src, string dst)
    {
        try
        {
            if (!File.Exists(src))
                return false;

            if (File.Exists(dst))
                File.Delete(dst);

            // To move a file or folder to a new location:
            File.Move(src, dst);
            Thread.Sleep(100);
            return true;
        }
        catch (Exception ex)
        {
            write2Eventlog("Error moving file: " + ex.Message, Application.ProductName, EventLogEntryType.Error, 1, false);
            return false;
        }
    }

    /// <summary>
    /// With history 5, backups shift from oldest to newest: .3→.4, .2→.3, .1→.2, .0→.1, then the
    /// live file→.0, so the old .4 is replaced. With history 1 only the live file moves to .0, and
    /// history 0 or less does nothing.
    /// </summary>
    public void rotateLogFiles(string logfile, int history)
    {
        if (history <= 0)
            return;

        int runner = history - 1;
        if (runner > 0)
        {
            do
            {
                int nextOne = runner - 1;
                moveFile(logfile + "." + nextOne, logfile + "." + runner);
                runner = nextOne;
            } while (runner > 0);
        }
        string dst = logfile + ".0";

        moveFile(logfile, dst);
        try
        {
            // Compression of the new .0 backup is best effort; any exception is ignored.
            Module1.setFileCompression(dst);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Appends one numbered, timestamped line under fileLock, rotating first when the file is
    /// missing or larger than MAX_LOG_SIZE. Rotating a missing file moves nothing, because moveFile
    /// returns false for absent sources.
    /// </summary>
    public void WriteLogFile(string logFilePath, string date, string txtNow, string textMessage)
    {
        StreamWriter sw = null;
        bool newFile = false;
        Exception ex = null;
        lineCounter++;

        fileLock.waitForRelease();
        try
        {
            if (File.Exists(logFilePath))
            {
                if (GetFileSize(logFilePath) > MAX_LOG_SIZE)
                {
                    newFile = true;
                }
            }
            else
            {
                newFile = true;
            }

            if (newFile)
                rotateLogFiles(logFilePath, logHistoryCount);

            sw = new StreamWriter(logFilePath, true, System.Text.Encoding.UTF8);
            // A new or just-rotated file starts with a header naming the rotation size and the
            // writing thread's id, followed by a dashed separator.
            if (newFile)
            {
                sw.WriteLine("[" + date + "::" + txtNow + "] LogFile Created/Rotated, rotate at: " + Convert.ToString(MAX_LOG_SIZE) + " threadID: " +
                             Thread.CurrentThread.ManagedThreadId);
                sw.WriteLine(
                    "-------------------------------------------------------------------------------------------");
            }
            sw.WriteLine(lineCounter + " - [" + date + "::" + txtNow + "] " + textMessage);
            sw.Close();
        }
        catch (Exception logExp)
        {
            ex = logExp;
            // An IO error goes to the regular write path instead of the file; the finally block
            // still closes the writer and releases the lock.
            write("Error opening log file: " + ex.Message);
        }
        finally
        {
            if (sw != null)
                sw.Close();
            fileLock.release();
        }
    }

    /// <summary>
    /// Replaces the dump list under dumpLock, so a writeToDump running at the same moment can't add
    /// to the discarded list.
    /// </summary>
    public void startDump()
    {
        dumpLock.waitForRelease();
        dump = new List<_LogElement>();
        dumpEnabled = true;
        dumpLock.release();
    }

    public void stopDump()
    {
        Application.DoEvents();
        dumpEnabled = false;
    }

    /// <summary>
    /// Pumps pending UI messages and runs a flush tick first, so queued entries get a chance to be
    /// processed before the dump is read. The file is overwritten, not appended. Returns false when
    /// the dump is empty or its folder can't be created.
    /// </summary>
    public bool SaveDump(string file)
    {
        Application.DoEvents();
        TickFlushLog(null);

        if (dump != null && dump.Count > 0)
        {
            if (CreateLogDir(file))
            {
                StreamWriter sw = new StreamWriter(file, false);
                dumpLock.waitForRelease();
                try
                {
                    foreach (_LogElement element in dump)
                    {
                        sw.WriteLine(element.date + "::" + element.time + " " + element.text);
                    }
                    sw.Flush();
                }
                finally
                {
                    dumpLock.release();
                    sw.Close();
                }
                return true;
            }
            Color red = Color.Red;
            write("ERROR failed to create log file: " + file, red);
        }
        return false;
    }

    /// <summary>
    /// Joins entries as "date::time text" separated by "\n", then drops the final "\n" when the
    /// result is longer than three characters; an empty dump gives "".
    /// </summary>
    public string getLogDump()
    {
        Application.DoEvents();
        StringBuilder textOut = new StringBuilder();
        dumpLock.waitForRelease();

        foreach (_LogElement element in dump)
        {
            textOut.Append(element.date);
            textOut.Append("::");
            textOut.Append(element.time);
            textOut.Append(" ");
            textOut.Append(element.text);
            textOut.Append("\n");
        }
        dumpLock.release();

        if (textOut.Length > 3)
        {
            int length = textOut.Length - (1);
            textOut.Length = length;
        }
        return textOut.ToString();
    }

    /// <summary>
    /// Appends only to an already existing file; the file is never created here. The prefix is
    /// joined to the text with no separator.
    /// </summary>
    public void write2irc(string textmessage)
    {
        if (ircFile.Length > 3 && File.Exists(ircFile))
        {
            try
            {
                StreamWriter sw = new StreamWriter((ircFile), true);
                sw.WriteLine(ircPrefix + textmessage);
                sw.Flush();
                sw.Close();
            }
            catch (Exception ex)
            {
                write("Error opening IRC log file: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Registers AppName as a source of the Application log if needed (this normally needs
    /// administrative rights) and writes one entry with the given id. Any exception returns false
    /// and is written to the logger only when verbose is set.
    /// </summary>
    public bool write2Eventlog(string entry, string AppName, EventLogEntryType type, int id, bool verbose)
    {
        string ApplicationLog = "Application";

        try
        {
            if (!EventLog.SourceExists(AppName))
            {
                EventLog.CreateEventSource(AppName, ApplicationLog);
            }
            EventLog.WriteEntry(AppName, entry, type, id);
            return true;
        }
        catch (Exception ex)
        {
            if (verbose)
            {
                write("Error(write2Eventlog): " + ex.Message, Color.Red, Color.Gray);
            }
            return false;
        }
    }

    public bool write2Eventlog(string entry, string AppName, EventLogEntryType type)
    {
        return write2Eventlog(entry, AppName, type, 1, true);
    }

    public bool write2Eventlog(string entry, string AppName)
    {
        return write2Eventlog(entry, AppName, EventLogEntryType.Information, 2, true);
    }

    public bool write2Eventlog(string entry)
    {
        string AppName = Application.ProductName;
        return write2Eventlog(entry, AppName, EventLogEntryType.Information, 2, true);
    }

    /// <summary>
    /// EventLog.Delete removes the whole named log, together with its sources, not just its
    /// entries.
    /// </summary>
    public void ClearCustomEventLog(string log)
    {
        System.Diagnostics.EventLog.Delete(log);
    }

    /// <summary>
    /// Does nothing if the log already exists. Otherwise an existing source with this name is
    /// deleted first, because a source can be registered to only one log.
    /// </summary>
    public void CreateCustomEventLog(string eventSource, string logName)
    {
        if (!EventLog.Exists(logName))
        {
            if (EventLog.SourceExists(eventSource))
            {
                EventLog.DeleteEventSource(eventSource);
            }
            EventLog.CreateEventSource(eventSource, logName);
        }
    }

    /// <summary>
    /// Runs itself again on the UI thread through a synchronous Invoke. Clear removes both columns
    /// and items, and the default colours are taken from the list.
    /// </summary>
    public void PrepareListViewLog()
    {
        if (listViewLog != null)
        {
            if (listViewLog.InvokeRequired)
            {
                listViewLog.Invoke(new VoidEvent(PrepareListViewLog));
            }
            else
            {
                // The Entry column fills the width left after subtracting 59, so a 400-pixel list
                // gets a 341-pixel Entry column.
                int entryWidth = listViewLog.Width - 59;

                DefaultBackground = listViewLog.BackColor;

                DefaultTextColor = listViewLog.ForeColor;

                listViewLog.Clear();
                listViewLog.View = View.Details;
                listViewLog.GridLines = true;
                listViewLog.FullRowSelect = true;
                listViewLog.MultiSelect = true;
                configureRightClick();

                listViewLog.Columns.Add("Time", 55, HorizontalAlignment.Left);
                listViewLog.Columns.Add("Entry", entryWidth, HorizontalAlignment.Left);
                listViewLog.Resize += View1_Resize;
                listViewLog.ColumnWidthChanging += View1_ResizeColumn;
                listViewLog.ShowItemToolTips = true;
                listViewLog.DoubleClick += new EventHandler(listViewLog_DoubleClick);
            }
        }
    }

    /// <summary>
    /// A name without any separator returns true and uses the current directory; "logs\run\a.txt"
    /// creates "logs\run". Exceptions are logged and return false.
    /// </summary>
    protected bool CreateLogDir(string file)
    {
        try
        {
            int lastSlash = file.LastIndexOfAny(new[] { '\\', '/' });
            if (lastSlash < 0)
                return true;
            if (lastSlash <= file.Length)
            {
                string dir = file.Substring(0, lastSlash);
                return createDir(dir);
            }
        }
        catch (Exception ex)
        {
            write("Error CreateLogDir() : " + ex.Message, LogType.Error);
        }
        return false;
    }

    /// <summary>
    /// Removes one trailing separator, then creates the folder if needed and reports whether it
    /// exists afterwards.
    /// </summary>
    protected bool createDir(string dir)
    {
        if (dir.EndsWith(@"\", StringComparison.Ordinal) || dir.EndsWith("/", StringComparison.Ordinal))
        {
            dir = dir.Substring(0, (dir.Length - 1));
        }

        try
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
                return Directory.Exists(dir);
            }
            return true;
        }
        catch (Exception ex)
        {
            write("Error createDir(): " + ex.Message, LogType.Error);
        }
        return false;
    }

    /// <summary>
    /// Attaches a menu with Copy, Save and Clear actions to the current list, once until
    /// rightClickLoaded is reset.
    /// </summary>
    protected void configureRightClick()
    {
        if (!rightClickLoaded)
        {
            ContextMenuStrip cms = new ContextMenuStrip(new Container());

            ToolStripMenuItem copyItem = new ToolStripMenuItem();
            copyItem.Name = "copyToClipboardToolStripMenuItem";
            copyItem.Size = new Size(169, 22);
            copyItem.Text = "Copy to clipboard";
            copyItem.Click += new EventHandler(copyToClipboardToolStripMenuItem_Click);
            cms.Items.Add(copyItem);

            ToolStripMenuItem saveItem = new ToolStripMenuItem();
            saveItem.Name = "SaveLogToFileClick";
            saveItem.Size = new Size(169, 22);
            saveItem.Text = "Save log to file...";
            saveItem.Click += new EventHandler(saveListviewToFile_Click);
            cms.Items.Add(saveItem);

            ToolStripMenuItem clearItem = new ToolStripMenuItem();
            clearItem.Name = "ClearToolStripMenuItem";
            clearItem.Size = new Size(169, 22);
            clearItem.Text = "Clear Log";
            clearItem.Click += new EventHandler(ClearToolStripMenuItem_Click);
            cms.Items.Add(clearItem);

            cms.Name = "contextMenuStrip1";
            cms.Size = new Size(170, 48);
            listViewLog.ContextMenuStrip = cms;

            rightClickLoaded = true;
        }
    }

    /// <summary>
    /// Fills the sub-item bounds with black and draws no text.
    /// </summary>
    protected void View1_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
    {
        Rectangle rect = e.Bounds;
        e.Graphics.FillRectangle(Brushes.Black, rect);
    }


    /// <summary>
    /// Fills the header with a vertical gradient (90 degrees) through ColumnsBackgroundColors;
    /// three colours sit at positions 0, 0.5 and 1. The header text is drawn 5 pixels in from the
    /// left edge.
    /// </summary>
    protected void listView1_DrawColumnHeader(object sender,
        DrawListViewColumnHeaderEventArgs e)
    {
        using LinearGradientBrush brush =
            new LinearGradientBrush(e.Bounds, Color.Black, Color.Black, 90.0f, false);
        ColorBlend cb = new ColorBlend(ColumnsBackgroundColors.Length);

        for (int i = 0; i <= ColumnsBackgroundColors.Length - 1; i++)
        {
            float relativeIntensity =
                (float)i / (ColumnsBackgroundColors.Length - 1);
            cb.Positions[i] = relativeIntensity;
        }
        cb.Colors = ColumnsBackgroundColors;
        brush.InterpolationColors = cb;

        e.Graphics.SmoothingMode = SmoothingMode.None;
        e.Graphics.InterpolationMode = InterpolationMode.Bilinear;
        Rectangle rect = (Rectangle)e.Bounds;
        e.Graphics.FillRectangle(brush, rect);

        using StringFormat sf = new StringFormat();
        sf.Alignment = StringAlignment.Near;
        sf.LineAlignment = StringAlignment.Center;

        using SolidBrush solidBrush = new SolidBrush(ColumnForeColor);

        Rectangle stringRect = e.Bounds;
        stringRect.X += 5;

        RectangleF rectF = stringRect;
        e.Graphics.DrawString(e.Header.Text, e.Font, solidBrush, rectF, sf);

        // Every header except the one at X = 0 gets a divider at its left edge: a wide translucent
        // white stroke under a 1-pixel white line.
        if (e.Bounds.X > 0)
        {
            Point calc1 = new Point(e.Bounds.X, e.Bounds.Y);
            Point calc2 = new Point(e.Bounds.X, e.Bounds.Height);
            using Pen pen = new Pen(Color.FromArgb(50, Color.White), 3);
            e.Graphics.DrawLine(pen, calc1, calc2);
            e.Graphics.DrawLine(Pens.White, calc1, calc2);
        }

        using SolidBrush bod = new SolidBrush(Color.FromArgb(20, 255, 255, 255));
        // These points, some outside the header bounds, outline a faint white highlight near the
        // header's right edge, filled as a closed curve with tension −0.4.
        Point[] curvePoints =
        {
            new Point(e.Bounds.X + e.Bounds.Width - 20, 0),
            new Point(e.Bounds.Width + e.Bounds.X + 20, -20),
            new Point(e.Bounds.X + e.Bounds.Width, e.Bounds.Height),
            new Point(e.Bounds.X + e.Bounds.Width - 20, e.Bounds.Height + 20),
            new Point(e.Bounds.Width + e.Bounds.X - 15, e.Bounds.Height/2)
        };

        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        e.Graphics.FillClosedCurve(bod, curvePoints, FillMode.Winding, -0.4f);
    }

    /// <summary>
    /// Items and sub-items use default drawing; only headers are custom painted.
    /// </summary>
    protected void listView1_DrawItem(object sender, DrawListViewItemEventArgs e)
    {
        e.DrawDefault = true;
    }

    /// <summary>
    /// Sizes the last column to fit its header text whenever the list is resized.
    /// </summary>
    protected void View1_Resize(object sender, EventArgs e)
    {
        if (listViewLog.Columns.Count > 1)
        {
            listViewLog.AutoResizeColumn(listViewLog.Columns.Count - 1, ColumnHeaderAutoResizeStyle.HeaderSize);
        }
    }

    protected void View1_ResizeColumn(object sender, ColumnWidthChangingEventArgs e)
    {
        listViewLog.Invalidate();
    }

    protected void View1_ResizeColumn(object sender, ColumnWidthChangedEventArgs e)
    {
        listViewLog.Invalidate();
    }

    /// <summary>
    /// Copies the selected rows as text, joining sub-items with single spaces and ending each row
    /// with CRLF.
    /// </summary>
    protected void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
    {
        if (listViewLog.SelectedItems.Count > 0)
        {
            ListView.SelectedListViewItemCollection items = listViewLog.SelectedItems;
            if (items.Count == 0)
                return;

            StringBuilder sb = new StringBuilder();

            foreach (ListViewItem item in items)
            {
                for (int x = 0; x < item.SubItems.Count; x++)
                {
                    sb.Append(item.SubItems[x].Text);
                    if (x < item.SubItems.Count - 1)
                        sb.Append(" ");
                }
                sb.Append("\r\n");
            }
            CopytoClipboard(sb.ToString());
        }
    }

    /// <summary>
    /// Clears every item, not just the selection, but only when at least one item is selected.
    /// </summary>
    protected void ClearToolStripMenuItem_Click(object sender, EventArgs e)
    {
        if (listViewLog.SelectedItems.Count > 0)
        {
            listViewLog.Items.Clear();
        }
    }

    /// <summary>
    /// Deletes any existing file first, so OpenOrCreate always starts from an empty file. Every
    /// sub-item is followed by a space and every row ends with CRLF. The saved path is then logged.
    /// </summary>
    protected void saveListviewToFile_Click(object sender, EventArgs e)
    {
        SaveFileDialog saveFileDialog1 = new SaveFileDialog();
        saveFileDialog1.Title = "Save logvoiw output to text file";
        saveFileDialog1.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";

        if (saveFileDialog1.ShowDialog() == DialogResult.OK)
        {
            if (File.Exists(saveFileDialog1.FileName))
                File.Delete(saveFileDialog1.FileName);

            StreamWriter sw = new StreamWriter(new FileStream(saveFileDialog1.FileName, FileMode.OpenOrCreate, FileAccess.Write));
            StringBuilder sb = new StringBuilder();

            foreach (ListViewItem item in listViewLog.Items)
            {
                foreach (ListViewItem.ListViewSubItem subitem in item.SubItems)
                {
                    sb.Append(subitem.Text);
                    sb.Append(" ");
                }
                sb.Append("\r\n");
            }
            sw.Write(sb.ToString());
            sw.Close();

            string saved = "Saved to file: " + saveFileDialog1.FileName;
            Color ForeColor = DefaultTextColor;
            Color BackColor = DefaultBackground;
            write(saved, ForeColor, BackColor, false, null, null);
        }
    }

    /// <summary>
    /// Empty text is skipped; true keeps the data on the clipboard after the application exits.
    /// Exceptions are logged in red.
    /// </summary>
    protected void CopytoClipboard(string text)
    {
        try
        {
            if (text.Length > 0)
            {
                Clipboard.SetDataObject(text, true);
            }
        }
        catch (Exception ex)
        {
            Color red = Color.Red;
            write("Error writing to clipboard: " + ex.Message, red);
        }
    }


    /// <summary>
    /// Runs every 500 ms on a thread-pool thread. It posts writeList when entries are waiting and
    /// no invoke is pending, which also flushes entries that were queued from the UI thread.
    /// </summary>
    protected void TickFlushLog(object sender)
    {
        if (InvokeTextList != null && InvokeTextList.Count > 0)
        {
            if (!BeginInvokesQueued)
            {
                if (listViewLog != null && listViewLog.InvokeRequired)
                {
                    listViewLog.BeginInvoke(new VoidEvent(writeList));
                    BeginInvokesQueued = true;
                }
            }
            else
            {
                Application.DoEvents();
            }
        }
    }

    protected delegate void VoidEvent();
    /// <summary>
    /// Drains the queue on the UI thread. It returns at once when called off that thread or while
    /// another drain is running. The lock applies to the whole try block, so producers wait while
    /// it runs.
    /// </summary>
    protected void writeList()
    {
        if (listViewLog != null && listViewLog.InvokeRequired)
            return;

        if (invokationBlock)
            return;

        invokationBlock = true;
        listViewLog.BeginUpdate();
        lock (InvokeTextList)
        try
        {
            // Only the entries counted at the start are drawn and removed with RemoveRange; a null
            // entry is reported with its index instead of being drawn.
            int count = InvokeTextList.Count;
            if (count > 0)
            {
                for (int index = 0; index < count; index++)
                {
                    var element = InvokeTextList[index];
                    if (element != null)
                    {
                        writeListView(element);
                    }
                    else
                    {
                        Color red = Color.Red;
                        write("Error in invokeTextList write, index " + index + " count: " + count, red);
                    }
                }
                InvokeTextList.RemoveRange(0, count);
            }
        }
        catch (Exception ex)
        {
            // After an exception the whole queue is cleared, so entries not yet drawn are lost.
            write("Log writeList: " + ex.Message + " stack: " + ex.StackTrace);
            InvokeTextList.Clear();
        }
        listViewLog.EndUpdate();

        // Both flags are reset after EndUpdate, so the next queued write or timer tick can post a
        // new drain.
        BeginInvokesQueued = false;
        invokationBlock = false;
    }

    /// <summary>
    /// A non-null logType is cast to LogType, and any other enum type throws InvalidCastException
    /// here. Without a logType the console colour is matched from the list colour by
    /// getConsoleColor.
    /// </summary>
    protected void writeConsole(string text, Color farge, Enum logType, ValueType now)
    {
        if (ConsolePrint)
        {
            ConsoleColor color;
            if (logType != null)
            {
                var tp = (LogType)logType;
                color = ConsoleColor.Gray;
                if (tp == LogType.Error)
                {
                    color = ConsoleColor.Red;
                }
                else if (tp == LogType.Success)
                {
                    color = ConsoleColor.Green;
                }
                else if (tp == LogType.Info)
                {
                    color = ConsoleColor.Blue;
                }
                else if (tp == LogType.Warning)
                {
                    color = ConsoleColor.Yellow;
                }
            }
            else
            {
                color = getConsoleColor(farge);
            }

            consolePush(text, color, now);
        }
    }

    /// <summary>
    /// Adds a copy of the line under dumpLock; a null dump skips the entry.
    /// </summary>
    protected void writeToDump(ValueType now, string textmessage, Color foreground, Color background, string timeStr, string datoStr)
    {
        if (dump != null)
        {
            _LogElement element = new _LogElement { Now = now, text = textmessage, color = foreground, backcolor = background, time = timeStr, date = datoStr };
            dumpLock.waitForRelease();
            dump.Add(element);
            dumpLock.release();
        }
    }

    /// <summary>
    /// Takes the oldest entry from consoleQueue and writes it in its colour, holding consoleLock
    /// for the whole write. When the queue is empty it releases the lock and sleeps 1 ms. The
    /// continue goes to the ConsolePrint check, so the loop ends once DisableConsolePrint clears
    /// the flag.
    /// </summary>
    protected void backgroundThreadConsoleLog()
    {
        if (ConsolePrint)
        {
            do
            {
                consoleLock.waitForRelease();

                if (consoleQueue.Count == 0)
                {
                    consoleLock.release();
                    Thread.Sleep(1);
                    continue;
                }
                _LogElement element = consoleQueue[0];
                consoleQueue.Remove(element);
                Console.ForegroundColor = element.consoleColor;
                byte[] info = TextEncoder.GetBytes(element.date + "::" + element.time + " " + element.text + "\n");
                stdOut.Write(info, 0, info.Length);
                Console.ResetColor();
                consoleLock.release();
            }
            while (ConsolePrint);
        }
    }

    /// <summary>
    /// Uses the same mapping as writeConsole: Error red, Success green, Info blue, Warning yellow,
    /// anything else gray.
    /// </summary>
    protected ConsoleColor logType2ConsoleColor(LogType logType)
    {
        ConsoleColor color = ConsoleColor.Gray;
        if (logType == LogType.Error)
        {
            color = ConsoleColor.Red;
        }
        else if (logType == LogType.Success)
        {
            color = ConsoleColor.Green;
        }
        else if (logType == LogType.Info)
        {
            color = ConsoleColor.Blue;
        }
        else if (logType == LogType.Warning)
        {
            color = ConsoleColor.Yellow;
        }
        return color;
    }

    /// <summary>
    /// Color equality also compares whether a colour is named, so Color.FromArgb(255, 0, 0) doesn't
    /// match Color.Red and gives Gray.
    /// </summary>
    protected ConsoleColor getConsoleColor(Color farge)
    {
        if (farge == Color.Red)
            return ConsoleColor.Red;

        if (farge == Color.Blue)
            return ConsoleColor.Blue;

        if (farge == Color.Green)
            return ConsoleColor.Green;

        if (farge == Color.Yellow)
            return ConsoleColor.Yellow;

        if (farge == Color.Magenta)
            return ConsoleColor.Magenta;
        return ConsoleColor.Gray;
    }

    /// <summary>
    /// List colours for each log type; Info uses RGB (86, 156, 220), and types without a match,
    /// such as Normal, get gray.
    /// </summary>
    protected Color getColorListview(LogType logType)
    {
        Color color = Color.Gray;
        if (logType == LogType.Error)
        {
            color = Color.Red;
        }
        else if (logType == LogType.Success)
        {
            color = Color.Green;
        }
        else if (logType == LogType.Info)
        {
            color = Color.FromArgb(86, 156, 220);
        }
        else if (logType == LogType.Warning)
        {
            color = Color.DarkOrange;
        }
        return color;
    }
    /// <summary>
    /// Folder name used by the parameterless enableFileLog under the startup path.
    /// </summary>
    private const string logFolder = "logs";

    /// <summary>
    /// Opens the first link in the Entry column of the first selected row. The text is lower-cased
    /// before the search, so the opened address is lower-case too. An Entry column that is missing
    /// ends in the catch and is logged.
    /// </summary>
    protected void listViewLog_DoubleClick(object sender, EventArgs e)
    {
        if (listViewLog.SelectedItems.Count != 0)
        {
            try
            {
                ListViewItem eSel = listViewLog.SelectedItems[0];
                if (eSel.SubItems.Count == 0)
                    return;

                string data = eSel.SubItems[1].Text.ToLowerInvariant().Trim();

                if (data.Contains("http://") || data.Contains("https://"))
                {
                    int indexOfHTTP = data.IndexOf("http");
                    string urlTrim = data.Substring(indexOfHTTP);
                    int spaceAfter = urlTrim.IndexOf(" ");
                    if (spaceAfter > 0)
                    {
                        urlTrim = urlTrim.Substring(0, spaceAfter);
                    }
                    if (urlTrim.Length >= 7)
                    {
                        Process.Start(urlTrim);
                    }
                }
            }
            catch (Exception ex)
            {
                write("Double click error: " + ex.Message, LogType.Error);
            }
        }
    }

    /// <summary>
    /// Both branches run the same steps: clear the singleton, flush and detach the console, and
    /// dispose the output stream.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            disposeManaged();
        }
        else
        {
            disposeUnmanaged();
        }
    }

    public delegate void StringDelegate(string name);

    protected delegate void WriteEvent(string textmessage, Color farge, Color bakgrunn);

    /// <summary>
    /// GC.SuppressFinalize tells the runtime that no finalization is needed after an explicit
    /// Dispose.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Does the same work as disposeManaged.
    /// </summary>
    private void Disposed()
    {
        single = null;
        if (this.ConsolePrint == true)
        {
            DisableConsolePrint();
        }
        if (this.stdOut != null)
        {
            this.stdOut.Dispose();
        }
    }

    /// <summary>
    /// Does the same work as disposeManaged.
    /// </summary>
    private void DisposedFinnish()
    {
        single = null;
        if (this.ConsolePrint == true)
        {
            DisableConsolePrint();
        }
        if (this.stdOut != null)
        {
            this.stdOut.Dispose();
        }
    }

    /// <summary>
    /// Changes where the logfiles are placed
    /// </summary>
    /// <param name="folder"></param>
    public void enableLogFolder(String folder)
    {
        // Only the directory of both log paths is replaced; the text from the last backslash on is
        // kept, so folder "D:\new" and "C:\x\Agent.log" give "D:\new\Agent.log". The folder should
        // have no trailing separator.
        DirectoryInfo infoLog;
        infoLog = Directory.CreateDirectory(folder);
        if (infoLog == null)
        {
            this.write("Warning can't create Log folder: " + folder);
        }
        else
        {
            //remove path
            int end = this.LogFile.LastIndexOf("\\");
            this.LogFile = folder + this.LogFile.Substring(end);
            end = this.ErrorLogFile.LastIndexOf("\\");
            this.ErrorLogFile = folder + this.ErrorLogFile.Substring(end);
        }
    }

    public void writeMultiLine(string textmessage, System.Drawing.Color foreground)
    {
        if (textmessage != null)
        {
            // Environment.NewLine is tried first, so CRLF counts as one break on Windows. Each
            // line is written in the given colour on the default background.
            string[] split = textmessage.Split(new String[] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.None);
            for (int i = 0; i < split.Length; i++)
            {
                Color backgroundColor = this.DefaultBackground;
                write(split[i], foreground, backgroundColor, false, null, null);
            }
        }
    }

    /// <summary>
    /// Queues the entry only when called off the UI thread and returns true, even if an exception
    /// was logged. It returns false on the UI thread or with no list, leaving drawing to the
    /// caller.
    /// </summary>
    public Boolean writeToListView(string textmessage, System.Drawing.Color farge, System.Drawing.Color background, Boolean forward2irc, Enum logType, ValueType now)
    {
        if (this.listViewLog != null && this.listViewLog.InvokeRequired)
        {
            _LogElement element = new _LogElement();
            element.text = textmessage;
            element.color = farge;
            element.backcolor = background;
            element.forward2irc = forward2irc;
            element.logType = logType;
            element.Now = now;
            try
            {
                while (this.invokationBlock == true)
                {
                    System.Threading.Thread.Sleep(1);
                }
                lock (this.InvokeTextList)
                {
                    // Here the < 1000 test adds the flood-notice entry once at 999, so the queue
                    // stops at 1000. forward2irc is kept on the queued element, unlike in
                    // writeToInvokationList.
                    if (this.InvokeTextList.Count == 999)
                    {
                        element.text = "Flood detected.... (muting lines)..";
                        this.InvokeTextList.Add(element);
                    }
                    if (this.InvokeTextList.Count < 1000)
                    {
                        this.InvokeTextList.Add(element);
                    }
                }
                // This method always runs off the UI thread, so the invoke is posted without
                // another InvokeRequired check.
                if (!this.BeginInvokesQueued)
                {
                    this.listViewLog.BeginInvoke(new VoidEvent(this.writeList));
                    this.BeginInvokesQueued = true;
                    this.invokeCounter = 0;
                }
                else
                {
                    this.invokeCounter += 1;
                    if (this.invokeCounter > 10)
                    {
                        this.BeginInvokesQueued = false;
                        this.invokeCounter = 0;
                    }
                }
            }
            catch (Exception err)
            {
                this.write("Log Invoke self: " + err.Message + " stack: " + err.StackTrace);
            }
            return true;
        }
        return false;
    }

    public Boolean writeToListView(_LogElement element)
    {
        return writeToListView(element.text, element.color, element.backcolor, element.forward2irc, element.logType, element.Now);
    }
}
