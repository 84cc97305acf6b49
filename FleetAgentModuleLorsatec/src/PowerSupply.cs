/*
 * Holds one power supply record, a name, bay, presence, condition and status codes plus model and
 * serial strings, and converts it to and from a '|'-separated line. Both directions use the same
 * seven-field order. The enums name the integer codes.
 */
using System;

public class PowerSupply
{
    public static string PREFIX = "HP::SNMP::Pwr=";

    public string name;
    public int bay;
    public int present;
    public int condition;
    public int status;
    public string model;
    public string serialNumber;


    public PowerSupply(string data)
    {
        fromString(data);
    }

    public PowerSupply()
    {
        bay = 0;
        present = 0;
        condition = 0;
        status = 0;
    }

    public override string ToString()
    {
        string seperator = "|";

        return name + seperator +
               bay + seperator +
               present + seperator +
               condition + seperator +
               status + seperator +
               model + seperator +
               serialNumber;
    }

    /// <summary>
    /// Needs seven parts. Example: "PS 1|1|3|2|1|M1|S1" gives bay 1, present 3 (Present), condition
    /// 2 (Ok) and status 1 (NoError). A serial or model containing '|' would push later parts out
    /// of place.
    /// </summary>
    public bool fromString(string @string)
    {
        string[] splitted = @string.Split('|');

        if (splitted.Length >= 7)
        {
            name = splitted[0];
            bay = splitted[1].parseIntOrDefault(0);
            present = splitted[2].parseIntOrDefault(0);
            condition = splitted[3].parseIntOrDefault(0);
            status = splitted[4].parseIntOrDefault(0);
            model = splitted[5];
            serialNumber = splitted[6];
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

    public enum PresentEnum : int
    {
                  Present  =    3, 
         Absent  =    2, 
         Other  =    1
    }

    /// <summary>
    /// Here 1 means NoError and 2 means GeneralFailure, unlike the condition enums where 2 is Ok.
    /// Code testing health must use this mapping.
    /// </summary>
    public enum StatusEnum : int
    {
                  NoPowerInput  =   17, 
         CalibrationTableInvalid  =   16, 
         NvramInvalid  =   15, 
         GiveupOnStartup  =   14, 
         BrownOut  =   13, 
         OrringdiodeFailed  =   12, 
         VoltageChannelFailed  =   11, 
         RamTestFailed  =   10, 
         DacFailed  =    9, 
         VrefFailed  =    8, 
         EpromFailed  =    7, 
         InterlockOpen  =    6, 
         TempFailure  =    5, 
         FanFailure  =    4, 
         BistFailure  =    3, 
         NoError  =    1, 
         GeneralFailure  =    2
    }

}
