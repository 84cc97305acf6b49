/*
 * Holds one management-processor record of an int name code, a status, a license flag and ROM date
 * and revision strings, and moves it to and from a '|'-separated line. The constructor that takes
 * data seeds defaults before parsing. fromString's result also depends on the ROM revision being
 * non-empty.
 */
using System;

public class ILO
{
    public static string PREFIX = "HP::SNMP::ILO=";

    public int name;
    public int status;
    public int licenseActive;
    public string romDate;
    public string romRevision;



    public ILO(string data)
    {
        // defaults, taken differently in this class, for what the record does not hold
        name = (int)NameEnum.Other;
		status = (int)StatusEnum.NotResponding;
		licenseActive = 0;
        romDate = "";
        romRevision = "";
        // Parsing runs after the defaults, so any part the record holds overwrites them. If the
        // line has fewer than five parts, the object keeps name 1 (Other) and status 3
        // (NotResponding).
        fromString(data);
    }

    /// <summary>
    /// romDate and romRevision stay null, and ToString writes them as empty text. name and
    /// licenseActive stay 0.
    /// </summary>
    public ILO()
    {
        status = 0;
    }

    public override string ToString()
    {
        string seperator = "|";

        return name + seperator +
               status + seperator +
               licenseActive + seperator +
               romDate + seperator +
               romRevision;
    }

    /// <summary>
    /// All five fields are assigned before the test. A line such as "4|2|1|d|" still updates the
    /// object yet returns false because its last part is empty.
    /// </summary>
    public bool fromString(string @string)
    {
        string[] splitted = @string.Split('|');

        if (splitted.Length >= 5)
        {
            name = splitted[0].parseIntOrDefault(0);
            status = splitted[1].parseIntOrDefault(0);
            licenseActive = splitted[2].parseIntOrDefault(0);
            romDate = splitted[3];
            romRevision = splitted[4];
            return (romRevision.Length != 0);
        }

        return false;        
    }

    public enum LicenseEnum : int
    {
                  IloAdvancedPremiumSecurity  =    8, 
         IloScaleOut  =    7, 
         IloEssentials  =    6, 
         IloStandard  =    5, 
         IloAdvancedBlade  =    4, 
         IloLight  =    3, 
         IloAdvanced  =    2, 
         None  =    1
    }

    public enum NameEnum : int
    {
                  pciIntegratedLightsOutRemoteInsight5  =   11, 
         pciIntegratedLightsOutRemoteInsight4  =   10, 
         pciIntegratedLightsOutRemoteInsight3  =    9, 
         pciLightsOut100series  =    8, 
         pciIntegratedLightsOutRemoteInsight2  =    7, 
         pciLightsOutRemoteInsightBoardII  =    6, 
         pciIntegratedLightsOutRemoteInsight  =    5, 
         pciLightsOutRemoteInsightBoard  =    4, 
         pciRemoteInsightBoard  =    3, 
         eisaRemoteInsightBoard  =    2, 
         Other  =    1
    }

    public enum StatusEnum : int
    {
                  NotResponding  =    3, 
         Ok  =    2, 
         Other  =    1
    }
}
