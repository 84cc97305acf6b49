/*
 * Console helpers over kernel32. CallingConsole attaches to the parent process's console
 * (0xFFFFFFFF is ATTACH_PARENT_PROCESS). newConsole allocates a fresh console and redirects
 * Console output to its standard output handle, written in code page 437 with automatic flushing.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.IO;

class Win32Console {

	/// <summary>
	/// This is -11, the standard output selector, written as a uint.
	/// </summary>
	private const uint STD_OUTPUT_HANDLE = 0xFFFFFFF5;
	private const int MY_CODE_PAGE = 437;

	[DllImport("kernel32.dll")]
	private static extern bool AttachConsole(uint dwProcessId);

	[DllImport("kernel32.dll")]
	private static extern bool AllocConsole();

	[DllImport("kernel32.dll")]
	private static extern IntPtr GetStdHandle(uint nStdHandle);

	public void CallingConsole() {
		AttachConsole(0xFFFFFFFF);
	}

	public void newConsole() {
		AllocConsole();
		IntPtr stdHandle = GetStdHandle(STD_OUTPUT_HANDLE);
		SafeFileHandle safeFileHandle = new SafeFileHandle(stdHandle, true);
		FileStream fileStream = new FileStream(safeFileHandle, FileAccess.Write);
		Encoding encoding = System.Text.Encoding.GetEncoding(MY_CODE_PAGE);
		standardOutput = new StreamWriter(fileStream, encoding);
		standardOutput.AutoFlush = true;
		Console.SetOut(standardOutput);
		Console.Title = "New Console";
	}

	protected StreamWriter standardOutput;
}
