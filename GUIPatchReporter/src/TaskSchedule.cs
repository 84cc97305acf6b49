/*
 * Registers one Windows scheduled task at a time through the Microsoft.Win32.TaskScheduler
 * library. Callers set the public fields (name, executable, arguments, trigger choice) and call
 * install, which builds a definition, picks a trigger with getTrigger and registers it with
 * registerTask. The constructor queries the highest supported scheduler version, and that flag
 * chooses both the trigger type and the registration call. Failures are logged and returned as
 * false rather than thrown.
 */
using Microsoft.Win32.TaskScheduler;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
class TaskSchedule
{
    protected _GUIlog log;

    protected TaskService taskService;

    protected TaskDefinition taskDefinition;

    protected Microsoft.Win32.TaskScheduler.Task registeredTask;

    public string taskName;

    public string user;

    public string password;

    public string exeFile;

    public string arguments;

    public string description;

    public string Author;

    public bool triggerBoot;

    /// <summary>
    /// Repeat interval in minutes; it is only used when triggerBoot is false, and 0 or less gives
    /// no trigger.
    /// </summary>
    public int triggerInterval;

    /// <summary>
    /// Execution time limit in minutes; the constructor defaults it to 60.
    /// </summary>
    public int maxRunTime;

    public bool taskSchedulerVersion2;

    public bool runAsInteractive;

    public TaskSchedule()
    {
        this.log = _GUIlog.getInstance();
        this.taskService = new TaskService();
        this.password = "";
        // Defaults to the SYSTEM account with an empty password, which registerTask turns into
        // null.
        this.user = "SYSTEM";
        this.triggerBoot = false;
        this.triggerInterval = 0;
        this.maxRunTime = 60;
        this.Author = "Albetro AS";
        this.runAsInteractive = false;
        Version highestSupportedVersion = this.taskService.HighestSupportedVersion;
        this.log.write("TaskScheduler ver: " + highestSupportedVersion);
        this.taskSchedulerVersion2 = true;
        // A highest supported version with minor number 1 (for example 1.1) selects the v1 path;
        // 1.2 or 1.3 keeps the v2 path.
        if (highestSupportedVersion.Minor == 1)
        {
            this.taskSchedulerVersion2 = false;
        }
    }

    public bool remove()
    {
        bool result;
        try
        {
            // Any exception from deletion is logged and reported as false.
            this.taskService.RootFolder.DeleteTask(this.taskName, false);
            result = true;
        }
        catch (Exception ex)
        {
            this.log.write("Error deleting task: " + ex.ToString());
            result = false;
        }
        return result;
    }

    public bool install()
    {
        // A new definition per install keeps triggers and actions from an earlier install on this
        // object out of the next one.
        this.taskDefinition = this.taskService.NewTask();
        this.taskDefinition.RegistrationInfo.Description = this.description;
        this.taskDefinition.RegistrationInfo.Author = this.Author;
        TaskSettings settings = this.taskDefinition.Settings;
        TimeSpan executionTimeLimit = TimeSpan.FromMinutes((double)this.maxRunTime);
        settings.ExecutionTimeLimit = executionTimeLimit;
        this.taskDefinition.Principal.LogonType = TaskLogonType.InteractiveTokenOrPassword;
        Trigger trigger = this.getTrigger();
        bool result;
        // Null happens when triggerBoot is false and triggerInterval is not positive.
        if (trigger == null)
        {
            this.log.write("Error getting TaskSchedule trigger", LogType.Error);
            result = false;
        }
        else
        {
            ExecAction action = new ExecAction(this.exeFile, this.arguments, null);
            result = this.registerTask(trigger, action);
        }
        return result;
    }

    protected bool registerTask(Trigger trigger, ExecAction action)
    {
        this.log.write("Adding Scheduled task: " + this.taskName);
        bool result;
        try
        {
            string text = this.password;
            // An empty password is stored back as null, so the change persists on this object.
            if (text != null && text.Length == 0)
            {
                this.password = null;
            }
            if (this.taskSchedulerVersion2)
            {
                this.taskDefinition.Triggers.Add(trigger);
                this.taskDefinition.Actions.Add(action);
                this.taskDefinition.Settings.Priority = ProcessPriorityClass.Normal;
                TaskLogonType taskLogonType;
                // Interactive tasks register for the Users group with no password; otherwise the
                // user and password fields are used with Password logon.
                if (this.runAsInteractive)
                {
                    this.user = "Users";
                    this.password = null;
                    taskLogonType = TaskLogonType.Group;
                }
                else
                {
                    taskLogonType = TaskLogonType.Password;
                }
                this.registeredTask = this.taskService.RootFolder.RegisterTaskDefinition(this.taskName, this.taskDefinition, TaskCreation.CreateOrUpdate, this.user, this.password, taskLogonType, null);
            }
            else
            {
                // The v1 call passes the trigger and action directly and registers with
                // InteractiveTokenOrPassword; when runAsInteractive is set, user still becomes
                // Users with no password.
                TaskLogonType taskLogonType2;
                if (this.runAsInteractive)
                {
                    this.user = "Users";
                    this.password = null;
                    taskLogonType2 = TaskLogonType.InteractiveTokenOrPassword;
                }
                else
                {
                    taskLogonType2 = TaskLogonType.InteractiveTokenOrPassword;
                }
                this.registeredTask = this.taskService.AddTask(this.taskName, trigger, action, this.user, this.password, TaskLogonType.InteractiveTokenOrPassword, this.description);
            }
            result = true;
        }
        catch (COMException ex)
        {
            string message = "ERROR: TaskSchedule COMException: " + ex.ToString();
            this.log.write(message, LogType.Error);
            result = false;
        }
        catch (NotV2SupportedException ex)
        {
            string message = "ERROR: TaskSchedule NotV2 exception: " + ex.ToString();
            this.log.write(message, LogType.Error);
            result = false;
        }
        catch (NotV1SupportedException ex)
        {
            string message = "ERROR: TaskSchedule NotV1 exception: " + ex.ToString();
            this.log.write(message, LogType.Error);
            result = false;
        }
        catch (Exception ex)
        {
            string message = "ERROR: TaskSchedule Exception: " + ex.ToString();
            this.log.write(message, LogType.Error);
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Example with triggerInterval 60: v2 gives a one-time trigger starting a minute from now that
    /// repeats every 60 minutes. v1 gives a daily trigger that repeats every 60 minutes for 24
    /// hours, so the repeats cover each whole day.
    /// </summary>
    protected Trigger getTrigger()
    {
        Trigger result;
        if (this.triggerBoot)
        {
            result = new BootTrigger();
        }
        else
        {
            int interval = this.triggerInterval;
            if (interval > 0 && this.taskSchedulerVersion2)
            {
                TimeTrigger timeTrigger = new TimeTrigger();
                // The first run falls one minute after registration.
                timeTrigger.StartBoundary = DateTime.Now.AddMinutes(1.0);
                timeTrigger.Repetition.Interval = TimeSpan.FromMinutes((double)this.triggerInterval);
                result = timeTrigger;
            }
            else
            {
                if (interval > 0 && !this.taskSchedulerVersion2)
                {
                    DailyTrigger dailyTrigger = new DailyTrigger(1);
                    dailyTrigger.StartBoundary = DateTime.Now.AddMinutes(1.0);
                    dailyTrigger.Repetition.Interval = TimeSpan.FromMinutes((double)this.triggerInterval);
                    dailyTrigger.Repetition.Duration = TimeSpan.FromHours(24.0);
                    result = dailyTrigger;
                }
                else
                {
                    result = null;
                }
            }
        }
        return result;
    }
}
