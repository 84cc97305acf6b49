/*
 * Holds an identity record (id, serial, date, data) tied to the INI object built from the
 * constructor's path. Save writes the four fields through that object and Load reads them back.
 */
using System.IO;

public class ID
{
    INI ini;
    string file;
    public string id;
    public string date;
    public string serial;
    public string data;
    public ID(string file)
    {
        id = "";
        this.file = file;
        ini = new INI(file);
    }

    private ID()
    {
    }

    /// <summary>
    /// Every write is attempted even after an earlier one fails, and the result is true only if all
    /// four succeed.
    /// </summary>
    public bool Save()
    {
        bool ok = true;
        if (!ini.write("id", id))
        {
            ok = false;
        }
        if (!ini.write("Serial", serial))
        {
            ok = false;
        }
        if (!ini.write("date", date))
        {
            ok = false;
        }
        if (!ini.write("data", data))
        {
            ok = false;
        }
        return ok;
    }

    public bool Load()
    {
        if (File.Exists(file))
        {
            id = ini.read("id");
            serial = ini.read("serial");
            date = ini.read("date");
            data = ini.read("data");
            // A load counts only if the file exists and the serial read back is longer than three
            // characters: length 4 passes, length 3 fails.
            if (serial.Length > 3)
            {
                return true;
            }
        }
        return false;
    }
}
