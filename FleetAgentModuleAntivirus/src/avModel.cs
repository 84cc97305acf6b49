/*
 * Describes one antivirus product reported by WMI and serializes it as five pipe-separated fields.
 * ToString writes name|productState|reporting exe file name|DMTF time|0 when time is set, and
 * name|productState|file name|0|timestamp otherwise. fromString reads that shape back.
 */
using FleetAgentCommon;
using System;
using System.IO;
using System.Management;


public class avModel {
	public enum States {
		Unknown = 4,
		Snoozed = 3,
		On = 2,
		Expired = 1,
		Off = 0
	};
	protected string DmtfTime = null;

    public string displayName;
    public string instanceGuid;
    public string pathToSignedProductExe;
    public string pathToSignedReportingExe;
    public uint productState;
    public string timestamp;
	public ValueType time;
	public bool report;
	public bool upToDate = false;
    public bool isAntivirus;
    public bool isFirewall;
    public bool isAntispyware;
	public States state;
    public int idWscName = -1;
    public int idWscStatus = -1;

    public override string ToString() {
		if (time != null) {
			DmtfTime = System.Management.ManagementDateTimeConverter.ToDmtfDateTime((DateTime)time);
		}else {
			DmtfTime = null;
		}

		// Only the file name is written, so after a round trip pathToSignedReportingExe holds just
		// the name.
		string fileName = Path.GetFileName(pathToSignedReportingExe);
		string sep = "|";
		if (DmtfTime != null) {
			return displayName + sep + productState + sep + fileName + sep + DmtfTime + sep + "0";
		}
		return displayName + sep + productState + sep + fileName + sep + "0" + sep + timestamp;
    }

	public bool fromString(string @string) {
		string[] spts;
		DateTime tm;
		string smt, dmt;
		spts = @string.Split('|');
		if (spts.Length >= 5) {
			this.displayName = spts[0];
			string u = spts[1];
			this.productState = Utilities.str2uint(u, 0);
			this.pathToSignedReportingExe = spts[2];
			// A fifth field of 0 marks the DMTF form, and an empty time field becomes the current
			// time. Any other value is kept as the raw timestamp.
			if (Utilities.str2int(spts[4],-1) == 0) {
				dmt = spts[3];
				DmtfTime = dmt;
				string dmtt = dmt;
				tm = default(DateTime);
				if (dmtt.Length > 0) {
					tm = System.Management.ManagementDateTimeConverter.ToDateTime(dmtt);
				} else {
					tm = DateTime.Now;
				}

				this.time = tm;
				this.timestamp = "";
			} else {
				this.DmtfTime = null;
				this.timestamp = spts[4];
			}

			return true;
		}
		return false;
	}
}
