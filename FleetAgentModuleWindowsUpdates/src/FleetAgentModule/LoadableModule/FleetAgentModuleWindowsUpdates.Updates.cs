using System.Collections.Generic;
using WUApiLib;

namespace FleetAgentModule.LoadableModule
{
        public partial class FleetAgentModuleWindowsUpdates
        {
                /// <summary>
                /// the updates installed on this machine, from the Windows Update Agent's history
                /// </summary>
                private List<WindowsUpdate> getWindowsUpdates()
                {
                        // Only successful installations are kept, so failed entries and other
                        // operations are skipped. An empty history returns before QueryHistory is
                        // called.
                        List<WindowsUpdate> updates = new List<WindowsUpdate>();
                        IUpdateSearcher searcher = new UpdateSession().CreateUpdateSearcher();
                        int count = searcher.GetTotalHistoryCount();
                        if (count == 0) { return updates; }
                        foreach (IUpdateHistoryEntry entry in searcher.QueryHistory(0, count))
                        {
                                if (entry.Operation == UpdateOperation.uoInstallation && entry.ResultCode == OperationResultCode.orcSucceeded)
                                {
                                        updates.Add(new WindowsUpdate { Title = entry.Title, Date = entry.Date });
                                }
                        }
                        return updates;
                }
        }
}
