// Stand-in for the Windows Task Scheduler service behind Microsoft.Win32.TaskScheduler (the
// TaskScheduler package needs the Windows COM service), with only the members TaskSchedule calls.
// It keeps each registered task as <TASK_STORE>/<task name>.task, "Key=value" lines, so that
// registered tasks can be read back.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskLogonType { None = 0, Password = 1, S4U = 2, InteractiveToken = 3, Group = 4, ServiceAccount = 5, InteractiveTokenOrPassword = 6 }

    public enum TaskCreation { Create = 2, Update = 4, CreateOrUpdate = 6 }

    public class NotV1SupportedException : Exception { }

    public class NotV2SupportedException : Exception { }

    public class RepetitionPattern
    {
        public TimeSpan Interval { get; set; }
        public TimeSpan Duration { get; set; }
    }

    public abstract class Trigger
    {
        public DateTime StartBoundary { get; set; }
        public RepetitionPattern Repetition { get; } = new RepetitionPattern();

        public override string ToString()
        {
            return GetType().Name + "|" + StartBoundary.ToString("s", CultureInfo.InvariantCulture) + "|" + Repetition.Interval + "|" + Repetition.Duration;
        }
    }

    public class BootTrigger : Trigger { }

    public class TimeTrigger : Trigger { }

    public class DailyTrigger : Trigger
    {
        public DailyTrigger(short daysInterval = 1) { DaysInterval = daysInterval; }
        public short DaysInterval { get; set; }
    }

    public abstract class Action { }

    public class ExecAction : Action
    {
        public ExecAction(string path, string arguments = null, string workingDirectory = null)
        {
            Path = path;
            Arguments = arguments;
        }
        public string Path { get; set; }
        public string Arguments { get; set; }
    }

    public class RegistrationInfo
    {
        public string Description { get; set; }
        public string Author { get; set; }
    }

    public class TaskSettings
    {
        public TimeSpan ExecutionTimeLimit { get; set; }
        public ProcessPriorityClass Priority { get; set; }
    }

    public class TaskPrincipal
    {
        public TaskLogonType LogonType { get; set; }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public TaskSettings Settings { get; } = new TaskSettings();
        public TaskPrincipal Principal { get; } = new TaskPrincipal();
        public List<Trigger> Triggers { get; } = new List<Trigger>();
        public List<Action> Actions { get; } = new List<Action>();
    }

    public class Task
    {
        internal Task(string name, TaskDefinition definition)
        {
            Name = name;
            Definition = definition;
        }
        public string Name { get; }
        public TaskDefinition Definition { get; }
    }

    public class TaskFolder
    {
        internal static string Store
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("TASK_STORE") ?? "";
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public Task RegisterTaskDefinition(string path, TaskDefinition definition, TaskCreation createType, string userId, string password = null, TaskLogonType logonType = TaskLogonType.S4U, string sddl = null)
        {
            string file = System.IO.Path.Combine(Store, path + ".task");
            if (createType == TaskCreation.Create && File.Exists(file))
                throw new IOException("The task " + path + " exists");
            StringBuilder text = new StringBuilder();
            text.Append("Name=").AppendLine(path);
            text.Append("Description=").AppendLine(definition.RegistrationInfo.Description);
            text.Append("Author=").AppendLine(definition.RegistrationInfo.Author);
            text.Append("User=").AppendLine(userId);
            text.Append("LogonType=").AppendLine(logonType.ToString());
            text.Append("ExecutionTimeLimit=").AppendLine(definition.Settings.ExecutionTimeLimit.ToString());
            foreach (Trigger trigger in definition.Triggers)
                text.Append("Trigger=").AppendLine(trigger.ToString());
            foreach (ExecAction action in definition.Actions)
                text.Append("Exec=").Append(action.Path).Append(" ").AppendLine(action.Arguments);
            File.WriteAllText(file, text.ToString());
            return new Task(path, definition);
        }

        public void DeleteTask(string name, bool exceptionOnNotExists = true)
        {
            string file = System.IO.Path.Combine(Store, name + ".task");
            if (!File.Exists(file) && exceptionOnNotExists)
                throw new FileNotFoundException("The task " + name + " does not exist");
            File.Delete(file);
        }
    }

    public class TaskService : IDisposable
    {
        /// <summary>the Task Scheduler 2.0 library, as on every Windows since Vista</summary>
        public Version HighestSupportedVersion { get { return new Version(1, 6); } }

        public TaskFolder RootFolder { get; } = new TaskFolder();

        public TaskDefinition NewTask() { return new TaskDefinition(); }

        public Task AddTask(string path, Trigger trigger, Action action, string userId = null, string password = null, TaskLogonType logonType = TaskLogonType.InteractiveToken, string description = null)
        {
            TaskDefinition definition = NewTask();
            definition.RegistrationInfo.Description = description;
            definition.Triggers.Add(trigger);
            definition.Actions.Add(action);
            return RootFolder.RegisterTaskDefinition(path, definition, TaskCreation.CreateOrUpdate, userId, password, logonType);
        }

        public void Dispose() { }
    }
}
