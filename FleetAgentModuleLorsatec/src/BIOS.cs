/*
 * Holds a BIOS record of a version string and an integer condition, named by ConditionEnum, and
 * moves it into and out of one '|'-separated line through ToString and fromString.
 */
using System;

public class BIOS
{
    public static string PREFIX = "HP::SNMP::BIOS=";

    public string version;
    public int condition;

    public BIOS(string data)
    {
        fromString(data);
    }

    public BIOS()
    {
        condition = 0;
    }


    public override string ToString()
    {
        string seperator = "|";

        return version + seperator +
               condition;
    }

    /// <summary>
    /// Example: "A40|2" gives version "A40" and condition 2 (Ok). A line with fewer than two parts
    /// returns false and changes nothing.
    /// </summary>
    public bool fromString(string @string)
    {
        string[] splitted = @string.Split('|');

        if (splitted.Length >= 2)
        {
            version = splitted[0];
            condition = splitted[1].parseIntOrDefault(0);
            return true;
        }
        else return false;
    }

    public enum ConditionEnum : int
    {
                  Failed  =    4, 
         Degraded  =    3, 
         Ok  =    2, 
         Other  =    1
    }
}
