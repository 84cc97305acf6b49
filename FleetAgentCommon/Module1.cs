using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

/// <summary>
/// Helpers every part calls: the console and window P/Invokes and small conversions.
/// </summary>
public static class Module1
{
    [DllImport("kernel32")]
    public static extern bool AttachConsole(uint dwProcessId);

    [DllImport("kernel32")]
    public static extern bool AllocConsole();

    [DllImport("kernel32")]
    public static extern bool FreeConsole();

    [DllImport("kernel32", EntryPoint = "GetStdHandle")]
    private static extern int getStdHandle(uint nStdHandle);

    /// <summary>
    /// kernel32 GetStdHandle, after the runtime's own standard streams are opened: under Mono a
    /// handle is only usable in a FileStream once the runtime has registered it
    /// </summary>
    public static int GetStdHandle(uint nStdHandle)
    {
        Console.OpenStandardInput();
        Console.OpenStandardOutput();
        Console.OpenStandardError();
        return getStdHandle(nStdHandle);
    }

    [DllImport("user32")]
    public static extern int GetScrollPos(int hWnd, int nBar);

    /// <summary>
    /// Values above int.MaxValue wrap to negative in the cast; uint.MaxValue becomes -1, which
    /// Thread.Sleep treats as an infinite wait.
    /// </summary>
    public static void Sleep(uint milliseconds)
    {
        Thread.Sleep((int)milliseconds);
    }

    /// <summary>
    /// hex text of a hash
    /// </summary>
    public static string hashToString(byte[] hash)
    {
        // Two uppercase hex digits per byte, e.g. { 0x0A, 0xFF } gives "0AFF". A null array
        // throws.
        StringBuilder sb = new StringBuilder(hash.Length * 2);
        foreach (byte b in hash)
        {
            sb.Append(b.ToString("X2"));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Extension form of int.TryParse under the current culture; null, empty, non-numeric or
    /// out-of-range text gives the default.
    /// </summary>
    public static int parseIntOrDefault(this string text, int @default)
    {
        int value;
        return int.TryParse(text, out value) ? value : @default;
    }

    /// <summary>
    /// NTFS compression of a (rotated) log file: compact.exe, where there is one
    /// </summary>
    public static void setFileCompression(string file)
    {
        // The path is quoted so names with spaces reach compact as one argument. The call does not
        // wait for compact to finish.
        System.Diagnostics.Process.Start("compact", "/c \"" + file + "\"")?.Dispose();
    }
}
