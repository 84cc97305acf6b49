using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

/// <summary>
/// Debian's snmpd on 127.0.0.1:161 with the HP agent stand-in (stubs/snmp/hp-agent.sh) serving
/// the Compaq MIB from a data file the tests write. The module's fallback host server1MC is
/// mapped to this machine in /etc/hosts, so that no lookup leaves it.
/// </summary>
public class SnmpAgent : IDisposable
{
    public readonly string Data;
    readonly string folder, config;

    public SnmpAgent()
    {
        folder = TestEnv.NewFolder("snmpd");
        Data = Path.Combine(folder, "hp.txt");
        // The file starts empty, so the agent serves no values until Serve is called.
        File.WriteAllText(Data, "");
        config = Path.Combine(folder, "snmpd.conf");
        string script = Path.GetFullPath(Path.Combine(TestEnv.Bin, "../../../../../stubs/snmp/hp-agent.sh"));
        File.WriteAllText(config, "rocommunity SNMP_COMMUNITY_PLACEHOLDER 127.0.0.1\npass .1.3.6.1.4.1.232 /bin/sh " + script + " " + Data + "\n");
        // Looks for server1MC as a whole field, so the line is appended only once across runs.
        if (!File.ReadAllLines("/etc/hosts").Any(l => l.Split(' ', '\t').Contains("server1MC")))
            File.AppendAllText("/etc/hosts", "127.0.0.1 server1MC\n");
        Start();
    }

    public void Start()
    {
        // Without -f, snmpd goes to the background, so this returns once it has forked. The pause
        // gives the daemon time to bind the port.
        using (Process snmpd = Process.Start("/usr/sbin/snmpd", "-C -c " + config + " -p " + folder + "/snmpd.pid -Lf " + folder + "/snmpd.log udp:127.0.0.1:161"))
            snmpd.WaitForExit();
        Thread.Sleep(300);
    }

    public void Stop()
    {
        string pid = Path.Combine(folder, "snmpd.pid");
        if (File.Exists(pid))
        {
            // The process id comes from the pid file named by -p in Start.
            using (Process snmpd = Process.GetProcessById(int.Parse(File.ReadAllText(pid).Trim())))
            {
                snmpd.Kill();
                snmpd.WaitForExit();
            }
            // Removing the pid file makes a second Stop do nothing, so Stop and Start can
            // alternate.
            File.Delete(pid);
        }
    }

    /// <summary>
    /// the agent's values, "OID type value" lines
    /// </summary>
    public void Serve(IEnumerable<string> lines)
    {
        File.WriteAllLines(Data, lines);
    }

    public void Dispose()
    {
        Stop();
    }
}
