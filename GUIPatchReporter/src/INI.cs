using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// key=value settings file; keys are case-insensitive, as in Windows INI files
/// </summary>
public class INI
{
    protected string file;

    public INI(string file)
    {
        this.file = file;
    }

    /// <summary>
    /// Returns the trimmed value of the first line whose key matches. A missing file or key gives
    /// "". Lines without '=', or starting with it, are skipped.
    /// </summary>
    public string read(string key)
    {
        if (File.Exists(file))
        {
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && line.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(eq + 1).Trim();
            }
        }
        return "";
    }

    /// <summary>
    /// Rewrites the whole file each call. It replaces the first matching line or appends a new one.
    /// Any IO error yields false instead of throwing.
    /// </summary>
    public bool write(string key, string value)
    {
        try
        {
            List<string> lines = File.Exists(file) ? new List<string>(File.ReadAllLines(file)) : new List<string>();
            int index = lines.FindIndex(l => l.IndexOf('=') > 0 && l.Substring(0, l.IndexOf('=')).Trim().Equals(key, StringComparison.OrdinalIgnoreCase));
            // The value is written untrimmed, and read trims it back.
            string line = key + "=" + value;
            if (index < 0)
                lines.Add(line);
            else
                lines[index] = line;
            File.WriteAllLines(file, lines);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
