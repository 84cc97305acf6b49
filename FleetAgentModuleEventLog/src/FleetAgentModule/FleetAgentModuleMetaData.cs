/*
 * Holds a module's name, API version and a version string, which the constructor builds from the
 * executing assembly's file major, minor and build parts (for example 1.2.3).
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
		public string name;
		
		public FleetAgentModuleMetaData()
		{
			FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			this.version = fvi.FileMajorPart + "."+ fvi.FileMinorPart + "." +fvi.FileBuildPart;
		}

		public override string ToString()
		{
			return this.name + " - " + this.version + " - API " + this.APIVersion;
		}
	}
}
