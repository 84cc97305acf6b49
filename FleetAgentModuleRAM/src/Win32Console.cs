/*
 * Gives a Windows Forms process console output, either by attaching to an existing console or by
 * allocating a new one and routing Console writes to it.
 */
using System;
using System.IO;
using Microsoft.Win32.SafeHandles;
using System.Text;
using System.Windows.Forms;

class Win32Console
{
    protected StreamWriter standardOutput;

    public Win32Console()
    {
        
    }

    public void CallingConsole()
    {
        //attach to console if started with 'cmd /k xxx.exe'
        Module1.AttachConsole(0xFFFFFFFF);
    }

    unsafe public void newConsole()
    {
        //alloc own console
        Module1.AllocConsole();

        //get stdout and redirect 
        IntPtr hSTDOUT = new System.IntPtr(Module1.GetStdHandle((uint)(0xFFFFFFF5)));
        // The SafeFileHandle owns the handle, so disposing the stream closes the process's
        // standard output handle.
        FileStream fileUnmanagedFileStream = new FileStream(new SafeFileHandle(hSTDOUT, true), FileAccess.Write);
        Encoding encoding = System.Text.Encoding.GetEncoding(437); 
        standardOutput = new StreamWriter(fileUnmanagedFileStream, encoding);
        // AutoFlush makes every Console write appear immediately instead of waiting in the
        // writer's buffer.
        standardOutput.AutoFlush = true;
        // Console.SetOut sends all later Console writes through this code page 437 writer.
        System.Console.SetOut(standardOutput);
        System.Console.Title = "New Console";
    }

}
