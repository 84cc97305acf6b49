/*
 * Holds one memory module record of two integer codes, three strings and a type code, and converts
 * it to and from a '|'-separated line. ToString and fromString share one fixed six-field order.
 * StatusEnum, ConditionEnum and TypeEnum name the integer values.
 */
using System;

public class MemoryModule
{
    public static string PREFIX = "HP::SNMP::memMod=";

    public int operationalStatus;
    public int condition;
    public string location;
    public string partNumber;
    public string manufacturer;
    public int type;

    public MemoryModule(string data)
    {
        fromString(data);
    }

    public MemoryModule()
    {
        operationalStatus = 0;
        condition = 0;
    }


    /// <summary>
    /// The record starts with the two integers rather than a name. fromString reads indexes 0 and 1
    /// as those integers, so both sides must change together.
    /// </summary>
    public override string ToString()
    {
        string seperator = "|";

        return operationalStatus + seperator +
               condition + seperator +
               location + seperator +
               partNumber + seperator +
               manufacturer + seperator +
               type;
    }

    /// <summary>
    /// Needs six parts. Example: "4|2|PROC 1 DIMM 3|P1|Acme|19" gives operationalStatus 4 (Good),
    /// condition 2 (Ok), location "PROC 1 DIMM 3" and type 19 (Dimmddr4). Fewer parts return false
    /// and change nothing.
    /// </summary>
    public bool fromString(string @string)
    {
        string[] splitted = @string.Split('|');

        if (splitted.Length >= 6)
        {
            operationalStatus = splitted[0].parseIntOrDefault(0);
            condition = splitted[1].parseIntOrDefault(0);
            location = splitted[2];
            partNumber = splitted[3];
            manufacturer = splitted[4];
            type = splitted[5].parseIntOrDefault(0);

            return true;
        }
        else return false;        
    }

    public enum ConditionEnum : int
    {
                  DegradedModuleIndexUnknown  =    4, 
         Degraded  =    3, 
         Ok  =    2, 
         Other  =    1
    }

    /// <summary>
    /// Members are out of order but cover every value from 1 to 13. Add (5) sits between Spare (12)
    /// and Partial (13).
    /// </summary>
    public enum StatusEnum : int
    {
                  Spare  =   12, 
         Add  =    5, 
         Partial  =   13, 
         Degraded  =   11, 
         BadConfig  =   10, 
         NotSupported  =    9, 
         DoesNotMatch  =    8, 
         Missing  =    7, 
         Upgrade  =    6, 
         Good  =    4, 
         Present  =    3, 
         NotPresent  =    2, 
         Other  =    1
    }

    /// <summary>
    /// Covers 1 to 20 in descending order. A type code the line fails to supply as a number becomes
    /// 0, which no member names.
    /// </summary>
    public enum TypeEnum : int
    {
         Hpespecific  =   20, 
         Dimmddr4  =   19, 
         Fbdimmddr3  =   18, 
         Fbdimmddr2  =   17, 
         Dimmfbd2  =   16, 
         Dimmddr3  =   15, 
         Dimmddr2  =   14, 
         Dimmddr  =   13, 
         Fbdimm  =   12, 
         Srimm  =   11, 
         Rimm  =   10, 
         SmallOutlineDimm  =    9, 
         Dimm  =    8, 
         Compaqspecific  =    7, 
         Pcmcia  =    6, 
         Simm  =    5, 
         CpqDoubleWidthModule  =    4, 
         CpqSingleWidthModule  =    3, 
         Board  =    2, 
         Other  =    1
    }
}
