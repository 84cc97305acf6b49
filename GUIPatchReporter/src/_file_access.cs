using System;
using System.IO;


class _file_access
{
    protected _GUIlog log;
    protected static _file_access singleton = null;

    protected _file_access()
    {
        log = _GUIlog.getInstance();
    }

    /// <summary>
    /// Lazily creates the shared instance on the first call and hands the same object back on every
    /// later call, so all callers share one log reference.
    /// </summary>
    public static _file_access getInstance()
    {
        if (singleton == null)
            singleton = new _file_access();

        return singleton;
    }

    #region " - Public Functions - "

    public string GetIni(string key, string file)
    {
        if (File.Exists(file))
        {
            // Appending "=" makes key "port" match only "port=..." lines and not "portal=...".
            if (!key.EndsWith("="))
                key += "=";

            StreamReader r = new StreamReader(file);
            string line;
            while(true)
            {
                line = r.ReadLine();
                if (line == null)
                {
                    r.Close();
                    break;
                }
                line = line.Trim();
                // Lines are trimmed first, so indented "#" comments are skipped too; the first
                // matching line wins.
                if(!line.StartsWith("#") && line.StartsWith(key))
                {
                    char[] splitter = { 'ÿ', '=' };
                    // The limit of 2 splits only at the first separator, so a value like "a=b"
                    // comes back whole from "key=a=b".
                    string[] k = line.Split(splitter, 2);
                    r.Close();
                    return k[1];
                }

                if(r.Peek() == -1)
                {
                    r.Close();
                    break;
                }
            }
        }
        // Both a missing file and a missing key give "", so callers cannot tell them apart.
        return "";
    }

    public string file2string(string filename)
    {
        string conf = null;
        // A missing file or a failed read leaves the result null; only the read failure is logged.
        if (File.Exists(filename))
        {
            try
            {
                // FileShare.Read lets other readers keep the file open during the read.
                StreamReader sr = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read));
                conf = sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception e)
            {
                string error = "Error reading file: " + filename +
                               " Exception: " + e.Message;
                log.write(error, LogType.Error, false);
            }

        }

        return conf;
    }

    public string getPathFromFile(string file)
    {
        file = file.Replace("/", @"\");

        if (file != null && file.Contains(@"\"))
        {
            int pos = file.LastIndexOf(@"\")+1;
            // A trailing separator gives "", e.g. "a/b/c.txt" yields "a\b\" but "a/b/" yields "".
            if (pos < file.Length)
            {
                return file.Substring(0, pos);
            }
        }
        return "";
    }

    public string StripPath(string file)
    {
        file = file.Replace("/", @"\");

        if (file.Contains(@"\"))
        {
            int pos = file.LastIndexOf(@"\");
            pos++;
            // A trailing separator returns the input unchanged, e.g. "a/b/c.txt" gives "c.txt" but
            // "a\b\" stays "a\b\".
            if (pos < file.Length)
            {
                return file.Substring(pos, file.Length - pos);
            }
        }
        return file;
    }

    public static long getFileSize(string file)
    {
        // FileInfo.Length throws when the file does not exist.
        return new FileInfo(file).Length;
    }

    #endregion " - Public Functions - "

}
