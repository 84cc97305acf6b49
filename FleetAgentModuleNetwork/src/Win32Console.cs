/*
 * Wraps kernel32 console calls so a process can attach to its parent's console or create a new one
 * and send Console output there. newConsole allocates a console, wraps its standard output handle
 * in a FileStream and an auto-flushing StreamWriter, and installs that writer with Console.SetOut.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;


class Win32Console
{
	//stackoverflow: http://stackoverflow.com/questions/2754518/how-can-i-write-to-console-out-of-a-winforms-application
	//msdn: https://msdn.microsoft.com/en-us/library/ms683231(v=vs.85).aspx
	//csharp hints: http://www.codeguru.com/csharp/csharp/cs_network/ip_landhcpaddresses/

	//http://www.codeproject.com/Articles/264303/Simplified-Win-Console-in-Csharp


	public Win32Console()
	{

	}

	[DllImport("Kernel32")]
	public static extern bool AllocConsole();

	[DllImport("kernel32.dll")]
	public static extern bool AttachConsole(uint dwProcessId);

	[DllImport("kernel32.dll", SetLastError = true)]
	static extern int GetStdHandle(int nStdHandle);  //returns Int32

	public void CallingConsole()
	{
		// UInt32.MaxValue is the value AttachConsole takes to mean the parent process's console;
		// the returned success flag is ignored.
		AttachConsole(UInt32.MaxValue);
	}

	protected System.IO.StreamWriter standardOutput = null;

	public void newConsole()
	{
		AllocConsole();

		const int STD_OUTPUT_HANDLE = -11;
		IntPtr stdHandle = new IntPtr(GetStdHandle(STD_OUTPUT_HANDLE));
		// With ownsHandle true, the handle is closed when the wrapping stream is disposed.
		Microsoft.Win32.SafeHandles.SafeFileHandle safeHandle = new Microsoft.Win32.SafeHandles.SafeFileHandle(stdHandle, true);
		FileStream fileStream = new FileStream(safeHandle, FileAccess.Write);
		Encoding encoding = Encoding.GetEncoding(437); //437 950
		standardOutput = new StreamWriter(fileStream, encoding);
		// Each write reaches the console at once, without an explicit Flush.
		standardOutput.AutoFlush = true;
		Console.SetOut(standardOutput);
		Console.Title = "New Console";
	}
}
