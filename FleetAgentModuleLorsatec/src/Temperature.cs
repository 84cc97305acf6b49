/*
 * Holds one temperature sensor record, a name plus current reading, condition, threshold and
 * location codes, and converts it to and from a '|'-separated line. ToString and fromString share
 * the five-field order. The nested enums name the condition and location codes.
 */
using System;

public class Temperature
{
    public static string PREFIX = "HP::SNMP::Tmp=";

    public string name;
    public int currentTemperature;
    public int condition;
    public int threshhold;
    public int location;

    public Temperature(string data)
    {
        fromString(data);
    }

    public Temperature()
    {
        currentTemperature = 0;
        condition = 0;
        threshhold = 0;
        location = 0;
    }

    public override string ToString()
    {
        string seperator = "|";

        return name + seperator +
               currentTemperature + seperator +
               condition + seperator +
               threshhold + seperator +
               location;
    }

    /// <summary>
    /// Needs five parts. Example: "CPU 1|40|2|70|6" gives currentTemperature 40, condition 2 (Ok),
    /// threshhold 70 and location 6 (Cpu). Unparsable numbers become 0, and a shorter line returns
    /// false without changes.
    /// </summary>
    public bool fromString(string @string)
    {
        string[] splitted = @string.Split('|');

        if (splitted.Length >= 5)
        {
            name = splitted[0];
            currentTemperature = splitted[1].parseIntOrDefault(0);
            condition = splitted[2].parseIntOrDefault(0);
            threshhold = splitted[3].parseIntOrDefault(0);
            location = splitted[4].parseIntOrDefault(0);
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
    /// Covers 1 to 13, the same numbers as the first thirteen values of Fan.LocationEnum. It has no
    /// members for 14 to 18.
    /// </summary>
    public enum LocationEnum : int
    {
                  RemovableMedia  =    9, 
         Memory  =    7, 
         System  =    3, 
         Unknown  =    2, 
		 BridgeCard = 13,
		 Chassis = 12,
		 Ambient = 11,
		 PowerSupply = 10,
         Storage  =    8, 
         Cpu  =    6, 
         IoBoard  =    5, 
         SystemBoard  =    4, 
         Other  =    1
    }

}
