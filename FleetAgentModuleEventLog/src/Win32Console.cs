/*
 * Gives the process a console for output. CallingConsole attaches to the parent process's console.
 * newConsole allocates a new console and wraps the handle from GetStdHandle in a FileStream and an
 * auto-flushing StreamWriter with a fixed code page. It then sends Console output there.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32.SafeHandles;

internal class Win32Console
{
	protected StreamWriter standardOutput;
	public Win32Console() {
    }
	public void CallingConsole()
	{
		UInt32 ATTACH_PARENT = UInt32.MaxValue;
		Module1.AttachConsole(ATTACH_PARENT);	
	}
	public void newConsole()
	{
		Module1.AllocConsole();
		IntPtr intptr_stdout_handle = new IntPtr(Module1.GetStdHandle((uint.MaxValue-10)));
		SafeFileHandle safehandle_stdout_handle;
		// Because owns_handle is true, the SafeFileHandle closes the handle when it is disposed.
		bool owns_handle = true;
		safehandle_stdout_handle = new SafeFileHandle(intptr_stdout_handle, owns_handle);
		// create a FileStream in termsof the safehandle
		FileStream stream_filestream = new FileStream(safehandle_stdout_handle, FileAccess.Write);
		// Finaally create StreamWriter to write to the FileStream
		StreamWriter stream_streamwriter;
		Encoding encoding;
		encoding = Encoding.GetEncoding(437);
		stream_streamwriter = new StreamWriter(stream_filestream, encoding);
		standardOutput = stream_streamwriter;
		standardOutput.AutoFlush = true;
		Console.SetOut(standardOutput);
		Console.Title = "New Console";
	}
}
