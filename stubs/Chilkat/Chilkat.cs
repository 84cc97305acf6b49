// Stand-in for the Chilkat library (SFtp, Email), which no registry serves, with only the members
// Sftp_class, Update_xcloud_class and mailQ_class call. SFTP is handed on to SSH.NET, the .eml
// format to MimeKit. It holds no Chilkat licence: UnlockComponent always fails.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using MimeKit;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace Chilkat
{
    public class AbortCheckEventArgs : EventArgs
    {
        public bool Abort { get; set; }
    }

    public class SFtpFile
    {
        public string Filename { get; internal set; }
        public bool IsRegular { get; internal set; }
        public bool IsDirectory { get; internal set; }
        public long Size64 { get; internal set; }
    }

    public class SFtpDir
    {
        private readonly List<SFtpFile> entries;
        internal SFtpDir(List<SFtpFile> entries) { this.entries = entries; }
        public int NumFilesAndDirs { get { return entries.Count; } }
        public SFtpFile GetFileObject(int index) { return entries[index]; }
    }

    public class BinData
    {
        internal byte[] data = new byte[0];
        public byte[] GetBinary() { return data; }
    }

    /// <summary>Chilkat-style method logs: LastErrorText, LastMethodSuccess</summary>
    public abstract class ChilkatObject
    {
        public string LastErrorText { get; protected set; } = "";
        public bool LastMethodSuccess { get; protected set; }

        protected bool run(string method, Action action)
        {
            try
            {
                action();
                LastErrorText = "ChilkatLog:\r\n  " + method + ":\r\n    Success.\r\n  --" + method + "\r\n--ChilkatLog";
                return LastMethodSuccess = true;
            }
            catch (Exception ex)
            {
                return fail(method, ex.Message);
            }
        }

        protected bool fail(string method, string error)
        {
            LastErrorText = "ChilkatLog:\r\n  " + method + ":\r\n    error: " + error + "\r\n    Failed.\r\n  --" + method + "\r\n--ChilkatLog";
            return LastMethodSuccess = false;
        }
    }

    public class SFtp : ChilkatObject, IDisposable
    {
        public delegate void AbortCheckEventHandler(object sender, AbortCheckEventArgs args);

        /// <summary>raised by Chilkat every HeartbeatMs during long transfers; this stand-in has no heartbeat</summary>
        public event AbortCheckEventHandler OnAbortCheck;

        public int ConnectTimeoutMs { get; set; }
        public int IdleTimeoutMs { get; set; }

        private string host;
        private int port;
        private SftpClient client;
        private int nextHandle;
        private readonly Dictionary<string, object> handles = new Dictionary<string, object>();

        public bool IsConnected { get { return client != null && client.IsConnected; } }

        public bool UnlockComponent(string unlockCode)
        {
            return fail("UnlockComponent", "This stand-in holds no Chilkat licence: the unlock code is not accepted.");
        }

        public bool Connect(string hostname, int port)
        {
            return run("Connect", () =>
            {
                using (TcpClient tcp = new TcpClient())
                {
                    if (!tcp.ConnectAsync(hostname, port).Wait(ConnectTimeoutMs > 0 ? ConnectTimeoutMs : 30000))
                        throw new TimeoutException("Connect to " + hostname + ":" + port + " timed out");
                }
                host = hostname;
                this.port = port;
            });
        }

        public bool AuthenticatePw(string login, string password)
        {
            return run("AuthenticatePw", () =>
            {
                if (host == null)
                    throw new InvalidOperationException("Not connected");
                client = new SftpClient(host, port, login, password);
                if (ConnectTimeoutMs > 0)
                    client.ConnectionInfo.Timeout = TimeSpan.FromMilliseconds(ConnectTimeoutMs);
                if (IdleTimeoutMs > 0)
                    client.OperationTimeout = TimeSpan.FromMilliseconds(IdleTimeoutMs);
                client.Connect();
            });
        }

        public bool InitializeSftp()
        {
            return run("InitializeSftp", () => { if (!IsConnected) throw new InvalidOperationException("Not authenticated"); });
        }

        private string newHandle(object value)
        {
            string handle = (++nextHandle).ToString("X8");
            handles[handle] = value;
            return handle;
        }

        public string OpenDir(string path)
        {
            string handle = null;
            run("OpenDir", () => handle = newHandle(client.ListDirectory(path).Where(f => f.Name != "." && f.Name != "..").Select(f =>
                new SFtpFile { Filename = f.Name, IsRegular = f.IsRegularFile, IsDirectory = f.IsDirectory, Size64 = f.Length }).ToList()));
            return handle;
        }

        public SFtpDir ReadDir(string handle)
        {
            SFtpDir dir = null;
            run("ReadDir", () => dir = new SFtpDir((List<SFtpFile>)handles[handle]));
            return dir;
        }

        public string OpenFile(string remotePath, string access, string createDisposition)
        {
            string handle = null;
            FileMode mode = createDisposition == "createTruncate" ? FileMode.Create : createDisposition == "openExisting" ? FileMode.Open : FileMode.OpenOrCreate;
            FileAccess fileAccess = access == "readOnly" ? FileAccess.Read : access == "writeOnly" ? FileAccess.Write : FileAccess.ReadWrite;
            run("OpenFile", () => handle = newHandle(client.Open(remotePath, mode, fileAccess)));
            return handle;
        }

        private Stream stream(string handle) { return (Stream)handles[handle]; }

        public bool WriteFileText(string handle, string charset, string textData)
        {
            Encoding encoding = charset == "ansi" ? Encoding.Default : Encoding.GetEncoding(charset);
            return WriteFileBytes(handle, encoding.GetBytes(textData));
        }

        public bool WriteFileBytes(string handle, byte[] data)
        {
            return run("WriteFileBytes", () => stream(handle).Write(data, 0, data.Length));
        }

        public bool UploadFile(string handle, string fromLocalFilePath)
        {
            return run("UploadFile", () => { using (FileStream file = File.OpenRead(fromLocalFilePath)) file.CopyTo(stream(handle)); });
        }

        public bool CloseHandle(string handle)
        {
            return run("CloseHandle", () =>
            {
                (handles[handle] as Stream)?.Dispose();
                handles.Remove(handle);
            });
        }

        public bool DownloadBd(string remoteFilePath, BinData binData)
        {
            return run("DownloadBd", () => binData.data = client.ReadAllBytes(remoteFilePath));
        }

        public bool DownloadFileByName(string remoteFilePath, string localFilePath)
        {
            return run("DownloadFileByName", () => { using (FileStream file = File.Create(localFilePath)) client.DownloadFile(remoteFilePath, file); });
        }

        /// <summary>1 a regular file, 2 a directory, 3 a link, 4 anything else, 0 nothing there, -1 an error</summary>
        public int FileExists(string remotePath, bool followLinks)
        {
            int result = -1;
            run("FileExists", () =>
            {
                if (!client.Exists(remotePath))
                {
                    result = 0;
                    return;
                }
                SftpFileAttributes attributes = client.GetAttributes(remotePath);
                result = attributes.IsRegularFile ? 1 : attributes.IsDirectory ? 2 : attributes.IsSymbolicLink ? 3 : 4;
            });
            return result;
        }

        public bool RemoveFile(string remoteFilePath)
        {
            return run("RemoveFile", () => client.DeleteFile(remoteFilePath));
        }

        /// <summary>the stand-in keeps no accumulate buffer, cache or session log</summary>
        public void ClearAccumulateBuffer() { }
        public void ClearCache() { }
        public void ClearSessionLog() { }

        public void Disconnect()
        {
            if (IsConnected)
                client.Disconnect();
        }

        public void Dispose()
        {
            if (client != null)
                client.Dispose();
        }
    }

    public class Email : ChilkatObject
    {
        private MimeMessage message = new MimeMessage();

        public string Subject
        {
            get { return message.Subject; }
            set { message.Subject = value; }
        }

        public bool SaveEml(string emlFilePath)
        {
            return run("SaveEml", () => message.WriteTo(emlFilePath));
        }

        public bool LoadEml(string mimePath)
        {
            return run("LoadEml", () => message = MimeMessage.Load(mimePath));
        }
    }
}
