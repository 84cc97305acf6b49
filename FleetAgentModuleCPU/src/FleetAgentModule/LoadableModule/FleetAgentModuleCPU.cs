/*
 * Measures CPU load, keeps a rolling history of readings in the registry and triggers mail when
 * the load crosses a high or low band. run samples the load, adds it to CPUloads and merges in the
 * stored history from the \cpu subkey. It then takes 60- and 120-minute averages, rewrites the
 * history and builds the cpuload= string, while the 25-minute average feeds getCpuFlip.
 * calcAverage marks entries as relevant and storeValues keeps only those, so the averages must be
 * taken before storing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using FleetAgentModule;

namespace FleetAgentModule.LoadableModule
{
	public class FleetAgentModuleCPU : AFleetAgentModule
	{
		public FleetAgentModuleCPU()
		{
			FleetAgentModuleMetaData fleetAgentModuleMetaData = new FleetAgentModuleMetaData();
			this.metadata = fleetAgentModuleMetaData;
			fleetAgentModuleMetaData.APIVersion = 1;
			this.metadata.name = base.GetType().Name;
			this.CPUloads = new List<CPUload>();
			this.alwaysInclude = true;
		}

		public override ExecutionResult run(bool force)
		{
			if (this.logging != null)
			{
				this.logging(this.metadata.ToString() + " started.");
			}
			CPULoadData cpuloadData = new CPULoadData();
			cpuloadData.current = this.getCPUload();
			// History lives one level below the shared plugin key. getCpuFlip briefly resets to
			// the base key and then restores this path.
			this.moduleReg.subKey = this.moduleReg.subKey + "\\cpu";
			this.addCPUload(cpuloadData.current);
			this.loadCPUhistory();
			cpuloadData.hourAverage = this.calcAverage(60);
			cpuloadData.twoHourAverage = this.calcAverage(120);
			int load = this.calcAverage(25);
			cpuloadData.numReadings = this.CPUloads.Count;
			this.storeValues();
			// Example: current 42, hour average 37, two-hour average 35 and 80 readings give
			// "cpuload=42|37|35|80".
			this.data = "cpuload=" + cpuloadData.ToString();
			this.executionResult = ExecutionResult.NO_NEW_DATA;
			bool cpuFlip = this.getCpuFlip(load);
			if (force || cpuFlip)
			{
				this.triggerMail = true;
				this.executionResult = ExecutionResult.SUCCESS;
			}
			return this.executionResult;
		}

		/// <summary>
		/// Applies hysteresis. A load above 95 sets the stored flag to 1, a load below 80 sets it
		/// to 0, and 80 to 95 leaves it untouched and reports no flip. A missing flag reads as 0,
		/// so a first reading of 97 writes 1 and returns true, and a later 90 returns false.
		/// </summary>
		private bool getCpuFlip(int load)
		{
			string subKey = this.moduleReg.subKey;
			this.moduleReg.reset();
			int oldOverflow = this.moduleReg.ReadW("cpuOverflow", 0);
			bool result;
			int overflow;
			if (load > 95)
			{
				overflow = 1;
			}
			else
			{
				if (load < 80)
				{
					overflow = 0;
				}
				else
				{
					this.moduleReg.subKey = subKey;
					result = false;
					return result;
				}
			}
			this.moduleReg.WriteW("cpuOverflow", overflow);
			this.moduleReg.subKey = subKey;
			result = (oldOverflow != overflow);
			return result;
		}

		private int getCPUload()
		{
			using PerformanceCounter performanceCounter = new PerformanceCounter("Processor", "% Idle Time", "_Total");
			// The first NextValue of a new counter only sets its baseline, so its result is thrown
			// away.
			performanceCounter.NextValue();
			float[] loads = new float[10];
			int fullLoads = 0;
			int reading = 0;
			do
			{
				Module1.Sleep(100u);
				float load = (float)(100.0 - (float)Math.Round((double)performanceCounter.NextValue(), 2));
				if (load < 0.0)
				{
					load = 0f;
				}
				loads[reading] = load;
				if (load >= 98.0)
				{
					fullLoads++;
				}
				reading++;
			}
			while (reading <= 9);
			int result;
			// More than two of the ten samples at 98 or above count as full load and return 100 at
			// once. Otherwise the mean is rounded half to even: samples summing 475 give 47.5,
			// which becomes 48.
			if (fullLoads > 2)
			{
				result = 100;
			}
			else
			{
				double sum = 0.0;
				int i = 0;
				do
				{
					sum = (double)loads[i] + sum;
					i++;
				}
				while (i <= 9);
				sum = Math.Round(sum / 10.0, 0);
				if (sum < 0.0)
				{
					sum = 0.0;
				}
				result = (int)sum;
			}
			return result;
		}

		private void addCPUload(int load)
		{
			string dmtfDateTime = ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now);
			CPUload cpuload = new CPUload();
			cpuload.setTime(dmtfDateTime);
			cpuload.load = load;
			cpuload.relevant = true;
			this.CPUloads.Add(cpuload);
		}

		/// <summary>
		/// Value names that are not DMTF timestamps are skipped. So are loads outside 0 to 100,
		/// including the -1 that ReadW returns when a value can't be read as an integer.
		/// </summary>
		private bool loadCPUhistory()
		{
			string[] array = this.moduleReg.ListKeys();
			for (int i = 0; i < array.Length; i++)
			{
				string value = array[i];
				CPUload cpuload = new CPUload();
				if (cpuload.setTime(value))
				{
					int load = this.moduleReg.ReadW(value, -1);
					cpuload.load = load;
					if (load >= 0 && load <= 100)
					{
						this.CPUloads.Add(cpuload);
					}
				}
			}
			return this.CPUloads.Count > 1;
		}

		/// <summary>
		/// The argument counts minutes, so 60 covers the last hour. The mean is truncated by
		/// integer division, and an empty window gives 0.
		/// </summary>
		private int calcAverage(int hours)
		{
			DateTime threshold = DateTime.Now.AddMinutes(-hours);
			int count = 0;
			int sum = 0;
			foreach (CPUload current in this.CPUloads)
			{
				if ((DateTime)current.time >= threshold)
				{
					sum += current.load;
					count++;
					current.relevant = true;
				}
			}
			int result;
			if (count == 0)
			{
				result = 0;
			}
			else
			{
				result = sum / count;
			}
			return result;
		}

		/// <summary>
		/// Clears every value in the cpu subkey and writes back only the relevant entries, keyed by
		/// DMTF timestamp. Readings older than the widest window run uses, 120 minutes, are dropped
		/// here.
		/// </summary>
		private void storeValues()
		{
			string[] array = this.moduleReg.ListKeys();
			for (int i = 0; i < array.Length; i++)
			{
				this.moduleReg.DeleteValue(array[i]);
			}
			foreach (CPUload current in this.CPUloads)
			{
				if (current.relevant)
				{
					this.moduleReg.WriteW(current.getTime(), current.load);
				}
			}
		}

		protected List<CPUload> CPUloads;
	}
}
