/*
 * Holds one backup job's log entry and serializes it as a BackupJoblog= line. Its times are
 * exchanged as DMTF strings through System.Management's converter.
 */
using System;
using System.Management;

internal class _BackupLog
{
    public string job
    {
        get
        {
            char[] separator = new char[]
            {'\\','.'};
            // A non-empty DirectJob wins. Otherwise 'C:\logs\x\Job.log' splits into C:, logs, x,
            // Job, log, and exactly five parts yield 'Job'.
            if (DirectJob != null && DirectJob.Length > 0)
            {
                return DirectJob;

            }
            string[] array = file.Split(separator);
            if (array.Length == 5)
            {
                return array[3];
            }
            return "";
        }
    }
    public string finishDMTF
    {
        get
        {
            return ManagementDateTimeConverter.ToDmtfDateTime(finishTime);
        }
        set
        {
            // The setter parses a DMTF string back into the DateTime field the getter formats.
            DateTime a = ManagementDateTimeConverter.ToDateTime(value);
            finishTime = a;
        }
    }
    public string startDMTF
    {
        get
        {
            return ManagementDateTimeConverter.ToDmtfDateTime(startTime);
        }
        set
        {
            DateTime a = ManagementDateTimeConverter.ToDateTime(value);
            startTime = a;
        }
    }
    public DateTime finishTime;
    public DateTime startTime;
    public string file;
    public string DirectJob;
    public bool status;
    public _BackupLog()
    {
        string a = "";
        DirectJob = a;
        file = a;
        status = true;
    }

    public string sendPipe()
    {
        // Fields appear comma-separated in the order job, finish, start, status.
        return string.Concat(new string[]
        {
            "BackupJoblog=",
            this.job,
            ",",
            this.finishDMTF,
            ",",
            this.startDMTF,
            ",",
            this.status.ToString()
        });
    }
}
