using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Debian's OpenSSH server on 127.0.0.1, on a port of its own, with an SFTP account chrooted to a
/// folder of this test run (ChrootDirectory needs a root-owned path, so it is under /var/lib).
/// </summary>
public class SftpServer : IDisposable
{
    /// <summary>
    /// The chroot folder's name carries the process id, so concurrent runs on one machine never
    /// share an account folder.
    /// </summary>
    public const string User = "fleetagent-sftp", Password = "Sftp-Test-42";
    public readonly int Port;
    public readonly string Chroot = "/var/lib/fleetagent-sftp-" + Process.GetCurrentProcess().Id;
    readonly Process sshd;

    /// <summary>
    /// Wraps the command in double quotes for sh -c, escaping embedded double quotes, and waits for
    /// it to finish. The exit code is not read.
    /// </summary>
    static void sh(string command)
    {
        using (Process process = Process.Start(new ProcessStartInfo("/bin/sh", "-c \"" + command.Replace("\"", "\\\"") + "\"") { UseShellExecute = false }))
            process.WaitForExit();
    }

    public SftpServer()
    {
        string folder = TestEnv.NewFolder("sshd");
        // Creates the account only when id cannot find it, so a second run reuses it.
        sh("id -u " + User + " >/dev/null 2>&1 || useradd -M -s /usr/sbin/nologin " + User);
        sh("echo '" + User + ":" + Password + "' | chpasswd");
        Directory.CreateDirectory(Chroot);
        Directory.CreateDirectory(Path.Combine(Chroot, "KeepUp Monitor/Monitor Vessels/setup/plugins"));
        Directory.CreateDirectory(Path.Combine(Chroot, "upload"));
        // Only the subfolders go to the account; the chroot itself stays root-owned, as
        // ChrootDirectory requires.
        sh("chown -R " + User + " '" + Chroot + "/KeepUp Monitor' '" + Chroot + "/upload' && mkdir -p /run/sshd");
        sh("ssh-keygen -q -t ed25519 -N '' -f '" + folder + "/hostkey'");

        // Port 0 lets the system pick a free port, which is released so sshd can bind it.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string config = Path.Combine(folder, "sshd_config");
        // The Match block comes last because it applies to every line after it.
        File.WriteAllText(config, "Port " + Port + "\nListenAddress 127.0.0.1\nHostKey " + folder + "/hostkey\nPidFile " + folder + "/sshd.pid\n"
            + "PasswordAuthentication yes\nKbdInteractiveAuthentication no\nUsePAM no\nSubsystem sftp internal-sftp\n"
            + "Match User " + User + "\n  ChrootDirectory " + Chroot + "\n  ForceCommand internal-sftp\n");
        sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", "-D -f " + config + " -E " + folder + "/sshd.log") { UseShellExecute = false });
        // Polls up to 100 times at 100 ms, so sshd gets about 10 seconds to accept.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", Port))
                    return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new InvalidOperationException("sshd did not start");
    }

    public void Dispose()
    {
        if (!sshd.HasExited)
            sshd.Kill();
        sshd.WaitForExit(5000);
        Directory.Delete(Chroot, true);
    }
}
