/*
 * Holds one drive array cache record of a serial number and five integer codes, and converts it to
 * and from a single '|'-separated line. ToString writes the six values in a fixed order, and
 * fromString reads them back by the same indexes. The nested enums name the integers kept in
 * battery, status, condition, backupPowerSource and errorCode. The fields stay plain ints, so
 * numbers that no enum member declares are kept unchanged.
 */
using System;

public class DriveArrayCache
{
    public static string PREFIX = "HP::SNMP::Cache=";

    public string serialNumber;
    public int battery;
    public int status;
    public int condition;
    public int backupPowerSource;
    public int errorCode;

    /// <summary>
    /// fromString's false result is not checked here. On a short line, the fields keep their CLR
    /// defaults: a null serial and zeros.
    /// </summary>
    public DriveArrayCache(string data)
    {
        fromString(data);
    }

    public DriveArrayCache()
    {
        battery = 0;
        status = 0;
        condition = 0;
        backupPowerSource = 0;
        errorCode = 0;
    }


    /// <summary>
    /// The order here must match the indexes fromString reads, or a round trip would move values
    /// between fields. A serial containing '|' would shift every later field.
    /// </summary>
    public override string ToString()
    {
        string seperator = "|";

        return serialNumber + seperator +
               battery + seperator +
               status + seperator +
               condition + seperator +
               backupPowerSource + seperator +
               errorCode;
    }

    /// <summary>
    /// Needs at least six parts, and any extra parts are ignored. Example: "SN1|2|3|2|4|0" gives
    /// battery 2 (Ok), status 3 (Enabled), condition 2 (Ok), backup power 4 (Smartbattery) and
    /// error code 0, which no ErrorCodeEnum member names.
    /// </summary>
    public bool fromString(string @string)
    {
        string[] splitted = @string.Split('|');

        if (splitted.Length >= 6)
        {
            serialNumber = splitted[0];
            battery = splitted[1].parseIntOrDefault(0);
            status = splitted[2].parseIntOrDefault(0);
            condition = splitted[3].parseIntOrDefault(0);
            backupPowerSource = splitted[4].parseIntOrDefault(0);
            errorCode = splitted[5].parseIntOrDefault(0);
            return true;
        }
        else return false;        
    }

    public enum BackupPowerSourceEnum : int
    {
                  Smartbattery  =    4, 
         Capacitor  =    3, 
         Battery  =    2, 
         Other  =    1
    }

    /// <summary>
    /// Declared out of numeric order, but the members cover 1 to 7, and 7 is CapacitorFailed.
    /// </summary>
    public enum BatteryEnum : int
    {
                  CapacitorFailed  =    7, 
         Recharging  =    3, 
         NotPresent  =    6, 
         Degraded  =    5, 
         Failed  =    4, 
         Ok  =    2, 
         Other  =    1
    }

    public enum ConditionEnum : int
    {
                  Failed  =    4, 
         Degraded  =    3, 
         Ok  =    2, 
         Other  =    1
    }

    /// <summary>
    /// Values run from 1 to 33 with no member for 0. Casting an undeclared errorCode to this enum
    /// gives an unnamed value, not an exception.
    /// </summary>
    public enum ErrorCodeEnum : int
    {
                  Invalid  =    2, 
         CbPowerSourceCableError  =   33, 
         FbcmChargerCircuitFailure  =   32, 
         IncompatibleCacheModule  =   31, 
         CapacitorBasedHWMemBeingErased  =   30, 
         CapacitorFailedToCharge  =   29, 
         CapBasedModuleHWFailure  =   28, 
         CapBasedRestoreFailed  =   27, 
         CapBasedBackupFailed  =   26, 
         NoCapacitorAttached  =   25, 
         BatteryNotSupported  =   24, 
         CacheModuleNotSupported  =   23, 
         NotEnoughBatteries  =   22, 
         CapacitorChargeLow  =   21, 
         BatteryHotRemoved  =   20, 
         PostEccErrors  =   19, 
         AdgEnablerMissing  =   18, 
         ExcessiveEccErrors  =   17, 
         RedundantCacheFailure  =   16, 
         RedundantSizeMismatch  =   15, 
         RedundantLowBattery  =   14, 
         SnapshotInProgress  =   13, 
         ExpandInProgress  =   12, 
         ConfigCmd  =   11, 
         WriteErr  =   10, 
         ReadErr  =    9, 
         BadMirrorData  =    8, 
         NotConnected  =    7, 
         NoResources  =    6, 
         DisableCmd  =    5, 
         LowBattery  =    4, 
         BadConfig  =    3, 
         Other  =    1
    }

    public enum StatusEnum : int
    {
                  Enabled  =    3, 
         Invalid  =    2, 
         CacheReadCacheNotMapped  =    9, 
         CacheModCriticalFailure  =    8, 
         CacheModDegradedFailsafeSpeed  =    7, 
         CacheModFlashMemNotAttached  =    6, 
         PermDisabled  =    5, 
         TmpDisabled  =    4, 
         Other  =    1
    }
}
