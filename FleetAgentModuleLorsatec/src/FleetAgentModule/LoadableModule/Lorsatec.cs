/*
 * Collects server hardware health over SNMP, writes it as prefixed text lines into the module's
 * data, and decides whether that report counts as new. run connects to the SNMP host, falling back
 * to a second host, and may try a rate-limited service repair when the connection or the RAID
 * controller read fails. It then calls each status reader in a fixed order. Each successful reader
 * appends chosen fields to the shared trigger builder, so the trigger text depends on that order.
 * The SHA-256 hash of the trigger, not of the full data, decides whether the run reports new data,
 * and it is stored in the registry afterwards.
 */
using System;
using System.Text;
using FleetAgentModule;
using FleetAgentModule.LoadableModule;
using System.Security.Cryptography;
using System.Collections.Generic;
using MissionLorsatec;

namespace FleetAgentModule.LoadableModule
{
    public partial class Lorsatec : AFleetAgentModule
    {
        /// <summary>
        /// Default SNMP target and community passed to the wrapper built in the constructor; the
        /// fallback in run swaps the host but keeps this community.
        /// </summary>
        protected static string host = "localhost";
        protected static string community = "SNMP_COMMUNITY_PLACEHOLDER";

        /// <summary>
        /// Set in run before validateRaid and getCacheStatus, which both read it; getCacheStatus
        /// copies its serial number, so a null here makes the cache report null too.
        /// </summary>
        protected RaidController raidController;
        /// <summary>
        /// Rebuilt at the start of each run; every reader appends values each followed by "|", and
        /// only these values feed the change hash, so fields that appear only in data never mark a
        /// run as changed.
        /// </summary>
        protected StringBuilder trigger;
        protected SNMPWrapper snmpWrapper;

        protected int retryServicesFixIntervalSeconds;
        /// <summary>
        /// Registry key, such as "LorsatecTimestamp" for this class, read by
        /// intervalSinceTimestampReached to rate-limit service repairs.
        /// </summary>
        protected string timestampKey;

        /// <summary>
        /// The module name and the timestamp key come from the runtime type, so a subclass gets its
        /// own name and its own repair timestamp.
        /// </summary>
        public Lorsatec()
        {
            FleetAgentModuleMetaData metadata = new FleetAgentModuleMetaData();
            base.metadata = metadata;
            metadata.APIVersion = 1;
            base.metadata.name = GetType().Name;

            // try to fix services max once per 2 hours
            retryServicesFixIntervalSeconds = 7200;
            timestampKey = GetType().Name + "Timestamp";
            snmpWrapper = new SNMPWrapper(host, community);
        }


		public override ExecutionResult run(bool force)
		{
			base.log("" + base.metadata + " started.");
            trigger = new StringBuilder();

            StringBuilder builder = new StringBuilder();

			
			// On any other machine nothing is appended, so data stays empty and the run ends as
			// FAILURE.
			if (!computer_info.isKuas3Server())
			{
				log("Computer is not a DALNERIO 3 server.");
			}
			else
			{
                bool connected = true;

                if (!snmpWrapper.isConnected())
                {

                    string errMsg = "SNMP:" + snmpWrapper.getLastError();
                    log(errMsg);
                    log("Trying fallback host server1MC");
                    // The field is replaced for good, so later runs on this instance start from
                    // the fallback host rather than localhost.
                    snmpWrapper = new SNMPWrapper("server1MC", community);
                    connected = snmpWrapper.isConnected();
				}

                // Without SNMP only the service repair is attempted; data stays empty and this run
                // returns FAILURE.
                if (!connected)
                {
                    log("SNMP: " + snmpWrapper.getLastError());
                    checkAndFixServices();
                }
                else
                {
				    raidController = getRaidControllerStatus();

				    // The controller is read again only when the repair reports that every service
				    // stopped and started; a repair skipped by the interval returns false.
				    if (raidController == null)
				    {
					    bool @fixed = checkAndFixServices();

					    if (@fixed)
					    {
						    raidController = getRaidControllerStatus();
					    }
				    }


                    List<Harddisk> hds = getHardDiskStatus();
				    foreach (Harddisk hd in hds)
				    {
					    builder.Append(Harddisk.PREFIX).AppendLine(hd.ToString());
				    }

				    // Must run after raidController is set and before it is formatted below, so
				    // the corrected fault tolerance appears in the output.
				    validateRaid(hds);
                    
                    RaidController controller = raidController;
				    if (controller != null)
				    {
					    builder.Append(RaidController.PREFIX).AppendLine(controller.ToString());
				    }


				    foreach (Temperature temperature in getTemperatureStatus())
				    {
					    builder.Append(Temperature.PREFIX).AppendLine(temperature.ToString());
				    }
                    
                    MemoryController mController = getMemoryControllerStatus();
                    if (mController != null)
				    {
					    builder.Append(MemoryController.PREFIX).AppendLine(mController.ToString());
				    }

                    List<MemoryModule> mModules = getMemoryStatus();
				    foreach (MemoryModule mem1 in mModules)
				    {
					    builder.Append(MemoryModule.PREFIX).AppendLine(mem1.ToString());
				    }


				    foreach (PowerSupply psupply1 in getPowerSupplyStatus())
				    {
					    builder.Append(PowerSupply.PREFIX).AppendLine(psupply1.ToString());
				    }

				    foreach (Fan fan in getFanStatus())
				    {
					    builder.Append(Fan.PREFIX).AppendLine(fan.ToString());
				    }

                    // Runs after the RAID controller read because it needs the controller's serial
                    // number.
                    DriveArrayCache cache = getCacheStatus();
                    if (cache != null)
                    {
					    builder.Append(DriveArrayCache.PREFIX).AppendLine(cache.ToString());
				    }


				    ILO iLOStatus = getILOStatus();
				    if (iLOStatus != null)
				    {
					    builder.Append(ILO.PREFIX).AppendLine(iLOStatus.ToString());
				    }


                    BIOS bIOSStatus = getBIOSStatus();

				    if (bIOSStatus != null)
				    {
					    builder.Append(BIOS.PREFIX).AppendLine(bIOSStatus.ToString());
				    }
                }
            }

            data = builder.ToString();

            // Empty data means either the server check failed or every reader returned nothing,
            // and is reported as FAILURE regardless of force.
            if ( data.Length > 0 ) {
                string triggerData = trigger.ToString();
                log("Triggerdata: " + triggerData);
                // The trigger text is encoded as ASCII, hashed with SHA-256 and turned into hex by
                // Converter.bytesToHex for storage and comparison.
                string hash = Converter.bytesToHex(new SHA256Managed().ComputeHash(Encoding.ASCII.GetBytes(triggerData)));
                // Stays NO_NEW_DATA unless force is set or checkIfDataChanged reports a different
                // hash.
                executionResult = ExecutionResult.NO_NEW_DATA;
                if (force || this.checkIfDataChanged(hash, 2))
                {
                    triggerMail = true;
                    // triggerMail is already set when the registry write fails, so the report
                    // still goes out while the run returns FAILURE.
                    if ( this.writeHashToRegistry(hash) ) {
                        executionResult = ExecutionResult.SUCCESS;
                    }
                    else {
                        log(base.metadata.name + ", Failed to save hash to registry: " + this.moduleReg.Log);
                        executionResult = ExecutionResult.FAILURE;
                    }
                }
            }
            else
            {
                log(base.metadata.name + ", No data found!");
                executionResult = ExecutionResult.FAILURE;
            }
            return executionResult;
		}


		/// <summary>
		/// A missing or empty timestamp returns true, so the first repair always proceeds.
		/// Otherwise whole elapsed seconds are compared strictly: with 7200, exactly 7200 seconds
		/// gives false and 7201 gives true.
		/// </summary>
		private bool intervalSinceTimestampReached(int intervalSeconds)
		{
			string timestamp = base.moduleReg.Read(timestampKey, "");
			if (string.IsNullOrEmpty(timestamp))
			{
				return true;
			}
			DateTime lastRun = (DateTime)Converter.parseDateTime(timestamp);
			TimeSpan delta = DateTime.UtcNow - lastRun;
			return (int)delta.TotalSeconds > intervalSeconds;
		}

		/// <summary>
		/// Converter.toInt defaults to 0, so a missing or unparseable value is treated as a failed
		/// read. Condition and status enter the trigger only when both are non-zero.
		/// </summary>
		private MemoryController getMemoryControllerStatus()
		{
			MemoryController mc = new MemoryController();

			mc.name = "System Memory";
            int condition = Converter.toInt(snmpWrapper.getSingle(global::SNMP.Compaq.MemoryController.condition), 0);
			mc.condition = condition;

			if (condition == 0)
			{
				log("Failed to get memory controller info: " + snmpWrapper.getLastError());
				return null;
			}

			int status = Converter.toInt(snmpWrapper.getSingle(global::SNMP.Compaq.MemoryController.status), 0);
            mc.status = status;

			if (status == 0)
			{
				log("Failed to get memory controller status: " + snmpWrapper.getLastError());
				return null;
			}

			string conditionStr = Converter.intToString(condition);
			trigger.Append(conditionStr).Append("|");

			string statusStr = Converter.intToString(status);
			trigger.Append(statusStr).Append("|");

			return mc;
		}

		/// <summary>
		/// Only a null version counts as failure; a condition that reads as 0 is still accepted and
		/// written to the trigger after the version.
		/// </summary>
		private BIOS getBIOSStatus()
		{
			BIOS bios = new BIOS();

			string biosVersion = snmpWrapper.getSingle(global::SNMP.Compaq.BIOS.version);
			bios.version = biosVersion;

			if (biosVersion == null)
			{
				log("Failed to get BIOS info: " + snmpWrapper.getLastError());
				return null;
			}

			int condition = Converter.toInt(snmpWrapper.getSingle(global::SNMP.Compaq.BIOS.condition), 0);
            bios.condition = condition;

			trigger.Append(biosVersion).Append("|");

			string conditionStr = Converter.intToString(condition);
			trigger.Append(conditionStr).Append("|");

			return bios;
		}

		/// <summary>
		/// Only the ROM date decides success. The description is parsed as an integer into name,
		/// defaulting to 0. Only status, revision and license state go into the trigger, so a
		/// change limited to the ROM date or description does not mark new data. A null revision
		/// appends nothing, leaving just "|".
		/// </summary>
		private ILO getILOStatus()
		{
			ILO iLO = new ILO();

			string romDate = snmpWrapper.getSingle(global::SNMP.Compaq.ILO.romDate);
            iLO.romDate = romDate;

			if (romDate == null)
			{
				log("Failed to get ILO info: " + snmpWrapper.getLastError());
				return null;
			}
			

			string description = snmpWrapper.getSingle(global::SNMP.Compaq.ILO.description);
			iLO.name = (Converter.toInt(description, 0));

			int licenseActive = Converter.toInt(snmpWrapper.getSingle(global::SNMP.Compaq.ILO.licenseActive), 0);
			iLO.licenseActive = licenseActive;

			int status = Converter.toInt(snmpWrapper.getSingle(global::SNMP.Compaq.ILO.status), 0);
			iLO.status = status;

			string revision = snmpWrapper.getSingle(global::SNMP.Compaq.ILO.romRevision);
			iLO.romRevision = revision;

			string statusStr = Converter.intToString(status);
			trigger.Append(statusStr).Append("|");

			trigger.Append(revision).Append("|");

			string licenseActiveStr = Converter.intToString(licenseActive);
			trigger.Append(licenseActiveStr).Append("|");

			return iLO;
		}

		/// <summary>
		/// Needs both a RAID controller from this run and a readable battery value. The trigger
		/// order is backup power source, battery, status, condition, serial number, then error
		/// code.
		/// </summary>
		private DriveArrayCache getCacheStatus()
		{
			DriveArrayCache cache = new DriveArrayCache();

            string battery = this.snmpWrapper.getSingle(global::SNMP.Compaq.DriveControllerAccelerator.battery);
            if (raidController != null && battery != null)
            {
                int batteryCondition = Converter.toInt(battery, 0);
                cache.battery = batteryCondition;
                cache.serialNumber = raidController.serialNumber;

                int status = Converter.toInt(snmpWrapper.getSingle(global::SNMP.Compaq.DriveControllerAccelerator.status), 0);
                cache.status = status;

                int condition = Converter.toInt(snmpWrapper.getSingle(global::SNMP.Compaq.DriveControllerAccelerator.condition), 0);
                cache.condition = condition;

                int onBoardPowerSource = Converter.toInt(snmpWrapper.getSingle(global::SNMP.Compaq.DriveControllerAccelerator.backupPowerSource), 0);
                cache.backupPowerSource = onBoardPowerSource;

                int errorCode = Converter.toInt(snmpWrapper.getSingle(global::SNMP.Compaq.DriveControllerAccelerator.errorCode), 0);
                cache.errorCode = errorCode;


                string backupStr = Converter.intToString(onBoardPowerSource);
                trigger.Append(backupStr).Append("|");

                string batteryStr = Converter.intToString(batteryCondition);
                trigger.Append(batteryStr).Append("|");

                string statusStr = Converter.intToString(status);
                trigger.Append(statusStr).Append("|");

                string conditionStr = Converter.intToString(condition);
                trigger.Append(conditionStr).Append("|");

                trigger.Append(cache.serialNumber).Append("|");

                string errorStr = Converter.intToString(errorCode);
                trigger.Append(errorStr).Append("|");

                return cache;
            }
            else
            {
                log("Failed to get raid cache info: " + snmpWrapper.getLastError());
                return null;
            }

		}

		/// <summary>
		/// Same formatting as the inline trigger appends: the value followed by "|", with integers
		/// converted by Converter.intToString.
		/// </summary>
		private void addTrigger(int value)
		{
			string intStr = Converter.intToString(value);
			trigger.Append(intStr).Append("|");
		}
		private void addTrigger(string value)
		{
			trigger.Append(value).Append("|");
		}

		/// <summary>
		/// Applies only when SNMP reports mirroring. It compares the logical drive size to the
		/// first disk's size using a 5% tolerance. For a disk size of 1000 the tolerance is 50: a
		/// logical size of 980 keeps mirroring, and a logical size of 1990 is within 10 of 2000, so
		/// it becomes Raid10. Any other size also becomes Raid10.
		/// </summary>
		private void validateRaid(List<Harddisk> hds)
		{
			if (raidController != null && raidController.faultTolerance == (int)RaidController.FaultToleranceEnum.Mirroring)
			{
				int diskSize = (hds[0]).physicalSize;
				int tolerance = (int)((double)diskSize * 0.05);
				if (Math.Abs(diskSize - raidController.logicalDriveSize) < tolerance)
				{
					log("validateRaid Mirror detected");
				}
				else if (Math.Abs((diskSize << 1) - raidController.logicalDriveSize) < tolerance)
				{
					log("validateRaid Raid10 detected.");
                    raidController.faultTolerance = (int)RaidController.FaultToleranceEnum.Raid10;

				}
				else
				{
                    log("validateRaid Defaulting to raid10");
					// trust SNMP, ignore any reservation bytes and just assume raid10
					raidController.faultTolerance = (int)RaidController.FaultToleranceEnum.Raid10;
				}
			}
		}

		/// <summary>
		/// Returns false without acting while the interval since the last attempt has not passed.
		/// The return value counts only the AMS and SMA stop and start steps; the SNMP restart
		/// result is logged but does not affect it.
		/// </summary>
		private bool checkAndFixServices()
		{
			// safe and reliable check with timestamp
			if (!intervalSinceTimestampReached(retryServicesFixIntervalSeconds))
			{
				log("We have tried fixing the services recently trying again every: " + retryServicesFixIntervalSeconds + " seconds");
				return false;
			}

			Service_Manager service_Manager = new Service_Manager();

			// check snmp service
			string service = "SNMP";
			// Only logged; SNMP is restarted below whether or not it is running.
			if (service_Manager.getServiceState(service) == Service_Manager.ServiceState.Running)
			{
				base.log("SNMP service is running.");
			}

			if (service_Manager.restartService(service, 2u))
			{
				base.log("SNMP service restarted.");
			}
			else
			{
				base.log("Failed to restart SNMP service.");
			}

			string amsService = "AMS";
			// The startup mode is checked and set to Automatic only when the service is not
			// running. Both AMS and SMA are then stopped and started below in either case.
			if (service_Manager.getServiceState(amsService) == Service_Manager.ServiceState.Running)
			{
				base.log("AMS service is running.");
			}
			else
			{
				Service_Manager.ServiceStartup startup = service_Manager.getServiceStartup(amsService);
				log("AMS startup: " + (int)startup);
				if (startup != Service_Manager.ServiceStartup.Automatic)
				{
					bool succ = service_Manager.configureServiceStartup(amsService, Service_Manager.ServiceStartup.Automatic);
					if (succ)
					{
						log("AMS service startup set to Automatic.");
					}
					else
					{
						log("Failed to set AMS service startup to automatic.");
					}
				}
                else
                {
                    log("AMS service startup config ok.");
                }
			}

			string smaService = "SMA";
			if (service_Manager.getServiceState(smaService) == Service_Manager.ServiceState.Running)
			{
				log("SMA service is running.");
			}
			else
			{
				Service_Manager.ServiceStartup startup = service_Manager.getServiceStartup(smaService);
				log("SMA startup: " + (int)startup);
				if (startup != Service_Manager.ServiceStartup.Automatic)
				{
					bool succ = service_Manager.configureServiceStartup(smaService, Service_Manager.ServiceStartup.Automatic);
					if (succ)
					{
						log("SMA service startup set to Automatic.");
					}
					else
					{
						log("Failed to set SMA service startup to automatic.");
					}
				}
                else
                {
                    log("SMA service startup config ok.");
                }
			}


			log("Restarting AMS and SMA services");

			// stop both
			bool stoppedAMS = service_Manager.stopServiceRetries(amsService, 2u);
			log(stoppedAMS ? "AMS service stopped" : "Failed to stop AMS service");
			bool stoppedSMA = service_Manager.stopServiceRetries(smaService, 2u);
			log(stoppedSMA ? "SMA service stopped" : "Failed to stop SMA service");

			// start
			bool startedAMS = service_Manager.startServiceRetries(amsService, 2u);
			log(startedAMS ? "AMS service started" : "Failed to start AMS service");
			bool startedSMA = service_Manager.startServiceRetries(smaService, 2u);
			log(startedSMA ? "SMA service started" : "Failed to start SMA service");


			// True only when all four stop and start calls succeeded.
			bool result = stoppedAMS && stoppedSMA && startedAMS && startedSMA;

			log(result ? "Success restarting services" : "Failed to restart services");
			// Written whether the repair worked or not, so a failed attempt also blocks new
			// attempts for the full interval.
			writeTimestamp();

			return result;
		}
	}
}
