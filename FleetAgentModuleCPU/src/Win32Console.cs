/*
 * Gives a Windows Forms process console output, either by attaching through CallingConsole or by
 * allocating a new console in newConsole.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows.Forms;

internal class Win32Console
{
	public Win32Console()
	{
	}

	public void CallingConsole()
	{
		Module1.AttachConsole(uint.MaxValue);
	}

	public void newConsole()
	{
		Module1.AllocConsole();
		IntPtr intPtr = new IntPtr(Module1.GetStdHandle(4294967285u));
		// The standard handle is wrapped in an owning SafeFileHandle and a code page 437 writer
		// with AutoFlush. That writer is installed as Console.Out, so each write appears at once.
		Microsoft.Win32.SafeHandles.SafeFileHandle handle = new Microsoft.Win32.SafeHandles.SafeFileHandle(intPtr, true);
		System.IO.FileStream stream = new System.IO.FileStream(handle, System.IO.FileAccess.Write);
		System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(437);
		System.IO.StreamWriter value = new System.IO.StreamWriter(stream, encoding);
		this.standardOutput = value;
		this.standardOutput.AutoFlush = true;
		System.Console.SetOut(this.standardOutput);
		System.Console.Title = "New Console";
	}

	protected System.IO.StreamWriter standardOutput;
}
