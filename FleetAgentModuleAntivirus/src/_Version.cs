/*
 * Holds a four-part version number (major, minor, build, revision), parsed from text or from a
 * file's version resource, and formats it in several styles. The comparison operators look only at
 * major, minor and build, so versions that differ only in revision compare equal. ToString and
 * DottedText give three parts; text4, getCSFormat and getWindowsFormat give four.
 */
using FleetAgentCommon;
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

public class _Version
{
	public int revision;
	public int major;
	public int minor;
	public int build;

	public _Version(string txt) {
		DecodeString(txt);
	}
	public _Version() {
		this.major = 0;
		this.minor = 0;
		this.build = 0;
	}

	public override string ToString() {
		return DottedText;
	}

	public string DottedText {
		get {
			string d = ".";
			return this.major + d + this.minor + d + this.build;
		}
	}

	public string text4 {
		get {
			string d = ".";
			return major + d + minor + d + build + d + revision;
		}
	}



	/// <summary>
	/// Revision is ignored here as well.
	/// </summary>
	public bool isNull {
		get {
			if (this.major == 0 && this.minor == 0 && this.build == 0) {
				return true;
			}
			return false;
		}
	}

	public void DecodeString(string txt) {
		string[] spts;
		bool OK;
		// Commas count as separators, so "1,2" gives major 1 and minor 2. Parts missing from the
		// text keep their previous values, and each part goes through str2int with -1 as its
		// second argument. Text with no separator sets only major.
		txt = txt.Replace(",", ".");
		if (txt.Contains(".")) {
			spts = txt.Split('.');
			if (spts.Length > 1) {
				major = Utilities.str2int(spts[0], -1);
				if (spts.Length >= 2) {
					minor = Utilities.str2int(spts[1], -1);
					if (spts.Length >= 3) {
						build = Utilities.str2int(spts[2], -1);
					}
					if (spts.Length >= 4) {
						revision = Utilities.str2int(spts[3], -1);
					}
				}
			}
		} else {
			major = Utilities.str2int(txt, 0);
		}
	}

	public void getProductVersion() {
		var tmp = Application.ProductVersion;
		DecodeString(tmp);
	}
	public bool getFileVersion(string file) {
		if (!File.Exists(file)) {
			return false;
		}

		FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(file);
		// Always passes four parts, so all four fields are overwritten.
		string ver = fileInfo.FileMajorPart + "." + fileInfo.FileMinorPart + "." + fileInfo.FileBuildPart +  "."+ fileInfo.FilePrivatePart;

		DecodeString(ver);
		return true;
	}

	public void getFileVersion() {
		var path = Application.ExecutablePath;
		getFileVersion(path);
	}
	public string getWindowsFormat() {
		string d = ",";
		return major + d + minor + d + build + d + revision;
	}

	public string shortText() {
		string d = ".";
		return (major + d + minor).ToString();
	}



	public string getCSFormat() {
		string d = ".";
		return major + d + minor + d + build + d + revision;
	}

	//if xVer is higher then true
	public static bool operator <(_Version v, _Version xver) {
		return xver > v;
	}

	public static bool operator >(_Version v, _Version xver) {
		// Worked example: 2.1.5 > 2.0.9 holds because the majors are equal and minor 1 exceeds 0,
		// while 2.0.9 > 2.1.5 fails every test.
		if (v.major > xver.major) {
			return true;
		}
		if (v.major >= xver.major && v.minor > xver.minor) {
			return true;
		}
		if (v.major >= xver.major && v.minor >= xver.minor && v.build > xver.build) {
			return true;
		}
		return false;
	}
	public static bool operator <=(_Version v, _Version xver) {
		return xver >= v;
	}
	public static bool operator >=(_Version v, _Version xver) {
		return v == xver || v > xver;
	}

	/// <summary>
	/// Both operands are dereferenced, so comparing with null throws.
	/// </summary>
	public static bool operator ==(_Version v, _Version xver) {
		return v.major == xver.major && v.minor == xver.minor && v.build == xver.build;
	}
	public static bool operator !=(_Version v, _Version xver) {
		return !(v == xver);
	}


}
