using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The core every _GUIlog member writes through.
/// </summary>
public partial class _GUIlog
{
    public void write(string textmessage, Color farge, Color bakgrunn, bool forward2irc, Enum logType, ValueType now)
    {
        // The time is taken once, so every sink below gets the same stamp.
        DateTime time = now == null ? DateTime.Now : (DateTime)now;
        string txtNow = time.ToString("HH:mm:ss");
        string date = time.ToString("dd/MM/yyyy");
        LastLine = textmessage;

        if (EventOutMessage != null)
            EventOutMessage(textmessage);
        if (dumpEnabled)
            writeToDump(time, textmessage, farge, bakgrunn, txtNow, date);
        writeConsole(textmessage, farge, logType, time);
        if (FileLog)
            WriteLogFile(LogFile, date, txtNow, textmessage);
        if (forward2irc)
            write2irc(textmessage);

        if (listViewLog != null)
        {
            // A control created on another thread must not be touched here, so the entry is queued
            // through writeToInvokationList instead.
            if (listViewLog.InvokeRequired)
                writeToInvokationList(textmessage, farge, bakgrunn, logType, time);
            else
                writeListView(new _LogElement { text = textmessage, color = farge, backcolor = bakgrunn, logType = logType, Now = time, time = txtNow, date = date });
        }
    }

    protected void writeListView(_LogElement element)
    {
        DateTime time = element.Now == null ? DateTime.Now : (DateTime)element.Now;
        ListViewItem item = new ListViewItem(element.time ?? time.ToString("HH:mm:ss"));
        item.SubItems.Add(element.text);
        item.ForeColor = element.color;
        item.BackColor = element.backcolor;

        // When reversed, the newest line is on top, so trimming removes from the bottom; otherwise
        // the oldest line at index 0 goes.
        if (reversed)
            listViewLog.Items.Insert(0, item);
        else
            listViewLog.Items.Add(item);

        while (listViewLog.Items.Count > LogLinesRotate)
            listViewLog.Items.RemoveAt(reversed ? listViewLog.Items.Count - 1 : 0);

        // Scrolling is only needed when lines are appended at the bottom.
        if (!reversed)
            item.EnsureVisible();
    }

    protected void consolePush(string text, ConsoleColor color, ValueType now)
    {
        DateTime time = now == null ? DateTime.Now : (DateTime)now;
        _LogElement element = new _LogElement { text = text, consoleColor = color, Now = time, time = time.ToString("HH:mm:ss"), date = time.ToString("dd/MM/yyyy") };
        // consoleQueue is only added to between waitForRelease and release.
        consoleLock.waitForRelease(100);
        consoleQueue.Add(element);
        consoleLock.release();
    }
}
