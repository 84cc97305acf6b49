using System;
using System.Collections.Generic;
using System.Linq;
using MissionLorsatec;
using Compaq = SNMP.Compaq;

namespace FleetAgentModule.LoadableModule
{
    public partial class Lorsatec
    {
        /// <summary>
        /// the values of several table columns, row by row: index and the columns' values
        /// </summary>
        private List<KeyValuePair<string, string[]>> getTable(params string[] columns)
        {
            // Each column is fetched separately, and rows are keyed by the first column's indexes.
            // An index missing from a later column gives null in that position, and indexes found
            // only in later columns are dropped. For example, A={1,2} and B={2} give (1,[a1,null])
            // and (2,[a2,b2]).
            List<KeyValuePair<string, string>>[] values = columns.Select(c => snmpWrapper.getColumn(c)).ToArray();
            return values[0].Select(row => new KeyValuePair<string, string[]>(row.Key,
                values.Select(column => column.Where(v => v.Key == row.Key).Select(v => v.Value).FirstOrDefault()).ToArray())).ToList();
        }

        private RaidController getRaidControllerStatus()
        {
            List<KeyValuePair<string, string[]>> controllers = getTable(Compaq.DriveController.model, Compaq.DriveController.firmware,
                Compaq.DriveController.serialNumber, Compaq.DriveController.condition, Compaq.DriveController.slot, Compaq.DriveController.boardStatus);
            // Only the first controller row is used. With no rows, the wrapper's last error is
            // logged and null is returned.
            if (controllers.Count == 0)
            {
                log("Failed to get raid controller info: " + snmpWrapper.getLastError());
                return null;
            }
            string[] c = controllers[0].Value;
            RaidController controller = new RaidController();
            controller.deviceID = controllers[0].Key;
            controller.model = c[0];
            // The model doubles as elementName.
            controller.elementName = c[0];
            controller.firmware = c[1];
            controller.serialNumber = c[2];
            controller.condition = Converter.toInt(c[3], 0);
            controller.slot = Converter.toInt(c[4], 0);
            controller.operationalStatus = Converter.toInt(c[5], 0);

            // Only the first logical drive is summarised; with none, those controller fields keep
            // their defaults.
            List<KeyValuePair<string, string[]>> drives = getTable(Compaq.LogicalDrive.faultTolerance, Compaq.LogicalDrive.status,
                Compaq.LogicalDrive.condition, Compaq.LogicalDrive.driveSize, Compaq.LogicalDrive.driveIDs);
            if (drives.Count > 0)
            {
                string[] d = drives[0].Value;
                controller.faultTolerance = Converter.toInt(d[0], 0);
                controller.logicalDriveStatus = Converter.toInt(d[1], 0);
                controller.logicalDriveCondition = Converter.toInt(d[2], 0);
                // Size and drive count fall back to -1 rather than 0.
                controller.logicalDriveSize = Converter.toInt(d[3], -1);
                // driveIDs is split on spaces, so "1 2 3" counts 3 drives; null counts -1.
                controller.logicalDriveHDCount = d[4] == null ? -1 : d[4].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
            }

            // Only status and condition values go to addTrigger, never sizes, hours or counts.
            addTrigger(controller.condition);
            addTrigger(controller.operationalStatus);
            addTrigger(controller.logicalDriveStatus);
            addTrigger(controller.logicalDriveCondition);
            return controller;
        }

        private List<Harddisk> getHardDiskStatus()
        {
            List<Harddisk> disks = new List<Harddisk>();
            foreach (KeyValuePair<string, string[]> row in getTable(Compaq.Drive.model, Compaq.Drive.location, Compaq.Drive.status, Compaq.Drive.runHours,
                Compaq.Drive.serial, Compaq.Drive.type, Compaq.Drive.speed, Compaq.Drive.size))
            {
                string[] d = row.Value;
                Harddisk disk = new Harddisk();
                disk.deviceID = row.Key;
                disk.model = d[0];
                // The location string is used as both elementName and description.
                disk.elementName = d[1];
                disk.description = d[1];
                disk.operationalStatus = Converter.toInt(d[2], 0);
                disk.totalPowerOnHours = Converter.toInt(d[3], 0);
                disk.serial = d[4];
                disk.driveType = Converter.toInt(d[5], 0);
                disk.driveRotationalSpeed = Converter.toInt(d[6], 0);
                disk.physicalSize = Converter.toInt(d[7], -1);
                addTrigger(disk.operationalStatus);
                disks.Add(disk);
            }
            return disks;
        }

        private List<Temperature> getTemperatureStatus()
        {
            List<Temperature> temperatures = new List<Temperature>();
            foreach (KeyValuePair<string, string[]> row in getTable(Compaq.Temperature.location, Compaq.Temperature.temperatureCelsius,
                Compaq.Temperature.temperatureThreshold, Compaq.Temperature.temperatureCondition))
            {
                string[] t = row.Value;
                Temperature temperature = new Temperature();
                // The name is built from the SNMP row index, e.g. "Sensor 3".
                temperature.name = "Sensor " + row.Key;
                temperature.location = Converter.toInt(t[0], 0);
                temperature.currentTemperature = Converter.toInt(t[1], 0);
                temperature.threshhold = Converter.toInt(t[2], 0);
                temperature.condition = Converter.toInt(t[3], 0);
                addTrigger(temperature.condition);
                temperatures.Add(temperature);
            }
            return temperatures;
        }

        private List<MemoryModule> getMemoryStatus()
        {
            List<MemoryModule> modules = new List<MemoryModule>();
            foreach (KeyValuePair<string, string[]> row in getTable(Compaq.MemoryModule.status, Compaq.MemoryModule.condition, Compaq.MemoryModule.hwLocation,
                Compaq.MemoryModule.partNumber, Compaq.MemoryModule.manufacturer, Compaq.MemoryModule.type))
            {
                string[] m = row.Value;
                MemoryModule module = new MemoryModule();
                module.operationalStatus = Converter.toInt(m[0], 0);
                module.condition = Converter.toInt(m[1], 0);
                module.location = m[2];
                module.partNumber = m[3];
                module.manufacturer = m[4];
                module.type = Converter.toInt(m[5], 0);
                addTrigger(module.operationalStatus);
                addTrigger(module.condition);
                modules.Add(module);
            }
            return modules;
        }

        private List<PowerSupply> getPowerSupplyStatus()
        {
            List<PowerSupply> supplies = new List<PowerSupply>();
            foreach (KeyValuePair<string, string[]> row in getTable(Compaq.PowerSupply.bay, Compaq.PowerSupply.present, Compaq.PowerSupply.condition,
                Compaq.PowerSupply.status, Compaq.PowerSupply.model, Compaq.PowerSupply.serialNumber))
            {
                string[] p = row.Value;
                PowerSupply supply = new PowerSupply();
                supply.bay = Converter.toInt(p[0], 0);
                // The name uses the parsed bay, so it shows the fallback value when the bay is
                // unreadable.
                supply.name = "Power Supply " + supply.bay;
                supply.present = Converter.toInt(p[1], 0);
                supply.condition = Converter.toInt(p[2], 0);
                supply.status = Converter.toInt(p[3], 0);
                supply.model = p[4];
                supply.serialNumber = p[5];
                addTrigger(supply.present);
                addTrigger(supply.condition);
                addTrigger(supply.status);
                supplies.Add(supply);
            }
            return supplies;
        }

        private List<Fan> getFanStatus()
        {
            List<Fan> fans = new List<Fan>();
            foreach (KeyValuePair<string, string[]> row in getTable(Compaq.Fan.location, Compaq.Fan.present, Compaq.Fan.condition))
            {
                string[] f = row.Value;
                Fan fan = new Fan();
                // As with sensors, the name comes from the row index, e.g. "Fan 2".
                fan.name = "Fan " + row.Key;
                fan.location = Converter.toInt(f[0], 0);
                fan.presentValue = Converter.toInt(f[1], 0);
                fan.condition = Converter.toInt(f[2], 0);
                addTrigger(fan.presentValue);
                addTrigger(fan.condition);
                fans.Add(fan);
            }
            return fans;
        }

        /// <summary>
        /// keeps the time (UTC) of this services repair, which intervalSinceTimestampReached reads back
        /// </summary>
        private void writeTimestamp()
        {
            // Stored in UTC, so the value does not shift with local time zone changes.
            moduleReg.Write(timestampKey, Converter.dateTimeToString(DateTime.UtcNow));
        }
    }
}
