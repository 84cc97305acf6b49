/*
 * Gives the process a console. CallingConsole attaches through Module1.AttachConsole, while
 * newConsole allocates one and points Console.Out at its output handle through an auto-flushing
 * code page 437 writer, so each Write appears at once.
 */
using System;
using System.IO;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

internal class Win32Console
{
    protected StreamWriter standardOutput;

    public Win32Console()
    {
    }

    public void CallingConsole()
    {
        Module1.AttachConsole(0xFFFFFFFF);
    }

    public unsafe void newConsole()
    {
        Module1.AllocConsole();
        IntPtr ptrStdOut = new IntPtr(Module1.GetStdHandle(4294967285u));
        SafeFileHandle safeFileHandle = new SafeFileHandle(ptrStdOut, true);
        FileStream fileStream = new FileStream(safeFileHandle, FileAccess.Write);
        System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(437);
        standardOutput = new StreamWriter(fileStream, encoding);
        standardOutput.AutoFlush = true;
        Console.SetOut(standardOutput);
        Console.Title = "New Console";
    }
}
