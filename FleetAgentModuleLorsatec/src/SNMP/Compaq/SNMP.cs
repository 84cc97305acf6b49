/*
 * Holds SNMP object identifiers as dotted strings, one class per hardware component, which the
 * health readers pass to the SNMP wrapper's getSingle. Classes with an entry field describe table
 * rows: each of their other fields is the entry OID plus one column number. MemoryController,
 * Memory, BIOS and ILO hold single OIDs with no shared row prefix. The fields are public static
 * and not readonly, so every reader sees the same values.
 */
using System;

namespace SNMP.Compaq
{
	/// <summary>
	/// Column numbers under the entry prefix: model 3, status 6, size 45, location 64.
	/// </summary>
	public class Drive
	{
		public static string entry = "1.3.6.1.4.1.232.3.2.5.1.1";

		public static string model = "1.3.6.1.4.1.232.3.2.5.1.1.3";

		public static string location = "1.3.6.1.4.1.232.3.2.5.1.1.64";

		public static string status = "1.3.6.1.4.1.232.3.2.5.1.1.6";

		public static string runHours = "1.3.6.1.4.1.232.3.2.5.1.1.9";

		public static string serial = "1.3.6.1.4.1.232.3.2.5.1.1.51";

		public static string type = "1.3.6.1.4.1.232.3.2.5.1.1.60";

		public static string speed = "1.3.6.1.4.1.232.3.2.5.1.1.59";

		public static string size = "1.3.6.1.4.1.232.3.2.5.1.1.45";
	}
	public class DriveController
	{
		public static string entry = "1.3.6.1.4.1.232.3.2.2.1.1";

		public static string model = "1.3.6.1.4.1.232.3.2.2.1.1.2";

		public static string firmware = "1.3.6.1.4.1.232.3.2.2.1.1.3";

		public static string slot = "1.3.6.1.4.1.232.3.2.2.1.1.5";

		public static string condition = "1.3.6.1.4.1.232.3.2.2.1.1.6";

		public static string boardStatus = "1.3.6.1.4.1.232.3.2.2.1.1.10";

		public static string boardCondition = "1.3.6.1.4.1.232.3.2.2.1.1.12";

		public static string serialNumber = "1.3.6.1.4.1.232.3.2.2.1.1.15";
	}
	/// <summary>
	/// Fields share the prefix 1.3.6.1.4.1.232.3.2.2.2.1 but the class has no entry field.
	/// getCacheStatus reads battery first and the rest only when the battery read and the RAID
	/// controller are both available.
	/// </summary>
	public class DriveControllerAccelerator
	{
		public static string backupPowerSource = "1.3.6.1.4.1.232.3.2.2.2.1.16";

		public static string battery = "1.3.6.1.4.1.232.3.2.2.2.1.6";

		public static string status = "1.3.6.1.4.1.232.3.2.2.2.1.2";

		public static string serialNumber = "1.3.6.1.4.1.232.3.2.2.2.1.11";

		public static string condition = "1.3.6.1.4.1.232.3.2.2.2.1.9";

		public static string errorCode = "1.3.6.1.4.1.232.3.2.2.2.1.5";
	}
	/// <summary>
	/// faultTolerance and driveSize are the row values that validateRaid compares once the
	/// controller has been read.
	/// </summary>
	public class LogicalDrive
	{
		public static string entry = "1.3.6.1.4.1.232.3.2.3.1.1";

		public static string controllerIndex = "1.3.6.1.4.1.232.3.2.3.1.1.1";

		public static string faultTolerance = "1.3.6.1.4.1.232.3.2.3.1.1.3";

		public static string status = "1.3.6.1.4.1.232.3.2.3.1.1.4";

		public static string condition = "1.3.6.1.4.1.232.3.2.3.1.1.11";

		public static string driveIndex = "1.3.6.1.4.1.232.3.2.3.1.1.2";

		public static string driveSize = "1.3.6.1.4.1.232.3.2.3.1.1.9";

		public static string driveIDs = "1.3.6.1.4.1.232.3.2.3.1.1.10";
	}
	public class Fan
	{
		public static string present = "1.3.6.1.4.1.232.6.2.6.7.1.4";

		public static string condition = "1.3.6.1.4.1.232.6.2.6.7.1.9";

		public static string location = "1.3.6.1.4.1.232.6.2.6.7.1.3";
	}
	public class MemoryModule
	{
		public static string status = "1.3.6.1.4.1.232.6.2.14.13.1.19";

		public static string partNumber = "1.3.6.1.4.1.232.6.2.14.13.1.10";

		public static string maxFrequency = "1.3.6.1.4.1.232.6.2.14.13.1.14";

		public static string manufacturer = "1.3.6.1.4.1.232.6.2.14.13.1.9";

		public static string type = "1.3.6.1.4.1.232.6.2.14.13.1.7";

		public static string condition = "1.3.6.1.4.1.232.6.2.14.13.1.20";

		public static string hwLocation = "1.3.6.1.4.1.232.6.2.14.13.1.13";
	}
	/// <summary>
	/// Both values are converted to integers and read as failures when they come out as 0.
	/// </summary>
	public class MemoryController
	{
		public static string condition = "1.3.6.1.4.1.232.6.2.14.4";

		public static string status = "1.3.6.1.4.1.232.6.2.14.3";
	}
	public class Memory
	{
		public static string totalMemoryKB = "1.3.6.1.4.1.232.1.2.3.2";
	}
	/// <summary>
	/// supplyCondition and supplyStatus sit outside the row prefix that the other fields share.
	/// </summary>
	public class PowerSupply
	{
		public static string bay = "1.3.6.1.4.1.232.6.2.9.3.1.2";

		public static string supplyCondition = "1.3.6.1.4.1.232.6.2.9.1";

		public static string supplyStatus = "1.3.6.1.4.1.232.6.2.9.2";

		public static string condition = "1.3.6.1.4.1.232.6.2.9.3.1.4";

		public static string present = "1.3.6.1.4.1.232.6.2.9.3.1.3";

		public static string status = "1.3.6.1.4.1.232.6.2.9.3.1.5";

		public static string model = "1.3.6.1.4.1.232.6.2.9.3.1.10";

		public static string serialNumber = "1.3.6.1.4.1.232.6.2.9.3.1.11";
	}
	/// <summary>
	/// getBIOSStatus treats a null version as failure; reduntantVersion is spelled as declared.
	/// </summary>
	public class BIOS
	{
		public static string condition = "1.3.6.1.4.1.232.6.2.16.1";

		public static string version = "1.3.6.1.4.1.232.1.2.6.1";

		public static string reduntantVersion = "1.3.6.1.4.1.232.1.2.6.4";
	}
	/// <summary>
	/// getILOStatus parses description as an integer, so text that is not a number becomes 0.
	/// </summary>
	public class ILO
	{
		public static string status = "1.3.6.1.4.1.232.9.2.2.17";

		public static string licenseActive = "1.3.6.1.4.1.232.9.2.2.30";

		public static string romDate = "1.3.6.1.4.1.232.9.2.2.1";

		public static string romRevision = "1.3.6.1.4.1.232.9.2.2.2";

		public static string description = "1.3.6.1.4.1.232.9.2.2.21";
	}
	public class Temperature
	{
		public static string location = "1.3.6.1.4.1.232.6.2.6.8.1.3";

		public static string temperatureCelsius = "1.3.6.1.4.1.232.6.2.6.8.1.4";

		public static string temperatureThreshold = "1.3.6.1.4.1.232.6.2.6.8.1.5";

		public static string temperatureCondition = "1.3.6.1.4.1.232.6.2.6.8.1.6";
	}
	public class Firmware
	{
		public static string category = "1.3.6.1.4.1.232.11.2.14.1.1.2";

		public static string deviceType = "1.3.6.1.4.1.232.11.2.14.1.1.3";

		public static string displayName = "1.3.6.1.4.1.232.11.2.14.1.1.4";

		public static string version = "1.3.6.1.4.1.232.11.2.14.1.1.5";

		public static string location = "1.3.6.1.4.1.232.11.2.14.1.1.6";

		public static string keyString = "1.3.6.1.4.1.232.11.2.14.1.1.8";
	}
	public class OS
	{
		public static string serialNumber = "1.3.6.1.4.1.232.2.2.2.1";

		public static string productName = "1.3.6.1.4.1.232.2.2.4.2";

		public static string name = "1.3.6.1.4.1.232.11.2.2.1";

		public static string version = "1.3.6.1.4.1.232.11.2.2.2";
	}
	public class Processor
	{
		public static string name = "1.3.6.1.4.1.232.1.2.2.1.1.3";

		public static string cores = "1.3.6.1.4.1.232.1.2.2.1.1.15";

		public static string maxThreads = "1.3.6.1.4.1.232.1.2.2.1.1.25";

		public static string cpuSpeed = "1.3.6.1.4.1.232.1.2.2.1.1.4";
	}
}
