/*
 * Holds one physical disk record and moves it into and out of a ten-part '|'-separated line.
 * ToString and fromString must use the same index for each field. The nested enums name the values
 * of driveType, driveRotationalSpeed and operationalStatus.
 */
using System;

public class Harddisk
{
    public static string PREFIX = "HP::SNMP::HD=";

    public string description;
    public string deviceID;
    public int driveRotationalSpeed;
    public string elementName;
    public int operationalStatus;
    public int totalPowerOnHours;
    public int driveType;
    public string serial;
    public string model;
    public int physicalSize;

    public Harddisk(string data)
    {
        fromString(data);
    }

    /// <summary>
    /// physicalSize starts at -1 here. A Harddisk built from a rejected line keeps 0 instead, and
    /// fromString passes 0 as the default for an unparsable size, so -1 shows up only on objects
    /// made by this constructor.
    /// </summary>
    public Harddisk()
    {
        driveRotationalSpeed=0;
        operationalStatus=0;
        totalPowerOnHours=0;
        physicalSize=-1;
    }

    /// <summary>
    /// serial comes before driveType, matching indexes 6 and 7 in fromString. Changing either side
    /// alone would swap the two on a round trip.
    /// </summary>
    public override string ToString()
    {
        string seperator = "|";

        return description + seperator +
               deviceID + seperator +
               driveRotationalSpeed + seperator +
               elementName + seperator +
               operationalStatus + seperator +
               totalPowerOnHours + seperator +
               serial + seperator +
			   driveType + seperator +
			   model + seperator +
			   physicalSize;
    }

    /// <summary>
    /// Requires ten parts. Example: a line whose parts 2, 4 and 7 are 4, 2 and 4 gives 15K rpm,
    /// status Ok and a SAS drive.
    /// </summary>
    public bool fromString(string @string)
    {
        string[] splitted = @string.Split('|');

        if (splitted.Length >= 10)
        {
            description = splitted[0];
            deviceID = splitted[1];
            driveRotationalSpeed = splitted[2].parseIntOrDefault(0);
            elementName = splitted[3];
            operationalStatus = splitted[4].parseIntOrDefault(0);
            totalPowerOnHours = splitted[5].parseIntOrDefault(0);
            serial = splitted[6];
			driveType = splitted[7].parseIntOrDefault(0);
			model =splitted[8];
			physicalSize = splitted[9].parseIntOrDefault(0);
            return true;
        }
        else return false;        
    }

    public enum DriveTypeEnum : int
    {
                  Sas  =    4, 
         Sata  =    3, 
         ParallelScsi  =    2, 
         Other  =    1
    }

    public enum RotationalSpeedEnum : int
    {
                  RpmSsd  =    5, 
         Rpm15K  =    4, 
         Rpm10K  =    3, 
         Rpm7200  =    2, 
         Other  =    1
    }

    public enum StatusEnum : int
    {
                  NotAuthenticated  =    9, 
         SsdWearOut  =    8, 
         EraseQueued  =    7, 
         EraseDone  =    6, 
         Erasing  =    5, 
         PredictiveFailure  =    4, 
         Failed  =    3, 
         Ok  =    2, 
         Other  =    1
    }
}
