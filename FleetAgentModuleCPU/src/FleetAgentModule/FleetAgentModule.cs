/*
 * Defines the base type for loadable agent modules and the metadata record each one carries. A
 * module's run(force) fills data, sets executionResult and may set triggerMail, and callers then
 * read getData(). Every module shares one registry location under HKEY_LOCAL_MACHINE and keeps its
 * own hash value there. checkIfDataChanged and writeHashToRegistry let a module compare new data
 * with the last stored hash.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace FleetAgentModule
{
	public class FleetAgentModuleMetaData
	{
		public FleetAgentModuleMetaData()
		{
			FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			this.version = versionInfo.FileMajorPart + "." + versionInfo.FileMinorPart + "." + versionInfo.FileBuildPart;
		}

		public override string ToString()
		{
			return this.name + " - " + this.version + " - API " + this.APIVersion.ToString();
		}

		public string version;

		public int APIVersion;

		public string name;
	}

	public abstract class AFleetAgentModule
	{
		public AFleetAgentModule()
		{
			this.metadata = new FleetAgentModuleMetaData();
			this.moduleReg = new _Registry("HKEY_LOCAL_MACHINE", AFleetAgentModule.FleetAgentModuleRegKey);
			// GetType() returns the runtime type, so a subclass named FleetAgentModuleCPU keeps
			// its hash under the value FleetAgentModuleCPUHash.
			this.dataHashKey = base.GetType().Name + "Hash";
			this.triggerMail = false;
			this.alwaysInclude = false;
			this.executionResult = ExecutionResult.UNKNOWN;
		}

		public string getData()
		{
			return this.data;
		}

		protected void log(string text)
		{
			if (this.logging != null)
			{
				this.logging(text);
			}
		}

		protected bool writeHashToRegistry(string hashedData)
		{
			return this.moduleReg.Write(this.dataHashKey, hashedData);
		}

		protected bool checkIfDataChanged(string newHash)
		{
			string value = this.moduleReg.Read(this.dataHashKey);
			bool result;
			// A missing or empty stored hash counts as changed, so a module with no stored hash
			// always sees new data.
			if (string.IsNullOrEmpty(value))
			{
				result = true;
			}
			else
			{
				result = !value.Equals(newHash);
			}
			return result;
		}

		public abstract ExecutionResult run(bool force);

		public AFleetAgentModule.LogMessage logging;

		protected _Registry moduleReg;

		protected string dataHashKey;

		protected string data;

		public FleetAgentModuleMetaData metadata;

		public ExecutionResult executionResult;

		public bool triggerMail;

		public bool alwaysInclude;

		protected static string FleetAgentModuleRegKey = "SOFTWARE\\Elvizo\\PatchReporter\\Plugins";

		public delegate void LogMessage(string name);
	}
}
