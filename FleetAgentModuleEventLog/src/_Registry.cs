/*
 * Wraps Windows registry access for one location, given as the name of a root hive plus a subkey
 * path. The public userRoot and subKey fields select the target of every call and may be changed
 * between calls. reset restores the constructor's values, and subKey_Save and subKey_Restore keep
 * one extra snapshot of subKey. Most methods report errors through return values and the Log
 * property: reads return "", "FAIL", null or a default, and writes return false.
 */
using System;
using Microsoft.Win32;
using System.Security;

public class _RegistryKey {
	public string name;
	public System.ValueType lastWrite;
}

public partial class _Registry {
	protected string prot_userRoot;//is set by the constructor and used if reset() is called!
	protected string prot_subKey;
	private string p_Log;
	private string p_subKeyBackup = "";

	public string userRoot, subKey;
	/// <summary>
	/// Holds the text of the last recorded error; only some methods set it, and only Read(KeyName,
	/// Default) clears it first.
	/// </summary>
	public string Log {
		get { return p_Log; }
	}
	
	public string RegLocation {
		get { return @userRoot+"\\"+subKey; }
	}
	/// <summary>
	/// Returns the subKey passed to the constructor, not the snapshot kept by subKey_Save.
	/// </summary>
	public string subKeyBackup {
		get { return prot_subKey; }
	}
	
	public _Registry(string _userRoot, string _subKey) {
		this.userRoot = _userRoot; this.subKey = _subKey;
		this.prot_userRoot = _userRoot; this.prot_subKey = _subKey;
		this.p_Log = "";
	}

	/// <summary>
	/// Returns the subkey names, or an empty array when the key is missing, opening it fails, or
	/// userRoot is neither HKEY_CURRENT_USER nor HKEY_LOCAL_MACHINE.
	/// </summary>
	public string[] ListFolders() {
		RegistryKey rk = null;
		string[] r = new string[] { };
		try {
			if (this.userRoot == "HKEY_CURRENT_USER") {
				rk = Registry.CurrentUser.OpenSubKey(this.subKey);
			}
			else if (this.userRoot == "HKEY_LOCAL_MACHINE") {
				rk = Registry.LocalMachine.OpenSubKey(this.subKey);
			}
		}
		catch (Exception e) {
			this.p_Log="Error in ListKeys"+e.Message;
			return r;
		}
		if (rk != null) {
			r = rk.GetSubKeyNames();
			rk.Close();
		}
		return r;
	}

	public void subKey_Save() {
		this.p_subKeyBackup = this.subKey;
	}
	
	/// <summary>
	/// Returns false and leaves subKey unchanged until a non-empty snapshot has been saved.
	/// </summary>
	public bool subKey_Restore() {
		if (this.p_subKeyBackup.Length>0) {
			this.subKey = this.p_subKeyBackup;
			return true;
		}
		return false;
	}

	public void reset() {
		this.userRoot = this.prot_userRoot;
		this.subKey = this.prot_subKey;
	}

	/// <summary>
	/// Returns the value names; any root name other than the three listed falls back to
	/// HKEY_CLASSES_ROOT.
	/// </summary>
	public string[] ListKeys() {
		RegistryKey rk = null;
		string[] r = new string[] { };
		try {
			if (this.userRoot == "HKEY_CURRENT_USER") {
				rk = Registry.CurrentUser.OpenSubKey(this.subKey);
			}
			else if (this.userRoot == "HKEY_LOCAL_MACHINE") {
				rk = Registry.LocalMachine.OpenSubKey(this.subKey);
			}
			else if (this.userRoot == "HKEY_USERS") {
				rk = Registry.Users.OpenSubKey(this.subKey);
			}
			else {
				rk = Registry.ClassesRoot.OpenSubKey(this.subKey);
			}
		}
		catch (Exception e) {
			this.p_Log="Error in ListKeys"+e.Message;
			return r;
		}
		if (rk != null) {
			r = rk.GetValueNames();
			rk.Close();
		}
		return r;
	}

	public string ReadBitCheck(string KeyName, bool read32bit) {
		if (read32bit) {
			return this.Read(KeyName);
		}
		else {
			return this.Read64(KeyName);
		}
	}
		
	public byte[] ReadB( string value ) {
		RegistryKey rk = null;
		byte[] bytes = null;
		try {
			if (this.userRoot == "HKEY_CURRENT_USER") {
				rk = Registry.CurrentUser.OpenSubKey(this.subKey);
			}
			else if (this.userRoot == "HKEY_LOCAL_MACHINE") {
				rk = Registry.LocalMachine.OpenSubKey(this.subKey);
			}
			else if (this.userRoot == "HKEY_USERS") {
				rk = Registry.Users.OpenSubKey(this.subKey);
			}
			else {
				rk = Registry.ClassesRoot.OpenSubKey(this.subKey);
			}
			// A missing key leaves rk null, and a value that is not binary fails the cast; both
			// cases end in the catch, which returns null and puts the exception message in Log.
			bytes = (byte[])rk.GetValue(value);
		}
		catch (Exception e) {
			this.p_Log=e.Message;
			return null;
		}
		finally {
			if (rk != null) rk.Close();
		}
		if (bytes == null) {
			this.p_Log="RegValue empty!";
			return null;
		}
		else{
			return bytes;
		}
	}

	public bool KeyExists(string userRoot, string location) {
		RegistryKey rk;
		if (userRoot == "HKEY_CURRENT_USER") {
			rk = Registry.CurrentUser;
		}
		else if (userRoot == "HKEY_LOCAL_MACHINE") {
			rk = Registry.LocalMachine;
		}
		else if (userRoot == "HKEY_USERS") {
			rk = Registry.Users;
		}
		else {
			rk = Registry.ClassesRoot;
		}
		using RegistryKey opened = rk.OpenSubKey(@location);
		return opened == null ? false : true;
	}
	
	public bool WriteW(string KeyName, int Value) {
		try {
			Registry.SetValue(this.RegLocation, KeyName, Value, RegistryValueKind.DWord);
		}
		catch (Exception ex) {
			this.p_Log=ex.ToString();
			return false;
		}
		return true;
	}
	
	
	
	public bool Write(string KeyName, string Value) {
		try {
			Registry.SetValue(this.RegLocation, KeyName, Value, RegistryValueKind.String);
		}
		catch (Exception ex) {
			this.p_Log=ex.ToString();
			return false;
		}
		return true;
	}
	
	// Read an Int
	public int ReadW(string KeyName, int @default) {
		int Result;
		try {
			// GetValue returns the "" default for a missing value, and that fails the int cast; so
			// a missing value and a non-DWORD value both give @default, and Log is not set.
			Result = (int)Registry.GetValue(this.RegLocation, KeyName, "");
		}
		catch (Exception ex) {
			string stack = ex.Message; Result = @default;
		}
		return Result;
	}

	public string Read( string KeyName, string Default ) {
		p_Log = "";
		string output = this.Read(KeyName);
		// An empty result (missing key or value) returns Default; the "FAIL" sentinel returns
		// Default only if this call set Log, because Log was cleared just above.
		if (output.Length == 0) {
			return Default;
		}
		else if(p_Log.Length>0 && output.Equals("FAIL")) {
			return Default;
		}
		return output;
	}

	public string Read( string KeyName ) {
		// Opening the registry key
		string Result = null;
		try {
			// A value that is not a string fails the cast and lands in the catch, which returns
			// "FAIL" and puts the message in Log.
			Result = (string)Microsoft.Win32.Registry.GetValue(this.RegLocation, KeyName, "");
		}
		catch (Exception ex) {this.p_Log=ex.Message;return "FAIL";}
		
		// If the RegistrySubKey doesn't exist -> (null)
		if (Result == null) {
			return "";
		}
		return Result;
	}

	public string Read64(string KeyName, string Default) {
		string output = this.Read64(KeyName);
		if (output.Length == 0) {
			output = Default;
		}
		return output;
	}
	
	/// <summary>
	/// Deletes every value whose name starts with StartFilter, using the culture-sensitive
	/// StartsWith, and returns how many deletions were attempted.
	/// </summary>
	public int DeleteKeys(string StartFilter) {
		string[] keys;
		int	i, j=0;
		keys = this.ListKeys();
		for (i = 0; i < keys.Length; ++i) {
			string val = keys[i];
			if (val.StartsWith(StartFilter)) {
				this.DeleteValue(val);
				j++;
			}
		}
		return j;
	}
	public int DeleteKeys() {
		string[] keys;
		int	i, j=0;
		keys = this.ListKeys();
		for (i = 0; i < keys.Length; ++i) {
			this.DeleteValue(keys[i]);
			j++;
		}
		return j;
	}
}
