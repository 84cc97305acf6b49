/*
 * Holds one fan record, a name plus three integer codes, and converts it to and from a
 * '|'-separated line. ToString and fromString share the field order name, presentValue, condition,
 * location. The nested enums name those codes.
 */
using System;

public class Fan
{
    public static string PREFIX = "HP::SNMP::Fan=";

    public string name;
    public int presentValue;
    public int condition;
    public int location;

    public Fan(string data)
    {
        fromString(data);
    }

    public Fan()
    {
        presentValue = 0;
        condition = 0;        
        location = 0;
    }

    public override string ToString()
    {
        string seperator = "|";

        return name + seperator +
               presentValue + seperator +
               condition + seperator +
               location;
    }

    /// <summary>
    /// Needs at least four parts. Example: "Fan 1|3|2|12" gives presentValue 3 (Present), condition
    /// 2 (Ok) and location 12 (Chassis). With three parts the method returns false and leaves the
    /// fields as they were.
    /// </summary>
    public bool fromString(string @string)
    {
        string[] splitted = @string.Split('|');

        if (splitted.Length >= 4)
        {
            name = splitted[0];
            presentValue = splitted[1].parseIntOrDefault(0);
            condition = splitted[2].parseIntOrDefault(0);
            location = splitted[3].parseIntOrDefault(0);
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

    /// <summary>
    /// Members are declared out of order but cover every value from 1 to 18. Location stays a plain
    /// int, so any other number is kept as it is.
    /// </summary>
    public enum LocationEnum : int
    {
                  RemovableMedia  =    9, 
         Memory  =    7, 
         System  =    3, 
         Unknown =    2,
         Virtual       =   18, 
         BladeSlot  =   17, 
         NetworkSlot  =   16, 
         Backplane  =   15, 
         ManagementBoard  =   14, 
		 BridgeCard	=	13,
		 Chassis = 12,
		 Ambient =        11,
		 PowerSupply    =  10,         
         Storage  =    8, 
         Cpu  =    6, 
         IoBoard  =    5, 
         SystemBoard  =    4, 
         Other  =    1
    }

    public enum PresentEnum : int
    {
                  Present  =    3, 
         Absent  =    2, 
         Other  =    1
    }
}
