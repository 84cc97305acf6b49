/*
 * Base for modules that gather data and report whether it changed since their last run. The
 * constructor binds a registry key under HKEY_LOCAL_MACHINE and names the stored hash after the
 * concrete type. Subclasses implement run: they fill data, pass a new hash to checkIfDataChanged
 * and then store it. Log text goes through the optional logging delegate.
 */
using System;

namespace FleetAgentModule
{
	public abstract class AFleetAgentModule
	{
		protected _Registry moduleReg;
		protected String dataHashKey;
		protected String data;

		public FleetAgentModuleMetaData metadata;
		public ExecutionResult executionResult;
		public bool triggerMail;
		public bool alwaysInclude;

		public delegate void LogMessage(String name);
		public LogMessage logging = null;
		protected static String FleetAgentModuleRegKey = @"SOFTWARE\Elvizo\PatchReporter\Plugins";

		public AFleetAgentModule()
		{
			metadata = new FleetAgentModuleMetaData();
			//registry always local, just need Admin
			moduleReg = new _Registry("HKEY_LOCAL_MACHINE", FleetAgentModuleRegKey);
			// For FleetAgentModuleNetwork the value name becomes FleetAgentModuleNetworkHash.
			dataHashKey = GetType().Name + "Hash";
			triggerMail = false;
			alwaysInclude = false;
			executionResult = ExecutionResult.UNKNOWN;
		}



		//run if it has new data

		public abstract ExecutionResult run(bool force);


		public String getData()
		{
			return data;
		}

		protected void log(String text)
		{
			if (logging != null)
				logging(text);
		}

		protected bool writeHashToRegistry(String hashedData)
		{
			return moduleReg.Write(dataHashKey, hashedData);
		}

		protected bool checkIfDataChanged(String newHash)
		{
			String currentHash = moduleReg.Read(dataHashKey);
			// With no stored hash the data counts as changed, so a first run reports new data.
			if (string.IsNullOrEmpty(currentHash))
				return true;

			return !currentHash.Equals(newHash);
		}
	}
}
