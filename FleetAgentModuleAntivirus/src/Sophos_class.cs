/*
 * Gathers version and update information from a local install directory. The directory comes from
 * the registry or a default location. Engine and product versions come from two files' version
 * resources, and the data version and date are read from vvf.xml. The last update time is the
 * newer write time of the *.ide files and vdl.dat. getVersions must run before report: isDetected
 * is set only when every step succeeds, and report returns an empty string otherwise.
 */
using FleetAgentCommon;
using System;
using System.Management;
using System.Windows.Forms;
using System.IO;

public class Sophos_class
{
	protected _GUIlog log;
	protected string path;
	/// <summary>
	/// Holds a boxed DateTime, or null when getLastUpdated finds no date.
	/// </summary>
	public ValueType lastUpdateDate;
	public string VirusDataDate;
	public _Version DetectionData;
	public _Version DetectionEngine;
	public _Version SophosAntivirus;
	public bool isDetected = false;

	public Sophos_class() {
		log = _GUIlog.getInstance();
		DetectionData = new _Version();
		DetectionEngine = new _Version();
		SophosAntivirus = new _Version();
	}

	public bool getVersions() {
		if (!getInstallPath()) {
			log.write("Error getting Spohos installed path.", LogType.Error);
			return false;
		}

		bool OK = true;
		if (!DetectionEngine.getFileVersion(path + "veex.dll")) {
			OK = false;
		}

		if (!SophosAntivirus.getFileVersion(path + "WSCClient.exe")) {
			OK = false;
		}

		if (!getDetectionVersion()) {
			OK = false;
		}
		if (!getLastUpdated()) {
			OK = false;
		} else {
			if (OK) {
				isDetected = true;
			}
		}
		return OK;
	}



	public string report() {
		if (!isDetected) {
			return "";
		}

		try {
			// Output shape: AV::Sophos=product four-part version|engine three-part version|data
			// three-part version|data date|ISO 8601 last update time.
			string tm = Utilities.ToIso8601(lastUpdateDate);
			string sep = "|";
			return
				"AV::Sophos=" + SophosAntivirus.text4 + sep +
				DetectionEngine + sep +
				DetectionData + sep +
				VirusDataDate + sep +
				tm;
		} catch (Exception ex) {
			log.write("Error generating Sophos report: " + ex.Message, LogType.Error);
		}
		return "";
	}

	protected bool getInstallPath() {
		_Registry reg = new _Registry("HKEY_LOCAL_MACHINE", @"SOFTWARE\Sophos\SAVService\Application");
		// Read64 is tried first, then Read. If both are empty, the two Program Files locations are
		// tried, and the x86 one is used when it exists.
		path = reg.Read64("Path");
		if (path.Length == 0) {
			path = reg.Read("Path");
		}

		if (path.Length == 0) {
			log.write("Reg install location not found, trying default", LogType.Warning);
			string path86 = @"c:\Program Files (x86)\Sophos\Sophos Anti-Virus";
			path = path86;
			if (!Directory.Exists(path86)) {
				path = @"C:\Program Files\Sophos\Sophos Anti-Virus";
			}
		}


		// Later steps append file names directly to path, so it must end with a backslash.
		if (!path.EndsWith(@"\")) {
			path += @"\";
		}
		return Directory.Exists(path);
	}
	protected bool getDetectionVersion() {
		string file = path + "vvf.xml";
		if (!File.Exists(file)) {
			log.write("Error can't open: " + file, LogType.Error);
			return false;
		}

		var lines = File.ReadLines(file);
		bool sfound = false;
		int idx;
		string dates;

		string line = "";
		foreach (string ln in lines) {
			line = ln.Trim();
			if (line.StartsWith(@"<VirusData Version=")) {
				sfound = true;
				break;
			}
		}

		if (!sfound) {
			log.write("Error finding marker: " + @"<VirusData Version=" + ", in file: " + file, LogType.Error);
			return false;
		}
		string marker = @"<VirusData Version=";
		// The extra character skips the opening quote after the marker, and the value ends at the
		// next quote. With the line shown below, v becomes "333.7", giving DetectionData major 333
		// and minor 7.
		string v = line.Substring(marker.Length + 1);
		idx = v.IndexOf("\"");
		if (idx <= 0) {
			log.write("Error decoding VirusData version: " + line, LogType.Error);
			return false;
		}
		v = v.Substring(0, idx);
		DetectionData.DecodeString(v);



		//<VirusData Version="333.7" WeeklyIDEVersion="387" Date="05 Mar 2016" IDEVersion="388">
		idx = line.ToLowerInvariant().IndexOf("date=\"");
		// Adding six skips the date=" text itself, and the date ends at the next quote, so the
		// example yields "05 Mar 2016". The search is case-insensitive, but the substring keeps
		// the original casing.
		dates = line.Substring(idx + 6);
		idx = dates.IndexOf("\"");
		if (idx <= 0) {
			log.write("Error decoding date: " + line, LogType.Error);
			return false;
		}
		string d = dates.Substring(0, idx);

		VirusDataDate = d;
		return d.Length > 0;
	}
	protected bool getLastUpdated() {
		ValueType v1, v2;
		v1 = GetLatestIDEdate();
		v2 = GetLatestVDLdate();
		// DateTime.MinValue from both helpers means no source file gave a time.
		if ((DateTime)v1 == DateTime.MinValue && (DateTime)v2 == DateTime.MinValue) {
			log.write("Error no sophos latest date found");
			lastUpdateDate = null;
			return false;
		}
		if ((DateTime)v1 > (DateTime)v2) {
			lastUpdateDate = v1;
		} else {
			lastUpdateDate = v2;
		}
		return true;
	}

	//latest "ide" date
	protected ValueType GetLatestIDEdate() {
		var dir = new DirectoryInfo(path);
		// Stays DateTime.MinValue when the directory has no .ide files.
		ValueType maxFoundIDEdate = DateTime.MinValue;

		var fileList = dir.GetFiles("*.ide");

		int i;
		for (i = 0; i < fileList.Length; i++) {
			DateTime fileWriteTime = fileList[i].LastWriteTime;
			if (fileWriteTime > (DateTime)maxFoundIDEdate) {
				maxFoundIDEdate = fileWriteTime;
			}
		}

		return maxFoundIDEdate;
	}
	protected ValueType GetLatestVDLdate() {
		ValueType d = null;
		string file = path + @"vdl.dat";
		Exception e = null;


		d = DateTime.MinValue;
		if (!File.Exists(file)) {
			log.write("Error " + file + ", missing can't find last updated.");
			return d;
		}
		try {
			// If this throws, d keeps DateTime.MinValue.
			d = File.GetLastWriteTime(file);
		} catch (Exception ex) {
			e = ex;
			log.write("Failed to get sophos last updated: " + e.Message, LogType.Error);
		}
		return d;
	}
}
