/*
 * Console helpers: one attaches to a console through Module1, and the other allocates a new
 * console and routes Console output to it.
 */
using System;
using System.Text;
using System.IO;

class Win32Console {

    private const uint STD_OUTPUT_HANDLE = 4294967285u;

    protected StreamWriter standardOutput;

    public Win32Console() {

    }

    public void CallingConsole() {
        Module1.AttachConsole(uint.MaxValue);
    }

    
    public void newConsole() {
        Module1.AllocConsole();
        IntPtr stdHandle = new IntPtr(Module1.GetStdHandle(STD_OUTPUT_HANDLE));
        // The SafeFileHandle owns the handle, and the writer uses code page 437 with AutoFlush so
        // each write appears at once.
        FileStream fileStream = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(stdHandle, true), FileAccess.Write);
        Encoding encoding = System.Text.Encoding.GetEncoding(437);
        standardOutput = new StreamWriter(fileStream, encoding);
        standardOutput.AutoFlush = true;
        Console.SetOut(standardOutput);
        Console.Title = "New Console";
    }
    

}
