using System;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using GUIPatchReporter;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The settings a run uses (README), pointed at folders of this test run, and the host's loader.
/// </summary>
public static class TestEnv
{
    /// <summary>
    /// Named by process id so concurrent test runs keep separate registries, event logs and
    /// folders.
    /// </summary>
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "fleetagent-tests-" + Process.GetCurrentProcess().Id);
    public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    static int counter;

    /// <summary>
    /// Runs before any member of this class is used, so the registry and event log paths are set
    /// before tests touch them.
    /// </summary>
    static TestEnv()
    {
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Root, "eventlog"));
    }

    public static string Wmi { get { return Environment.GetEnvironmentVariable("WMI_REPOSITORY"); } }

    /// <summary>
    /// empty registry, WMI repository and Application event log
    /// </summary>
    public static void Reset()
    {
        // The false argument keeps a missing key from throwing.
        foreach (string key in Registry.LocalMachine.GetSubKeyNames())
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        // A fresh folder each time, so classes written by earlier tests are gone.
        string wmi = NewFolder("wmi");
        Directory.CreateDirectory(Path.Combine(wmi, "root", "cimv2"));
        Environment.SetEnvironmentVariable("WMI_REPOSITORY", wmi);
        string eventlog = Path.Combine(Root, "eventlog");
        if (Directory.Exists(eventlog))
            Directory.Delete(eventlog, true);
        Directory.CreateDirectory(Path.Combine(eventlog, "Application"));
    }

    public static string NewFolder(string name)
    {
        // The counter is not locked; the assembly attribute above disables parallel tests. For
        // example, the first NewFolder("wmi") gives wmi-1.
        string folder = Path.Combine(Root, name + "-" + ++counter);
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// writes the instances of a WMI class, each as "Property=value" lines
    /// </summary>
    public static void WmiClass(string ns, string className, params string[] instances)
    {
        // Backslashes in the namespace become folders, e.g. root\cimv2 and Win32_X give
        // root/cimv2/Win32_X.txt.
        string folder = Path.Combine(Wmi, ns.Replace('\\', Path.DirectorySeparatorChar));
        Directory.CreateDirectory(folder);
        // A blank line separates instances, and the file ends with a newline.
        File.WriteAllText(Path.Combine(folder, className + ".txt"), string.Join("\n\n", instances) + "\n");
    }

    public static void Reg(string subKey, string name, object value)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKey))
        {
            key.SetValue(name, value);
            // Flush writes the value out before the code under test reads it.
            key.Flush();
        }
    }

    /// <summary>
    /// the folder the host's loader runs over for one plug-in (the same each run, so its assembly loads once)
    /// </summary>
    public static string PluginFolder(string plugin)
    {
        string folder = Path.Combine(Root, "plugins", plugin);
        // Copied only once, so every later call returns the same path.
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(Bin, "plugins", plugin + ".dll"), Path.Combine(folder, plugin + ".dll"));
        }
        return folder;
    }

    /// <summary>
    /// a class of the plug-in as the host loads it
    /// </summary>
    public static Type PluginType(string plugin, string name)
    {
        // Passing true makes GetType throw when the class is missing rather than return null.
        return Assembly.LoadFrom(Path.Combine(PluginFolder(plugin), plugin + ".dll")).GetType(name, true);
    }

    /// <summary>
    /// the host's loader run over the plug-in; returns what it logged
    /// </summary>
    public static string Schedule(string plugin)
    {
        _GUIlog log = new _GUIlog();
        log.startDump();
        Program.runPlugins(PluginFolder(plugin), log);
        return log.getLogDump();
    }

    /// <summary>
    /// a program file with file version info
    /// </summary>
    public static void VersionedFile(string path, string version)
    {
        CompilerParameters options = new CompilerParameters { OutputAssembly = path, GenerateExecutable = path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) };
        CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options,
            "[assembly: System.Reflection.AssemblyFileVersion(\"" + version + "\")] class P { static void Main() { } }");
        Assert.False(results.Errors.HasErrors);
    }
}
