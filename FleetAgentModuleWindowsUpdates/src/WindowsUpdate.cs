using System;

/// <summary>
/// an installed Windows update
/// </summary>
public class WindowsUpdate
{
        public string Title;
        public DateTime Date;

        public override string ToString()
        {
                // Title and Date are joined by "|"; HH gives a 24-hour clock, so the text carries
                // no AM/PM marker.
                return Title + "|" + Date.ToString("yyyy-MM-dd HH:mm:ss");
        }
}

/// <summary>
/// a hotfix as WMI Win32_QuickFixEngineering lists it
/// </summary>
public class WindowsHotFix
{
        public string Description;
        public string HotFixID;
        public string InstalledOn;

        public override string ToString()
        {
                // Fields are joined by "|" in the order ID, Description, InstalledOn.
                return HotFixID + "|" + Description + "|" + InstalledOn;
        }
}
