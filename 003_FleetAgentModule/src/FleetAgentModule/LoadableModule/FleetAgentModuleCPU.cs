using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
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

		public override ExecutionResult run([MarshalAs(UnmanagedType.U1)] bool force)
		{
			bool flag = this.logging != null;
			if (flag)
			{
				this.logging.Invoke(this.metadata.ToString() + " started.");
			}
			CPULoadData cpuloadData = new CPULoadData();
			cpuloadData.current = this.getCPUload();
			this.moduleReg.subKey = this.moduleReg.subKey + "\\cpu";
			this.addCPUload(cpuloadData.current);
			this.loadCPUhistory();
			cpuloadData.hourAverage = this.calcAverage(60);
			cpuloadData.twoHourAverage = this.calcAverage(120);
			int load = this.calcAverage(25);
			cpuloadData.numReadings = this.CPUloads.Count;
			this.storeValues();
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

		[return: MarshalAs(UnmanagedType.U1)]
		private bool getCpuFlip(int load)
		{
			string subKey = this.moduleReg.subKey;
			this.moduleReg.reset();
			int num = this.moduleReg.ReadW("cpuOverflow", 0);
			bool result;
			int num2;
			if (load > 95)
			{
				num2 = 1;
			}
			else
			{
				if (load < 80)
				{
					num2 = 0;
				}
				else
				{
					this.moduleReg.subKey = subKey;
					result = false;
					return result;
				}
			}
			this.moduleReg.WriteW("cpuOverflow", num2);
			this.moduleReg.subKey = subKey;
			result = (num != num2);
			return result;
		}

		private int getCPUload()
		{
			using PerformanceCounter performanceCounter = new PerformanceCounter("Processor", "% Idle Time", "_Total");
			performanceCounter.NextValue();
			float[] array = new float[10];
			int num = 0;
			int num2 = 0;
			do
			{
				Module1.Sleep(100u);
				float num3 = (float)(100.0 - (float)Math.Round((double)performanceCounter.NextValue(), 2));
				bool flag = (double)num3 < 0.0;
				if (flag)
				{
					num3 = 0f;
				}
				array[num2] = num3;
				bool flag2 = (double)num3 >= 98.0;
				if (flag2)
				{
					num++;
				}
				num2++;
			}
			while (num2 <= 9);
			bool flag3 = num > 2;
			int result;
			if (flag3)
			{
				result = 100;
			}
			else
			{
				double num4 = 0.0;
				int num5 = 0;
				do
				{
					num4 = (double)array[num5] + num4;
					num5++;
				}
				while (num5 <= 9);
				num4 = Math.Round(num4 / 10.0, 0);
				bool flag4 = num4 < 0.0;
				if (flag4)
				{
					num4 = 0.0;
				}
				result = (int)num4;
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

		[return: MarshalAs(UnmanagedType.U1)]
		private bool loadCPUhistory()
		{
			string[] array = this.moduleReg.ListKeys();
			int num = 0;
			int num2 = array.Length - 1;
			for (int i = num; i <= num2; i++)
			{
				string value = array[i];
				CPUload cpuload = new CPUload();
				bool flag = cpuload.setTime(value);
				if (flag)
				{
					int num3 = this.moduleReg.ReadW(value, -1);
					cpuload.load = num3;
					bool flag2 = num3 >= 0 && num3 <= 100;
					if (flag2)
					{
						this.CPUloads.Add(cpuload);
					}
				}
			}
			return this.CPUloads.Count > 1;
		}

		private int calcAverage(int hours)
		{
			DateTime threshold = DateTime.Now.AddMinutes((double)(-(double)hours));
			int num = 0;
			int num2 = 0;
			List<CPUload>.Enumerator enumerator = this.CPUloads.GetEnumerator();
			while (enumerator.MoveNext())
			{
				CPUload current = enumerator.Current;
				bool flag = (DateTime)current.time >= threshold;
				if (flag)
				{
					num2 += current.load;
					num++;
					current.relevant = true;
				}
			}
			bool flag2 = num == 0;
			int result;
			if (flag2)
			{
				result = 0;
			}
			else
			{
				result = num2 / num;
			}
			return result;
		}

		private void storeValues()
		{
			string[] array = this.moduleReg.ListKeys();
			int num = 0;
			int num2 = array.Length - 1;
			for (int i = num; i <= num2; i++)
			{
				this.moduleReg.DeleteValue(array[i]);
			}
			List<CPUload>.Enumerator enumerator = this.CPUloads.GetEnumerator();
			while (enumerator.MoveNext())
			{
				CPUload current = enumerator.Current;
				bool relevant = current.relevant;
				if (relevant)
				{
					this.moduleReg.WriteW(current.getTime(), current.load);
				}
			}
		}

		protected List<CPUload> CPUloads;
	}
}
