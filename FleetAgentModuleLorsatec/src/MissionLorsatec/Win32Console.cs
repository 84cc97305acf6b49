/*
 * Sends Console output to a console: CallingConsole attaches one through Module1, and newConsole
 * allocates one and routes Console.Out through a StreamWriter over its output handle.
 */
using System;
using System.IO;
using System.Text;

namespace MissionLorsatec
{
    internal class Win32Console
    {

        protected StreamWriter standardOutput;

        public void CallingConsole()
        {
            Module1.AttachConsole(uint.MaxValue);
        }

        public void newConsole()
        {
            Module1.AllocConsole();
            // The handle is wrapped with ownsHandle true, so disposing the stream or writer closes
            // it.
            var safeFileHandle = new Microsoft.Win32.SafeHandles.SafeFileHandle(
                new IntPtr(Module1.GetStdHandle(unchecked((uint)-11))), true);
            var fileStream = new FileStream(safeFileHandle, FileAccess.Write);
            Encoding encoding = Encoding.GetEncoding(437);
            StreamWriter standardOutput = new StreamWriter(fileStream, encoding);
            this.standardOutput = standardOutput;
            // AutoFlush pushes each Console.Write to the console at once instead of holding it in
            // the writer's buffer.
            standardOutput.AutoFlush = true;
            Console.SetOut(this.standardOutput);
            Console.Title = "New Console";
        }

    }
}
