/*
 * Defines the base every agent module derives from: a subclass implements run, fills the protected
 * data field and sets executionResult. The base supplies metadata, an optional logging callback
 * and change detection. Change detection stores one hash string per module in a fixed
 * HKEY_LOCAL_MACHINE key, under a value named after the concrete class followed by "Hash".
 * checkIfDataChanged compares against that stored hash and writeHashToRegistry replaces it.
 */
using System;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace FleetAgentModule
{
	public enum ExecutionResult: int {
		SUCCESS = 4,
		PARTIAL_SUCCESS = 3,
		NO_NEW_DATA = 2,
		FAILURE = 1,
		UNKNOWN = 0
	};

	public abstract class AFleetAgentModule
	{
		protected static string FleetAgentModuleRegKey = @"SOFTWARE\Elvizo\PatchReporter\Plugins";

		public delegate void LogMessage(string name);
		public LogMessage logging;

		protected _Registry moduleReg;
		protected String dataHashKey;
		protected String data;
		public FleetAgentModuleMetaData metadata;
		public ExecutionResult executionResult;
		public bool triggerMail;
		public bool alwaysInclude;
		
		
		public AFleetAgentModule() {
			this.metadata = new FleetAgentModuleMetaData();
			this.moduleReg = new _Registry("HKEY_LOCAL_MACHINE", AFleetAgentModule.FleetAgentModuleRegKey);
			this.dataHashKey = this.GetType().Name + "Hash";
			this.triggerMail = false;
			this.alwaysInclude = false;
			this.executionResult = ExecutionResult.UNKNOWN;
		}
		
		public abstract ExecutionResult run(bool force);

		public String getData() {
			return data;
		}
		
		protected void log(String text) {
			if (logging != null) {
				logging(text);
			}
		}
		
		// write the hash of the current data to the registry
		protected bool writeHashToRegistry(String hashedData)
		{
			return moduleReg.Write(dataHashKey, hashedData);
		}

		//check the hash with the hash from the registry and return true or false

		protected bool checkIfDataChanged(String newHash)
		{
			string oldHash = moduleReg.Read(dataHashKey);

			// A missing or empty stored hash counts as changed, so a module with nothing stored
			// yet reports new data.
			if (string.IsNullOrEmpty(oldHash))
			{
				return true;
			}
			
			return oldHash.Equals(newHash) ? false : true;
		}
	}
}
