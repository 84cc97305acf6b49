// Stand-in for the Windows Update Agent (WUApiLib, a COM service of Windows), with only the
// members the WindowsUpdates module calls. The update history is read from the file
// history.txt in the folder named by WUA_HISTORY, one entry a line:
//   yyyy-MM-dd HH:mm:ss|Installation or Uninstallation|Succeeded or Failed|title
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WUApiLib
{
    public enum UpdateOperation { uoInstallation = 1, uoUninstallation = 2 }

    public enum OperationResultCode { orcNotStarted = 0, orcInProgress = 1, orcSucceeded = 2, orcSucceededWithErrors = 3, orcFailed = 4, orcAborted = 5 }

    public interface IUpdateHistoryEntry
    {
        string Title { get; }
        DateTime Date { get; }
        UpdateOperation Operation { get; }
        OperationResultCode ResultCode { get; }
    }

    public interface IUpdateHistoryEntryCollection : IEnumerable
    {
        int Count { get; }
        IUpdateHistoryEntry this[int index] { get; }
    }

    public interface IUpdateSearcher
    {
        int GetTotalHistoryCount();
        IUpdateHistoryEntryCollection QueryHistory(int startIndex, int count);
    }

    public class UpdateSession
    {
        public IUpdateSearcher CreateUpdateSearcher() { return new HistorySearcher(); }
    }

    internal class HistoryEntry : IUpdateHistoryEntry
    {
        public string Title { get; set; }
        public DateTime Date { get; set; }
        public UpdateOperation Operation { get; set; }
        public OperationResultCode ResultCode { get; set; }
    }

    internal class HistoryCollection : List<IUpdateHistoryEntry>, IUpdateHistoryEntryCollection
    {
        public HistoryCollection(IEnumerable<IUpdateHistoryEntry> entries) : base(entries) { }
    }

    internal class HistorySearcher : IUpdateSearcher
    {
        private static List<IUpdateHistoryEntry> history()
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("WUA_HISTORY") ?? "", "history.txt");
            if (!File.Exists(file))
                return new List<IUpdateHistoryEntry>();
            // Only Succeeded maps to succeeded and every other result to failed, so this stub
            // never yields the in-progress, aborted or succeeded-with-errors entries the Windows
            // agent can report.
            return File.ReadAllLines(file).Where(l => l.Trim().Length > 0).Select(l => l.Split(new[] { '|' }, 4)).Select(f => (IUpdateHistoryEntry)new HistoryEntry
            {
                Date = DateTime.SpecifyKind(DateTime.ParseExact(f[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), DateTimeKind.Utc),
                Operation = f[1] == "Installation" ? UpdateOperation.uoInstallation : UpdateOperation.uoUninstallation,
                ResultCode = f[2] == "Succeeded" ? OperationResultCode.orcSucceeded : OperationResultCode.orcFailed,
                Title = f[3],
            }).OrderByDescending(e => e.Date).ToList();
        }

        public int GetTotalHistoryCount() { return history().Count; }

        public IUpdateHistoryEntryCollection QueryHistory(int startIndex, int count)
        {
            return new HistoryCollection(history().Skip(startIndex).Take(count));
        }
    }
}
