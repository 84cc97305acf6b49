/*
 * Gives the process a console for output: CallingConsole attaches to one through
 * Module1.AttachConsole, while newConsole allocates a console, wraps its standard output handle in
 * an auto-flushing code page 437 writer and redirects Console.Out to it.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Text;

class Win32Console
{
    protected StreamWriter standardOutput;

    public void CallingConsole()
    {
        Module1.AttachConsole(uint.MaxValue);
    }

    public void newConsole()
    {

        Module1.AllocConsole();
        IntPtr currentStdout = new IntPtr(Module1.GetStdHandle(4294967285u));

        System.IO.StreamWriter writer;

        writer = new StreamWriter(new FileStream(new SafeFileHandle(currentStdout, true), FileAccess.Write), Encoding.GetEncoding(437));
        standardOutput = writer;
        writer.AutoFlush = true;
        Console.SetOut(standardOutput);
        Console.Title = "New Console";
    }
}
