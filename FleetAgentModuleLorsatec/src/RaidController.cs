/*
 * Holds one RAID controller record that also carries a single logical drive's state, fourteen
 * fields in all, and converts it to and from a '|'-separated line. ToString writes the fields in a
 * fixed order, and fromString reads them back by index. The parameterless constructor and the
 * parser use -1 for the logical drive size and disk count, and 0 for the other codes. The nested
 * enums name the integer codes. FirmwareCategoryEnum and FirmwareDeviceTypeEnum are not tied to
 * any field in this class.
 */
using System;

public class RaidController
{
    public static string PREFIX = "HP::SNMP::RaidCtrl=";

    public string deviceID;
    public string elementName;
    public string osName;

    public int operationalStatus;
    public string model;
    public string firmware;
    public string serialNumber;
    public int condition;
    public int slot;
    public int faultTolerance;
    public int logicalDriveStatus;
    public int logicalDriveCondition;
    public int logicalDriveSize;
    public int logicalDriveHDCount;

    /// <summary>
    /// If fromString rejects the line, nothing is assigned, so logicalDriveSize and
    /// logicalDriveHDCount stay 0 rather than the -1 the parameterless constructor gives.
    /// </summary>
    public RaidController(string data)
    {
        fromString(data);
    }

    /// <summary>
    /// -1 for the size and disk count matches the defaults fromString passes for those two parts. A
    /// parsed object with -1 in them has the same values as an object this constructor made.
    /// </summary>
    public RaidController()
    {
        operationalStatus=0;
        condition=0;
        slot=0;
        faultTolerance=0;
        logicalDriveStatus=0;
        logicalDriveCondition=0;
        logicalDriveSize=-1;
        logicalDriveHDCount= -1;
    }

    /// <summary>
    /// The blank lines group the fourteen values in threes and a final pair. Their order must match
    /// indexes 0 to 13 in fromString, and any string field containing '|' would shift the rest.
    /// </summary>
    public override string ToString()
    {
        string seperator = "|";

        return deviceID + seperator +
               elementName + seperator +
               osName + seperator +

               operationalStatus + seperator +
               model + seperator +
               firmware + seperator +

               serialNumber + seperator +
               condition + seperator +
               slot + seperator +

               faultTolerance + seperator +
               logicalDriveStatus + seperator +
               logicalDriveCondition + seperator +

               logicalDriveSize + seperator +
               logicalDriveHDCount;
    }

    /// <summary>
    /// Requires fourteen parts. Example: parts 7 to 13 as "2|3|9|3|2|600|4" give condition Ok, slot
    /// 3, fault tolerance 9 (Raid60), logical drive status 3 (Failed), logical drive condition 2
    /// (Ok), size 600 and 4 disks. Unparsable integers in parts 12 and 13 fall back to -1, and in
    /// the other integer parts to 0.
    /// </summary>
    public bool fromString(string @string)
    {
        string[] splitted = @string.Split('|');

        if (splitted.Length >= 14)
        {
            deviceID = splitted[0];
            elementName = splitted[1];
            osName = splitted[2];
            operationalStatus = splitted[3].parseIntOrDefault(0);
            model = splitted[4];
            firmware = splitted[5];
            serialNumber = splitted[6];
            condition = splitted[7].parseIntOrDefault(0);
            slot = splitted[8].parseIntOrDefault(0);
            faultTolerance = splitted[9].parseIntOrDefault(0);
            logicalDriveStatus = splitted[10].parseIntOrDefault(0);
            logicalDriveCondition = splitted[11].parseIntOrDefault(0);
            logicalDriveSize = splitted[12].parseIntOrDefault(-1);
            logicalDriveHDCount = splitted[13].parseIntOrDefault(-1);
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
    /// There is no member for 6, so a stored 6 has no name. The list otherwise runs from 1 to 12.
    /// </summary>
    public enum FaultToleranceEnum : int
    {
                  Raid10  =   12, 
         Raid10Adm  =   11, 
         Raid1Adm  =   10, 
         Raid60  =    9, 
         Raid50  =    8, 
         AdvancedDataGuard  =    7, 
         DistribDataGuard  =    5, 
         DataGuard  =    4, 
         Mirroring  =    3, 
         None  =    2, 
         Other  =    1
    }

    public enum FirmwareCategoryEnum : int
    {
                  System  =    5, 
         RIB  =    4, 
         NIC  =    3, 
         Storage  =    2, 
         Other  =    1
    }

    public enum FirmwareDeviceTypeEnum : int
    {
                  IdeController  =   34, 
         ConvergedNetworkAdapter  =   33, 
         FibreChannelHba  =   32, 
         SystemDevice  =   31, 
         SataControllerAdapter  =   30, 
         SasControllerAdapter  =   29, 
         UsbController  =   28, 
         SataDiskDriveSataAttached  =   27, 
         SasDiskDriveSasAttached  =   26, 
         RemoteInsightBoard  =   25, 
         NetworkInterfaceController  =   24, 
         SystemRom  =   23, 
         ScsiEnclosureBackplaneRomRa4x00  =   22, 
         ScsiEnclosureBackplaneRomFibreAttached  =   21, 
         ScsiEnclosureBackplaneRomArrayAttached  =   20, 
         ScsiEnclosureBackplaneRomScsiAttached  =   19, 
         ScsiTapeLibraryFibreAttached  =   18, 
         ScsiTapeDriveFibreAttached  =   17, 
         ScsiDiskDriveFibreAttached  =   16, 
         ScsiTapeLibraryArrayAttached  =   15, 
         ScsiTapeDriveArrayAttached  =   14, 
         ScsiDiskDriveArrayAttached  =   13, 
         ScsiTapeLibraryScsiAttached  =   12, 
         ScsiTapeDriveScsiAttached  =   11, 
         ScsiDiskDriveScsiAttached  =   10, 
         ScsiCdRomScsiAttached  =    9, 
         IdeDiskDrive  =    8, 
         IdeCdRomDrive  =    7, 
         ModularDataRouter  =    6, 
         FibreChannelTapeController  =    5, 
         ScsiController  =    4, 
         FibreArrayController  =    3, 
         InternalArrayController  =    2, 
         Other  =    1
    }

    public enum LogicalDriveConditionEnum : int
    {
                  Failed  =    4, 
         Degraded  =    3, 
         Ok  =    2, 
         Other  =    1
    }

    /// <summary>
    /// Erasing (16) is declared among the low values but sits in numeric order between 15 and 17.
    /// </summary>
    public enum LogicalDriveStatusEnum : int
    {
                  NewLogDrvKeyRekeyRequestReceived  =   25, 
         UnencryptedToEncryptedNotStarted  =   24, 
         NoAccessEncryptedCntlrEncryptnNotEnbld  =   23, 
         NewLogDrvKeyRekeyInProgress  =   22, 
         UnencryptedToEncryptedInProgress  =   21, 
         NoAccessEncryptedNoCntlrKey  =   20, 
         RapidParityInitPending  =   19, 
         RapidParityInitInProgress  =   18, 
         PredictiveSpareRebuildReady  =   17, 
         MultipathAccessDegraded  =   15, 
         QueuedForExpansion  =   14, 
         NotAvailable  =   13, 
         Expanding  =   12, 
         Shutdown  =   11, 
         Overheating  =   10, 
         BadConnect  =    9, 
         WrongDrive  =    8, 
         Erasing  =   16, 
         Rebuilding  =    7, 
         ReadyForRebuild  =    6, 
         Recovering  =    5, 
         Unconfigured  =    4, 
         Failed  =    3, 
         Ok  =    2, 
         Other  =    1
    }

    /// <summary>
    /// Controller status codes stored in operationalStatus: 2 is Ok, and 3 to 6 name specific
    /// failures.
    /// </summary>
    public enum StatusEnum : int
    {
                  CacheModuleMissing  =    6, 
         PoweredOff  =    5, 
         CableProblem  =    4, 
         GeneralFailure  =    3, 
         Ok  =    2, 
         Other  =    1
    }
}
