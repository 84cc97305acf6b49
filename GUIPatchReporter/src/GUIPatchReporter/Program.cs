using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace GUIPatchReporter
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            _GUIlog log = _GUIlog.getInstance();
            // "/schedule" is matched ignoring case; no arguments opens the form; any other
            // arguments do nothing.
            if (args.Length > 0 && args[0].Equals("/schedule", StringComparison.OrdinalIgnoreCase))
            {
                log.EnableConsolePrint();
                // Plug-ins are read from the "plugins" folder beside the exe.
                runPlugins(Path.Combine(Application.StartupPath, "plugins"), log);
                log.DisableConsolePrint();
            }
            else if (args.Length == 0)
            {
                Application.Run(new Configuration());
            }
        }

        /// <summary>
        /// loads every plug-in DLL in folder, runs each module it holds and writes name, result and data to the log
        /// </summary>
        public static void runPlugins(string folder, _GUIlog log)
        {
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                Assembly assembly;
                Type[] types;
                try
                {
                    assembly = Assembly.LoadFrom(file);
                    types = assembly.GetTypes();
                }
                catch (Exception ex)
                {
                    // A DLL that fails to load or list its types is logged and skipped; the others
                    // still run.
                    log.write("Error loading plugin " + file + ": " + ex.Message, LogType.Error);
                    continue;
                }
                // what the plug-in writes to its own _GUIlog goes on to the host log
                Type pluginLog = assembly.GetType("_GUIlog");
                if (pluginLog != null)
                {
                    // The plug-in's _GUIlog must have a public EventOutMessage field and a static
                    // getInstance method.
                    FieldInfo outMessage = pluginLog.GetField("EventOutMessage");
                    outMessage.SetValue(pluginLog.GetMethod("getInstance").Invoke(null, null), Delegate.CreateDelegate(outMessage.FieldType, log, "write"));
                }
                foreach (Type type in types)
                {
                    // Only concrete types whose direct base is named AFleetAgentModule count; the
                    // base is matched by name, so it may come from any assembly, and deeper
                    // subclasses are not picked up.
                    if (type.IsAbstract || type.BaseType == null || type.BaseType.Name != "AFleetAgentModule")
                        continue;
                    try
                    {
                        // Needs a public parameterless constructor.
                        object module = Activator.CreateInstance(type);
                        FieldInfo logging = type.GetField("logging");
                        logging.SetValue(module, Delegate.CreateDelegate(logging.FieldType, log, "write"));
                        object result = type.GetMethod("run").Invoke(module, new object[] { false });
                        string data = (string)type.GetMethod("getData").Invoke(module, null);
                        log.write(type.Name + ": " + result
                            + ", triggerMail=" + type.GetField("triggerMail").GetValue(module)
                            + ", alwaysInclude=" + type.GetField("alwaysInclude").GetValue(module), LogType.Info);
                        if (!string.IsNullOrEmpty(data))
                            log.writeMultiLine(data.TrimEnd());
                    }
                    catch (Exception ex)
                    {
                        // Invoke wraps exceptions thrown by the module in
                        // TargetInvocationException; the inner exception gives the module's own
                        // message.
                        log.write("Error running " + type.Name + ": " + (ex.InnerException ?? ex).Message, LogType.Error);
                    }
                }
            }
        }
    }
}
