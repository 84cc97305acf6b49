using System;
using System.Data;
using System.Text;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Threading;

/// <summary>
/// A class for managing logging to GUIs . 
/// </summary>
public partial class _GUIlog: IDisposable
{
    public static int MAX_LOG_SIZE = 2 * 1024 * 1024;
    protected static _GUIlog single = null;
    public  delegate void StringDelegate(string name);
    protected delegate void VoidEvent();
    protected delegate void WriteEvent(string textmessage, Color farge, Color bakgrunn);

    public Boolean dumpEnabled = false;
    public StringDelegate EventOutMessage;
    public string LogFile;
    public string ErrorLogFile;
    public Boolean SilentLog;
    public Boolean FileLog;
    public Boolean ErrorFileLog;
    public Boolean DebugPrint;
    public Boolean ConsolePrint;
    public Color DefaultTextColor;
    public Color DefaultBackground;
    
    public string GetLastLogLine
    {
        get
        {
            return this.LastLine;
        }
    }

    public ListView listViewLog;
    public List<_LogElement> dump = new List<_LogElement>();

    public string ircFile;
    public string ircPrefix;
    public uint lineCounter = 0;
    public Color[] ColumnsBackgroundColors = { System.Drawing.Color.FromArgb(082, 082, 082),
                                               System.Drawing.Color.FromArgb(060, 060, 060),
                                               System.Drawing.Color.FromArgb(082, 082, 082) };

    public Color ColumnForeColor = System.Drawing.Color.White;

    protected Boolean enabledCustomPaint = false;
    public int WriteMaxCallCurrent = 0;

    protected System.Threading.TimerCallback timerFlushLogCB;
    protected System.Threading.Timer timerFlushLog;

    protected Thread cosoleThread;
    protected static lock_class consoleLock;
    protected List<_LogElement> consoleM_queue;
    protected Boolean rightClickLoaded = false;
    protected static lock_class fileLock;
    protected Stream stdOut;
    protected System.Text.UTF8Encoding TextEncoder;
    protected Boolean BeginInvokesQueued = false;
    private int LogLinesRotate = 800;
    private string LastLine = "";
    private Boolean reversed = false;
    private List<_LogElement> InvokeTextList = new List<_LogElement>();
    private Boolean invokationBlock = false;
    private int invokeCounter = 0;
    public int pid;
    public _GUIlog()
    {
        this.consoleM_queue = new List<_LogElement>();
        consoleLock = new lock_class();
        this.ConsolePrint = false;
        this.SilentLog = false;
        this.DebugPrint = true;
        this.FileLog = false;
        this.ErrorFileLog = false;
        fileLock = new lock_class();
        this.LogFile = Application.StartupPath + @"\" + Application.ProductName + @".log";
        this.ErrorLogFile = Application.StartupPath + @"\" + Application.ProductName + @"_Error.log";
        this.DefaultTextColor = Color.Black;
        this.DefaultBackground = Color.White;
        this.ircFile = Application.StartupPath + @"\..\windrop\socket.log";
        this.ircPrefix = Application.ProductName;

        timerFlushLogCB = TickFlushLog;
        timerFlushLog = new System.Threading.Timer(timerFlushLogCB, null, 0, 30000);
    }
    #region Disposable stuff
    protected virtual void Dispose(Boolean disposing)
    {
        /* Dispose(bool disposing) executes in two distinct scenarios.
            If disposing equals true, the method has been called directly
            or indirectly by a user's code. Managed and unmanaged resources
            can be disposed.
            If disposing equals false, the method has been called by the 
            runtime from inside the finalizer and you should not reference 
            other objects. Only unmanaged resources can be disposed. */
        if (disposing)
        {
            Disposed();
        }
        else
        {
            // Release unmanaged resources. If disposing is false, 
            // only the following code is executed.
            DisposedFinnish();
        }
    }

    public void Dispose()
    {
        Dispose(true);

        // Use SupressFinalize in case a subclass
        // of this type implements a finalizer.
        GC.SuppressFinalize(this);
    }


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

    #endregion

    public static _GUIlog getInstance()
    {
        if (_GUIlog.single == null)
        {
            single = new _GUIlog();
        }
        return single;
    }

    /// <summary>
    /// Attach a specific listview and prepare it
    /// </summary>
    /// <param name="listPoint"></param>
    public void begin(ListView listPoint)
    {
        this.listViewLog = listPoint;
        PrepareListViewLog();
    }


    public void goDark()
    {
        darkList darklist = new darkList(this.listViewLog);
        if (this.listViewLog != null)
        {
            this.listViewLog.Dispose();
        }
        this.listViewLog = darklist;
        rightClickLoaded = false;
        PrepareListViewLog();
        darklist.enableDarkGridLines();
        darklist.EnableCustomPaint();
        DefaultBackground = Color.FromArgb(037, 037, 038);
        DefaultTextColor = Color.FromArgb(218, 218, 218);
    }
    /// <summary>
    /// return the listview box that is handled by this class
    /// </summary>
    /// <returns>ListView</returns>
    public ListView getListView()
    {
        return listViewLog;
    }

    public void setReversed(Boolean reversed)
    {
        this.reversed = reversed;
    }

    /// <summary>
    /// Enables custom coloring on colums header
    /// </summary>
    public void EnableCustomPaint()
    {
        if (this.enabledCustomPaint == false)
        {
            this.listViewLog.OwnerDraw = true;
            this.listViewLog.DrawItem += new DrawListViewItemEventHandler(listView1_DrawItem);
            this.listViewLog.DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(listView1_DrawColumnHeader);
        }
        this.enabledCustomPaint = true;
    }

    /// <summary>
    /// Changes where the logfiles are placed
    /// </summary>
    /// <param name="folder"></param>
    public void enableLogFolder(String folder)
    {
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

    /// <summary>
    /// This will enable logging on a file written by your apps PID, clients drop logs in the same dir, 
    /// making it fubar'ed chicken-farm. 
    /// This is optional, do NOT call it if not needed.
    /// </summary>
    public void enablePidNaming()
    {
        int pid;
        pid = Process.GetCurrentProcess().Id;
        this.pid = pid;
        string sPid = "." + pid + ".log";
        this.LogFile = this.LogFile.Replace(".log", sPid);
        this.ErrorLogFile = this.ErrorLogFile.Replace(".log", sPid);
    }

    /// <summary>
    /// Init and enable writing to console
    /// </summary>
    public void EnableConsolePrint()
    {
        NativeMethods.AttachConsole(NativeMethods.ATTACH_PARENT_PROCESS);
        //  Attach to the next console if there was no console already assigned.
        ConsolePrint = true;
        try
        {
            System.Console.OutputEncoding = System.Text.Encoding.UTF8;
        }
        catch (Exception)
        {
        }
        this.stdOut = Console.OpenStandardOutput();
        this.TextEncoder = new System.Text.UTF8Encoding();
        cosoleThread = new Thread(new ThreadStart(backgroundThreadConsoleLog));
        cosoleThread.IsBackground = true;
        cosoleThread.Start();
    }

    /// <summary>
    /// Stops, flushes and closes console output
    /// </summary>
    public void DisableConsolePrint()
    {
        this.ConsolePrint = false;
        if (this.stdOut != null)
        {
            System.Threading.Thread.Sleep(1);
            consoleLock.waitForRelease(100);
            foreach (_LogElement element in this.consoleM_queue)
            {
                Console.ForegroundColor = element.consoleColor;
                byte[] bytes = this.TextEncoder.GetBytes(element.date + "::" + element.time + " " + element.text + "\n");
                this.stdOut.Write(bytes, 0, bytes.Length);
                Console.ResetColor();
            }
        }
        NativeMethods.FreeConsole();
    }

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

    public void write(string textmessage, System.Drawing.Color farge, System.Drawing.Color bakgrunn, Boolean forward2irc, Enum logType)
    {
        write(textmessage, farge, bakgrunn, forward2irc, logType, null);
    }

    public void write(_LogElement element)
    {
        if (element.color == System.Drawing.Color.Yellow)
        {
            if (element.backcolor == System.Drawing.Color.White)
            {
                element.backcolor = System.Drawing.Color.Blue;
            }
        }
        write(element.text, element.color, element.backcolor, false, element.logType, element.Now);
    }

    public void write(string textmessage, System.Drawing.Color farge, System.Drawing.Color bakgrunn)
    {
        write(textmessage, farge, bakgrunn, false, null, null);
    }

    public void write(string textmessage, LogType logType)
    {
        System.Drawing.Color farge = System.Drawing.Color.Gray;
        if (logType == LogType.Error)
            farge = System.Drawing.Color.Red;
        else if (logType == LogType.Success)
            farge = System.Drawing.Color.Green;
        else if (logType == LogType.Info)
            farge = System.Drawing.Color.Blue;
        else if (logType == LogType.Warning)
            farge = System.Drawing.Color.DarkOrange;
        System.Drawing.Color bgColor = this.DefaultBackground;
        write(textmessage, farge, bgColor, false, logType, null);
    }

    public void write(string textmessage, Byte[] bytes, Color color)
    {
        StringBuilder blobStr = new StringBuilder();
        for (int z = 0; z < bytes.Length; z++)
            blobStr.AppendFormat("{0:X2} ", bytes[z]);
        write(textmessage + blobStr.ToString(), color, this.DefaultBackground, false, null, null);
    }

    public void write(string textmessage, System.Drawing.Color farge, Boolean forward2irc)
    {
        Color bgColor = this.DefaultBackground;
        write(textmessage, farge, bgColor, forward2irc, null, null);
    }

    public void write(string textmessage, System.Drawing.Color farge)
    {
        Color bgColor = this.DefaultBackground;
        write(textmessage, farge, bgColor, false, null, null);
    }

    public void write(string textmessage)
    {
        Color bgColor = this.DefaultBackground;
        Color dafaultcol = this.DefaultTextColor;
        write(textmessage, dafaultcol, bgColor, false, null, null);
    }

    unsafe public void write(sbyte* textmessage, System.Drawing.Color Color)
    {
        sbyte* endTestMsg;

        String tmp = null;
        endTestMsg = textmessage;
        while (*(endTestMsg) != 0)
        {
            endTestMsg++;
        }
        if ((endTestMsg - textmessage) > 0)
        {
            for (uint i = 0; i < ((int)(endTestMsg - textmessage)); i++)
            {
                tmp += (Char)(*(textmessage + i));
            }
        }
        Color backgroundColor = this.DefaultBackground;
        write(tmp, Color, backgroundColor, false, null, null);
    }

    unsafe public void write(sbyte* textmessage)
    {
        write(textmessage, this.DefaultTextColor);
    }

    public void write(int val, System.Drawing.Color Color)
    {
        String tmp = val.ToString();
        Color backgroundColor = this.DefaultBackground;
        write(tmp, Color, backgroundColor, false, null, null);
    }

    public void write(int val)
    {
        String tmp = val.ToString();
        Color backgroundColor = this.DefaultBackground;
        Color foreground = this.DefaultTextColor;

        write(tmp, foreground, backgroundColor, false, null, null);
    }

    public void writeMultiLine(string textmessage, System.Drawing.Color foreground)
    {
        if (textmessage != null)
        {
            string[] split = textmessage.Split(new String[] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.None);
            for (int i = 0; i < split.Length; i++)
            {
                Color backgroundColor = this.DefaultBackground;
                write(split[i], foreground, backgroundColor, false, null, null);
            }
        }
    }

    public void writeMultiLine(string textmessage)
    {
        System.Drawing.Color foreground = System.Drawing.Color.Black;
        writeMultiLine(textmessage, foreground);
    }

    public Boolean writeMax(string text, int max, System.Drawing.Color farge)
    {
        int currentCounter = this.WriteMaxCallCurrent;
        if (currentCounter < max)
        {
            Color backgroundColor = this.DefaultBackground;
            write(text, farge, backgroundColor, false, null, null);
            this.WriteMaxCallCurrent += 1;
            return true;
        }
        else if (currentCounter == max)
        {
            this.write("Max loglines reached....... muting output.");
            this.WriteMaxCallCurrent += 1;
            return false;
        }
        return false;
    }

    public void errorWrite(string textMessage, Boolean critical)
    {
        if (critical)
        {
            write(textMessage, Color.Red, Color.Black, false, null, null);
        }
        else
        {
            Color backgroundColor = this.DefaultBackground;
            write(textMessage, Color.Red, backgroundColor, false, null, null);
        }
        DateTime Now = DateTime.Now; // Get local system date and time    
        String txtNow = Now.ToString("HH:mm:ss");
        String date = Now.ToString("dd/MM/yyyy");

        if (this.ErrorFileLog)
        {
            this.WriteLogFile(this.ErrorLogFile, date, txtNow, textMessage);
        }
    }

    public void errorWrite(string textMessage)
    {
        this.errorWrite(textMessage, false);
    }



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
                if (this.InvokeTextList.Count == 999)
                {
                    element.text = "Flood detected.... (muting lines)..";
                    this.InvokeTextList.Add(element);
                }
                if (this.InvokeTextList.Count < 1000)
                {
                    this.InvokeTextList.Add(element);
                }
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

    public static long GetFileSize(string file)
    {
        FileInfo info = new FileInfo(file);
        return info.Length;
    }

    public Boolean moveFile(string src, string dst)
    {
        try
        {
            if (File.Exists(src))
            {
                if (File.Exists(dst))
                {
                    File.Delete(dst);
                }
                File.Move(src, dst);
                System.Threading.Thread.Sleep(100);
            }
            else
            {
                return false;
            }
        }
        catch (Exception err)
        {
            this.write2Eventlog("Error moving file: " + err.Message, Application.ProductName, System.Diagnostics.EventLogEntryType.Error, 1, false);
            return false;
        }
        return true;
    }


    public void rotateLogFiles(string logfile, int history)
    {
        string archive = "";
        if (history > 0)
        {
            for (int counter = history - 1; counter > 0; counter--)
            {
                int lessCounter = counter - 1;
                this.moveFile(logfile + "." + lessCounter, logfile + "." + counter);
            }
            archive = logfile + ".0";
            this.moveFile(logfile, archive);
            try
            {
                FileAttributes attributes = FileAttributes.Hidden;
                File.SetAttributes(archive, attributes);
            }
            catch (Exception)
            {
            }
        }
    }

    public void WriteLogFile(string logFilePath, string date, string txtNow, string textMessage)
    {
        StreamWriter stream = null;

        fileLock.waitForRelease();
        Boolean first = false;
        try
        {
            if (File.Exists(logFilePath))
            {
                if (GetFileSize(logFilePath) > MAX_LOG_SIZE)
                {
                    first = true;
                }
            }
            else
            {
                first = true;
            }
            if (first == true)
            {
                rotateLogFiles(logFilePath, 5);
            }
            stream = new StreamWriter(logFilePath, true, System.Text.Encoding.UTF8);

            if (first == true)
            {
                stream.WriteLine("[" + date + "::" + txtNow + "] LogFile Created/Rotated, rotate at: " + System.Convert.ToString(MAX_LOG_SIZE) +" threadID: "+System.Threading.Thread.CurrentThread.ManagedThreadId);
                stream.WriteLine("-------------------------------------------------------------------------------------------");
            }

            stream.WriteLine(lineCounter + " - [" + date + "::" + txtNow + "] " + textMessage);
            stream.Close();
        }
        catch (Exception err)
        {
            this.write("Error opening log file: " + err.Message);
        }
        finally
        {
            fileLock.release();
        }
    }

    public void startDump()
    {
        this.dump = new List<_LogElement>();
        this.dumpEnabled = true;
    }

    public void stopDump()
    {
        this.dumpEnabled = false;
    }

    public Boolean SaveDump(string file)
    {
        if (this.dump != null && this.dump.Count > 0)
        {
            if (this.CreateLogDir(file))
            {
                //saving dump since debug has been enabled
                StreamWriter stream = new StreamWriter(file, false);
                foreach (_LogElement element in this.dump)
                {
                    stream.WriteLine(element.date + "::" + element.time + " " + element.text);
                }
                stream.Flush();
                stream.Close();
                return true;
            }
            else
            {
                System.Drawing.Color farge = System.Drawing.Color.Red;
                this.write("ERROR failed to create log file: " + file, farge);
            }
        }
        return false;
    }

    public void write2irc(string textmessage)
    {
        if (this.ircFile.Length > 3 && File.Exists(this.ircFile))
        {
            try
            {
                StreamWriter stream = new StreamWriter(ircFile, true);
                stream.WriteLine(this.ircPrefix + textmessage);
                stream.Flush();
                stream.Close();
            }
            catch (Exception err)
            {
                this.write("Error opening IRC log file: " + err.Message);
            }
        }
    }

    public Boolean write2Eventlog(String entry, String AppName, EventLogEntryType type, int id, Boolean verbose)
    {
        try
        {
            string log = "Application";
            if (!EventLog.SourceExists(AppName))
            {
                EventLog.CreateEventSource(AppName, log);
            }
            EventLog.WriteEntry(AppName, entry, type, id);
        }
        catch (Exception err)
        {
            if (verbose)
            {
                Color backgroundColor = System.Drawing.Color.Gray;
                Color farge = System.Drawing.Color.Red;
                String msg = "Error(write2Eventlog): " + err.Message;
                write(msg, farge, backgroundColor, false, null, null);
            }
            return false;
        }
        return true;
    }

    public Boolean write2Eventlog(String entry, string AppName, EventLogEntryType type)
    {
        return write2Eventlog(entry, AppName, type, 1, true);
    }

    public Boolean write2Eventlog(String entry, string AppName)
    {
        return write2Eventlog(entry, AppName, System.Diagnostics.EventLogEntryType.Information, 2, true);
    }

    public Boolean write2Eventlog(String entry)
    {
        String AppName = Application.ProductName;
        return write2Eventlog(entry, AppName, System.Diagnostics.EventLogEntryType.Information, 2, true);
    }

    public void ClearCustomEventLog(string log)
    {
        EventLog.Delete(log);
    }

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
    /// Prepares the listview for log output
    /// </summary>
    public void PrepareListViewLog()
    {
        if (this.listViewLog != null)
        {
            if (this.listViewLog.InvokeRequired)
            {
                this.listViewLog.Invoke(new VoidEvent(this.PrepareListViewLog));
            }
            else
            {
                int width = listViewLog.Width - 59;
                DefaultBackground = listViewLog.BackColor;
                DefaultTextColor = listViewLog.ForeColor;
                this.listViewLog.Clear();
                this.listViewLog.View = View.Details;
                this.listViewLog.GridLines = true;
                this.listViewLog.FullRowSelect = true;
                this.listViewLog.MultiSelect = true;
                configureRightClick();
                this.listViewLog.Columns.Add("Time", 55, HorizontalAlignment.Left);
                this.listViewLog.Columns.Add("Entry", width, HorizontalAlignment.Left);
                this.listViewLog.Resize += new EventHandler(View1_Resize);
                this.listViewLog.ColumnWidthChanging += new ColumnWidthChangingEventHandler(View1_ResizeColumn);
                this.listViewLog.ShowItemToolTips = true;
                this.listViewLog.DoubleClick += new EventHandler(listViewLog_DoubleClick);
            }
        }
    }

    protected Boolean CreateLogDir(string file)
    {
        int endPathEndIndex = file.LastIndexOf("\\");
        if (endPathEndIndex > file.Length)
            return false;
        String dir = file.Substring(0, endPathEndIndex);
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
            return Directory.Exists(dir);
        }
        return true;
    }

    protected void configureRightClick()
    {
        if (!this.rightClickLoaded)
        {
            ContextMenuStrip contextMenuStrip1 = new ContextMenuStrip(new System.ComponentModel.Container());
            ToolStripMenuItem copyToClipboardToolStripMenuItem = new ToolStripMenuItem();
            copyToClipboardToolStripMenuItem.Name = "copyToClipboardToolStripMenuItem";
            copyToClipboardToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            copyToClipboardToolStripMenuItem.Text = "Copy to clipboard";
            copyToClipboardToolStripMenuItem.Click += new System.EventHandler(this.copyToClipboardToolStripMenuItem_Click);
            contextMenuStrip1.Items.Add(copyToClipboardToolStripMenuItem);

            ToolStripMenuItem save2FileToolStripMenuItem = new ToolStripMenuItem();
            save2FileToolStripMenuItem.Name = "SaveLogToFileClick";
            save2FileToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            save2FileToolStripMenuItem.Text = "Save log to file...";
            save2FileToolStripMenuItem.Click += new EventHandler(this.saveListviewToFile_Click);
            contextMenuStrip1.Items.Add(save2FileToolStripMenuItem);

            ToolStripMenuItem clearListviewItemToolStripMenuItem = new ToolStripMenuItem();
            clearListviewItemToolStripMenuItem.Name = "ClearToolStripMenuItem";
            clearListviewItemToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            clearListviewItemToolStripMenuItem.Text = "Clear Log";
            clearListviewItemToolStripMenuItem.Click += new System.EventHandler(this.ClearToolStripMenuItem_Click);
            contextMenuStrip1.Items.Add(clearListviewItemToolStripMenuItem);

            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.Size = new System.Drawing.Size(170, 48);
            this.listViewLog.ContextMenuStrip = contextMenuStrip1;
            rightClickLoaded = true;
        }
    }

    protected void View1_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
    {
        Rectangle SRect = e.Bounds;

        e.Graphics.FillRectangle(Brushes.Black, SRect);

    }

    protected void listView1_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
    {

        System.Drawing.Point[] curvePoints;
        Color c1 = System.Drawing.Color.Black;
        Color c2 = System.Drawing.Color.Black;



        LinearGradientBrush myBrush;

        myBrush = new LinearGradientBrush(e.Bounds, c1, c2, 90, false);

        ColorBlend cBlend = new ColorBlend(ColumnsBackgroundColors.Length);

        for (int loop = 0; loop <= (ColumnsBackgroundColors.Length - 1); loop++)
        {
            Single cPos = ((Single)loop / (Single)(ColumnsBackgroundColors.Length - 1));
            cBlend.Positions[loop] = cPos;
        }
        cBlend.Colors = ColumnsBackgroundColors;
        myBrush.InterpolationColors = cBlend;

        // Fill free form shape using the new gradient brush
        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

        e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
        e.Graphics.FillRectangle(myBrush, e.Bounds);


        StringFormat cf = new StringFormat();
        cf.Alignment = StringAlignment.Near;
        cf.LineAlignment = StringAlignment.Center;
        SolidBrush drawBrush = new SolidBrush(this.ColumnForeColor);
        RectangleF lf = (RectangleF)e.Bounds;
        lf.X += 5;
        e.Graphics.DrawString(e.Header.Text, e.Font, drawBrush, lf, cf);


        if (e.Bounds.X > 0)
        {
            System.Drawing.Point L1 = new System.Drawing.Point(e.Bounds.X, e.Bounds.Y);
            System.Drawing.Point L2 = new System.Drawing.Point(e.Bounds.X, e.Bounds.Height);
            Pen whiteBigHalf = new Pen(System.Drawing.Color.FromArgb(50, System.Drawing.Color.White), 3);
            e.Graphics.DrawLine(whiteBigHalf, L1, L2);
            e.Graphics.DrawLine(Pens.White, L1, L2);
        }

        //graded
        SolidBrush gBrush = new SolidBrush(System.Drawing.Color.FromArgb(20, System.Drawing.Color.White));

        System.Drawing.Point p1 = new System.Drawing.Point(e.Bounds.Width + e.Bounds.X - 20, 0);

        System.Drawing.Point p2 = new System.Drawing.Point(e.Bounds.Width + e.Bounds.X + 20, -20);

        System.Drawing.Point p3 = new System.Drawing.Point(e.Bounds.X + e.Bounds.Width, e.Bounds.Height);

        System.Drawing.Point p4 = new System.Drawing.Point(e.Bounds.Width + e.Bounds.X - 20, e.Bounds.Height + 20);

        System.Drawing.Point p5 = new System.Drawing.Point(e.Bounds.Width + e.Bounds.X - 15, e.Bounds.Height / 2);
        curvePoints = new System.Drawing.Point[5] { p1, p2, p3, p4, p5 };
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        e.Graphics.FillClosedCurve(gBrush, curvePoints, FillMode.Winding, -0.4f);
    }

    protected void listView1_DrawItem(object sender, DrawListViewItemEventArgs e)
    {
        e.DrawDefault = true;
    }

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

    protected void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
    {
        if (this.listViewLog.SelectedItems.Count > 0)
        {
            ListView.SelectedListViewItemCollection selectedItems = this.listViewLog.SelectedItems;
            if (selectedItems.Count == 0)
            {
                return;
            }
            var builder = new StringBuilder();
            foreach (ListViewItem row in selectedItems)
            {
                for (int i = 0; i < row.SubItems.Count; i++)
                {
                    builder.Append(row.SubItems[i].Text);
                    if (i < row.SubItems.Count - 1)
                    {
                        builder.Append(" ");
                    }
                }
                builder.Append("\r\n");
            }
            this.CopytoClipboard(builder.ToString());
        }
    }

    protected void ClearToolStripMenuItem_Click(object sender, EventArgs e)
    {
        if (listViewLog.SelectedItems.Count > 0)
        {
            listViewLog.Items.Clear();
        }
    }

    protected void saveListviewToFile_Click(object sender, EventArgs e)
    {
        SaveFileDialog sfd = new SaveFileDialog();
        sfd.Title = "Save logvoiw output to text file";
        sfd.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
        if (sfd.ShowDialog() == DialogResult.OK)
        {
            if (File.Exists(sfd.FileName) == true)
            {
                File.Delete(sfd.FileName);
            }
            var writer = new StreamWriter(new FileStream(sfd.FileName, FileMode.OpenOrCreate, FileAccess.Write));
            StringBuilder sb = new StringBuilder();


            foreach (ListViewItem row in this.listViewLog.Items)
            {
                foreach (ListViewItem.ListViewSubItem item in row.SubItems)
                {
                    sb.Append(item.Text);
                    sb.Append(" ");
                }
                sb.Append("\r\n");
            }
            writer.Write(sb.ToString());
            writer.Close();
            this.write("Saved to file: " + sfd.FileName, this.DefaultTextColor, this.DefaultBackground);
        }
    }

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
            this.write("Error writing to clipboard: " + ex.Message, System.Drawing.Color.Red);
        }
    }

    protected void TickFlushLog(Object sender)
    {
        if (this.InvokeTextList != null && this.InvokeTextList.Count > 0)
        {
            this.writeList();
        }
    }

    protected void writeList()
    {
        if (this.listViewLog != null && this.listViewLog.InvokeRequired == true)
        {
            return;
        }
        if (this.invokationBlock == true)
        {
            return;
        }
        this.invokationBlock = true;
        this.listViewLog.BeginUpdate();
        try
        {
            int size = this.InvokeTextList.Count;
            if (size > 0)
            {
                for (int i = 0; i < size; i++)
                {
                    _LogElement element = this.InvokeTextList[i] as _LogElement;
                    if (element != null)
                    {
                        write(element.text, element.color, element.backcolor, element.forward2irc, element.logType);
                    }
                    else
                    {
                        Color red = Color.Red;
                        write("Error in invokeTextList write, index " + i + " count: " + size, red);
                    }
                }
                this.InvokeTextList.RemoveRange(0, size);
            }
        }
        catch (Exception err)
        {
            this.write("Log writeList: " + err.Message + " stack: " + err.StackTrace);
            this.InvokeTextList.Clear();
        }
        this.listViewLog.EndUpdate();
        this.BeginInvokesQueued = false;
        this.invokationBlock = false;
    }

    protected void backgroundThreadConsoleLog()
    {
        if (this.ConsolePrint == true)
        {
            do
            {
                consoleLock.waitForRelease();
                if (this.consoleM_queue.Count == 0)
                {
                    consoleLock.release();
                    System.Threading.Thread.Sleep(1);
                }
                else
                {
                    _LogElement element = this.consoleM_queue[0];
                    this.consoleM_queue.Remove(element);
                    Console.ForegroundColor = element.consoleColor;
                    byte[] bytes = this.TextEncoder.GetBytes(element.date + "::" + element.time + " " + element.text + "\n");
                    this.stdOut.Write(bytes, 0, bytes.Length);
                    Console.ResetColor();
                    consoleLock.release();
                }
            } while (this.ConsolePrint == true);
        }
    }

    protected ConsoleColor logType2ConsoleColor(LogType logType)
    {
        ConsoleColor foreground = ConsoleColor.Gray;
        if (logType == LogType.Error)
            foreground = ConsoleColor.Red;
        else if (logType == LogType.Success)
            foreground = ConsoleColor.Green;
        else if (logType == LogType.Info)
            foreground = ConsoleColor.Blue;
        else if (logType == LogType.Warning)
            foreground = ConsoleColor.Yellow;
        return foreground;
    }

    protected ConsoleColor getConsoleColor(System.Drawing.Color farge)
    {
        if (farge == System.Drawing.Color.Red)
        {
            return ConsoleColor.Red;
        }
        else if (farge == System.Drawing.Color.Blue)
        {
            return ConsoleColor.Blue;
        }
        else if (farge == System.Drawing.Color.Green)
        {
            return ConsoleColor.Green;
        }
        else if (farge == System.Drawing.Color.Yellow)
        {
            return ConsoleColor.Yellow;
        }
        else if (farge == System.Drawing.Color.Magenta)
        {
            return ConsoleColor.Magenta;
        }
        return ConsoleColor.Gray;
    }

    protected void listViewLog_DoubleClick(object sender, EventArgs e)
    {
        if (this.listViewLog.SelectedItems.Count == 0)
            return;
        try
        {
            ListViewItem row = this.listViewLog.SelectedItems[0];
            if (row.SubItems.Count == 0)
                return;
            String txt2Open = row.SubItems[1].Text.ToLowerInvariant().Trim();
            if (txt2Open.Contains("http://") || txt2Open.Contains("https://"))
            {
                int index = txt2Open.IndexOf("http");
                string url = txt2Open.Substring(index);
                index = url.IndexOf(" ");
                if (index > 0)
                {
                    url = url.Substring(0, index);
                }
                if (url.Length >= 7)
                    System.Diagnostics.Process.Start(url);
            }
        }
        catch (Exception err)
        {
            this.write("Double click error: " + err.Message, LogType.Error);
        }
    }
}
