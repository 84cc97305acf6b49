namespace FleetAgentModule.LoadableModule
{
    public partial class FleetAgentModuleRAM
    {
        /// <summary>
        /// the memory figures WMI gives (sizes in KB) and the load from total and free physical memory
        /// </summary>
        private MemoryInfo getMemoryInfo()
        {
            MemoryInfo memoryInfo = new MemoryInfo();
            _WMI wmi = new _WMI();
            string[] os = new string[0];
            string[] osProperties = { "TotalVisibleMemorySize", "FreePhysicalMemory", "SizeStoredInPagingFiles", "FreeSpaceInPagingFiles", "TotalVirtualMemorySize", "FreeVirtualMemory" };
            // The query returns one string per property for each object found, in osProperties
            // order. So os[0] through os[5] match the six names, and the length check keeps those
            // indexes in range. A field whose value fails to parse is set to 0.
            if (wmi.query(wmi.defaultNamespace, "SELECT * FROM Win32_OperatingSystem", osProperties, ref os, true) && os.Length >= osProperties.Length)
            {
                long.TryParse(os[0], out memoryInfo.totalPhysical);
                long.TryParse(os[1], out memoryInfo.availablePhysical);
                long.TryParse(os[2], out memoryInfo.totalPageFile);
                long.TryParse(os[3], out memoryInfo.availablePageFile);
                long.TryParse(os[4], out memoryInfo.totalVirtual);
                long.TryParse(os[5], out memoryInfo.availableVirtual);
            }
            string[] perf = new string[0];
            if (wmi.query(wmi.defaultNamespace, "SELECT * FROM Win32_PerfFormattedData_PerfOS_Memory", new[] { "PageFaultsPersec", "PagesInputPersec" }, ref perf, true) && perf.Length >= 2)
            {
                memoryInfo.pageFaultsPersec = Module1.parseIntOrDefault(perf[0], 0);
                memoryInfo.pagesInputPersec = Module1.parseIntOrDefault(perf[1], 0);
            }
            if (memoryInfo.totalPhysical > 0)
            {
                // This is the used share of physical memory, rounded down. For example, total
                // 16000000 KB and free 2000000 KB give 14000000*100/16000000 = 87. When the total
                // is 0 the step is skipped to avoid dividing by zero, and loadPercentage is left
                // untouched.
                memoryInfo.loadPercentage = (int)((memoryInfo.totalPhysical - memoryInfo.availablePhysical) * 100 / memoryInfo.totalPhysical);
            }
            return memoryInfo;
        }
    }
}
