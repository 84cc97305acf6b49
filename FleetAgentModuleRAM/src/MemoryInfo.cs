/*
 * Carries one memory snapshot as ten numeric fields and converts it to and from a pipe-delimited
 * string. ToString writes the fields in a fixed order and fromString reads them back by position,
 * so both must keep the same order. The string constructor parses at once and leaves fields at
 * zero when parsing fails.
 */
using System;

public class MemoryInfo
{
    public int loadPercentage;
    public long totalPhysical;
    public long availablePhysical;
    public long totalPageFile;
    public long availablePageFile;
    public long totalVirtual;
    public long availableVirtual;
    public long availableExtendedVirtual;
    public int pageFaultsPersec;
    public int pagesInputPersec;

    public MemoryInfo(string data)
    {
        // The result of fromString is discarded, so a rejected string leaves the default zeros.
        fromString(data);
    }

    public MemoryInfo()
    {
        loadPercentage = 0;
        totalPhysical = 0;
        availablePhysical = 0;
        totalPageFile = 0;
        availablePageFile = 0;
        totalVirtual = 0;
        availableVirtual = 0;
        availableExtendedVirtual = 0;
    }

    public override string ToString()
    {
        string delimiter = "|";

        // The order is load, total/available physical, total/available page file, total/available
        // virtual, extended virtual, page faults, pages input, e.g. "42|16384|9500|...|12|3".
        return loadPercentage + delimiter +
               totalPhysical + delimiter +
               availablePhysical + delimiter +
               totalPageFile + delimiter +
               availablePageFile + delimiter +
               totalVirtual + delimiter +
               availableVirtual + delimiter +
               availableExtendedVirtual + delimiter + 
               pageFaultsPersec + delimiter + 
               pagesInputPersec;
    }

    public bool fromString(string _string)
    {
        string[] mem_data = _string.Split('|');
        // Fewer than ten parts is rejected with no field changed; parts beyond the tenth are
        // ignored.
        if (mem_data.Length >= 10)
        {
            totalPhysical = Convert.ToInt64(mem_data[1]);
            // A zero total physical value rejects the string, but totalPhysical has already been
            // overwritten with 0 while the other fields keep their old values.
            if (totalPhysical == 0)
            {
                return false;
            }

            // Non-numeric parts make Convert throw, which leaves earlier fields already assigned.
            loadPercentage = Convert.ToInt32(mem_data[0]);
            availablePhysical = Convert.ToInt64(mem_data[2]);
            totalPageFile = Convert.ToInt64(mem_data[3]);
            availablePageFile = Convert.ToInt64(mem_data[4]);
            totalVirtual = Convert.ToInt64(mem_data[5]);
            availableVirtual = Convert.ToInt64(mem_data[6]);
            availableExtendedVirtual = Convert.ToInt64(mem_data[7]);
            pageFaultsPersec = Convert.ToInt32(mem_data[8]);
            pagesInputPersec = Convert.ToInt32(mem_data[9]);
            return true;
        }
        return false;
    }
}
