/*
 * Holds a module's name, API version and a version string taken from the executing assembly's file
 * version, which ToString joins as "name - version - API n".
 */
namespace FleetAgentModule
{
    public class FleetAgentModuleMetaData
    {
        public string version;
        public int APIVersion;
        public string name;

        public FleetAgentModuleMetaData()
        {
            System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo
                .GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            version = fvi.FileMajorPart + "." + fvi.FileMinorPart + "." + fvi.FileBuildPart;
        }

        public override string ToString()
        {
            return name + " - " + version + " - API " + APIVersion;
        }
    }
}
