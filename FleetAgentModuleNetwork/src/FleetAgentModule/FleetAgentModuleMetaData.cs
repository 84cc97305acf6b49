/*
 * Describes a module by name, API version and a version string. The version string is built from
 * the file version of the assembly that contains this code.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace FleetAgentModule
{
	public class FleetAgentModuleMetaData
	{
		public String version;
		public int APIVersion;
		public String name;

		

		public FleetAgentModuleMetaData()
		{
			var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			version = versionInfo.FileMajorPart + "." + versionInfo.FileMinorPart + "." + versionInfo.FileBuildPart;
		}

		public override string ToString()
		{
			// Example: "FleetAgentModuleNetwork - 2.1.5 - API 1".
			return name + " - "+ version+ " - API "+ APIVersion;
		}
	}
}
