namespace FleetAgentModule.LoadableModule
{
    /// <summary>
    /// the installed NOAD and Skyfile mail (AUTOSYNC.EXE) versions
    /// </summary>
    public class SkyfileVersions
    {
        public string NOAD;
        public string mail;

        public override string ToString()
        {
            // A null part shows as empty, for example "Skyfile=|4.2.10".
            return "Skyfile=" + NOAD + "|" + mail;
        }
    }
}
