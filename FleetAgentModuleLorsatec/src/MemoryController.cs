/*
 * Holds one memory controller record, a name plus condition and status codes, and converts it to
 * and from a '|'-separated line. ToString and fromString share that three-field order, and the
 * nested enums name the codes.
 */
using System;

public class MemoryController
{
    public static string PREFIX = "HP::SNMP::memCtrl=";

    public string name;
    public int condition;
    public int status;

    public MemoryController(string data)
    {
        fromString(data);
    }


    public MemoryController()
    {
        condition = 0;
        status = 0;
    }

    public override string ToString()
    {
        string seperator = "|";

        return name + seperator +
               condition + seperator +
               status;
    }

    /// <summary>
    /// Needs three parts. Example: "Board 1|2|6" gives condition 2 (Ok) and status 6
    /// (MirrorNoFaults). A shorter line returns false, and the data constructor ignores that,
    /// leaving name null.
    /// </summary>
    public bool fromString(string @string)
    {
        string[] splitted = @string.Split('|');

        if (splitted.Length >= 3)
        {
            name = splitted[0];
            condition = splitted[1].parseIntOrDefault(0);
            status = splitted[2].parseIntOrDefault(0);

            return true;
        }
        else return false;
    }

    /// <summary>
    /// Unlike the other condition enums in these records, this one stops at 3 (Degraded), so a
    /// stored 4 has no member name.
    /// </summary>
    public enum ConditionEnum : int
    {
                  Degraded  =    3, 
         Ok  =    2, 
         Other  =    1
    }

    public enum StatusEnum : int
    {
                  A3dcWithFaults  =   17, 
         A3dc  =   16, 
         LockStepWithFaults  =   15, 
         LockStep  =   14, 
         AdvancedEccWithFaults  =   13, 
         AdvancedEcc  =   12, 
         XorWithFaults  =   11, 
         XorNoFaults  =   10, 
         HotSpareWithFaults  =    9, 
         HotSpareNoFaults  =    8, 
         MirrorWithFaults  =    7, 
         MirrorNoFaults  =    6, 
         DimmEcc  =    5, 
         Degraded  =    4, 
         Protected  =    3, 
         NotProtected  =    2, 
         Other  =    1
    }
}
