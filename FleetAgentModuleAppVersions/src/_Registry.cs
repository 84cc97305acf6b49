/*
 * Wraps Microsoft.Win32 registry access for one root name and one subkey path, both held in public
 * fields that callers may change between calls. Roots are matched as strings such as
 * "HKEY_LOCAL_MACHINE". Read, ReadW, Write and WriteW address values through the combined
 * RegLocation path, while the listing and byte methods open the subkey under the matching root.
 * Most methods catch exceptions, keep the message in Log and return a fallback such as "FAIL", "",
 * null, a default or false.
 */
using System;
using System.Linq;
using Microsoft.Win32;

public class _RegistryKey {
	public string name;
	public System.ValueType lastWrite;
}

/**
 * Registry helper.
 * -String Log holds the last error for Debugging
 * -Exceptions are catched from registy basic-operations
 * */
public partial class _Registry {
    /// <summary>
    /// Constructor values of root and subkey, kept so reset can undo later changes to the public
    /// fields.
    /// </summary>
    protected string prot_userRoot;
    protected string prot_subKey;

    /// <summary>
    /// Last error text; only the constructor and Read with a default clear it, so it may still hold
    /// an earlier error after later successful calls.
    /// </summary>
    private string p_Log = "";
    /// <summary>
    /// Empty until subKey_Save runs, so subKey_Restore returns false before any save.
    /// </summary>
    private string p_subKeyBackup = "";

    public string userRoot = null;
    public string subKey = null;

    public String Log { get { return p_Log; } }

    /// <summary>
    /// Root "HKEY_LOCAL_MACHINE" with subkey "SOFTWARE\X" yields "HKEY_LOCAL_MACHINE\SOFTWARE\X",
    /// the full-path form that Registry.GetValue and SetValue take.
    /// </summary>
    public string RegLocation {
        get {
            return userRoot+@"\"+subKey;
        }
    }

    /// <summary>
    /// Returns the subkey given to the constructor, not the one stored by subKey_Save.
    /// </summary>
    public string subKeyBackup {
        get { return prot_subKey; }
    }

    public _Registry(string _userRoot, string _subKey) {
        userRoot = _userRoot;
        subKey = _subKey;
        prot_userRoot = _userRoot;
        prot_subKey = _subKey;  //Copy
        p_Log = "";
    }

    /// <summary>
    /// Returns subkey names and handles only the current-user and local-machine roots; any other
    /// root, a missing key or an open error gives an empty array.
    /// </summary>
    public string[] ListFolders() {
        RegistryKey regKey = null;
        String[] regNames = new String[0];
        Exception exc = null;
        try {
            //Search
            if (this.userRoot == "HKEY_CURRENT_USER") {
                regKey = Registry.CurrentUser.OpenSubKey(subKey);
            } else if (this.userRoot == "HKEY_LOCAL_MACHINE") {
                regKey = Registry.LocalMachine.OpenSubKey(subKey);
            }
        } catch (Exception e) {
            exc = e;
            p_Log = "Error in ListKeys" + exc.Message;
            return regNames;
        }

        if (regKey != null) {
            regNames = regKey.GetSubKeyNames();
            regKey.Close();
        }

        return regNames;
    }

    #region subKey BACKUP functions
    public void subKey_Save() {
        p_subKeyBackup = subKey;
    }

    public bool subKey_Restore() {
        if (p_subKeyBackup.Length > 0) {
            this.subKey = p_subKeyBackup;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Restores root and subkey to their constructor values and leaves Log and the saved backup as
    /// they are.
    /// </summary>
    public void reset() {
        userRoot = prot_userRoot;
        subKey = prot_subKey;      //restore
    }
    #endregion
    #region reg_Read64
    #region Read WITH DEFAULT VALUE
    /// <summary>
    /// 64BIT Read from Registry with a default value param
    /// </summary>
    public string Read64(string KeyName, string Default) {
        string tempValue = Read64(KeyName);
        if (tempValue.Length == 0) tempValue = Default;

        return tempValue;
    }
    #endregion
    #endregion
    #region DELETE functions
    /// <summary>
    /// Calls DeleteValue for each value name from ListKeys that starts with StartFilter and counts
    /// the calls; names "TagA", "TagB" and "Other" with filter "Tag" give 2.
    /// </summary>
    public int DeleteKeys(string StartFilter) {
        int i;
        int deleted = 0;
        string[] TagNames = ListKeys();

        for (i = 0; i < TagNames.Length; i++) {
            string TagName = TagNames[i];
            if (TagName.StartsWith(StartFilter)) {
                //clear
                DeleteValue(TagName);
                deleted++;
            }
        }//for

        return deleted;
    }

    public int DeleteKeys() {
        int i;
        int deleted = 0;
        string[] TagNames = ListKeys();

        for (i = 0; i < TagNames.Length; i++) {
            DeleteValue(TagNames[i]);
            deleted++;
        }//for

        return deleted;
    }

    #endregion
    #region enum functions
    /// <summary>
    /// Returns value names, not subkey names; roots other than current user, local machine and
    /// users fall back to classes root.
    /// </summary>
    public string[] ListKeys() {
        RegistryKey regKey = null;
        String[] regNames = new String[0];
        Exception exc = null;
        try {
            //Search
            if (this.userRoot == "HKEY_CURRENT_USER") {
                regKey = Registry.CurrentUser.OpenSubKey(subKey);
            } else if (this.userRoot == "HKEY_LOCAL_MACHINE") {
                regKey = Registry.LocalMachine.OpenSubKey(subKey);
            } else if (this.userRoot == "HKEY_USERS") {
                regKey = Registry.Users.OpenSubKey(subKey);
            } else {
                regKey = Registry.ClassesRoot.OpenSubKey(subKey);
            }
        } catch (Exception e) {
            exc = e;
            p_Log = "Error in ListKeys" + exc.Message;
            return regNames;
        }

        if (regKey != null) {
            regNames = regKey.GetValueNames();
            regKey.Close();
        }

        return regNames;
    }
    #endregion
    #region Read64
    public string ReadBitCheck(string KeyName, bool read32bit) {
        if (read32bit) {
            return this.Read(KeyName);  
        } else {
            return this.Read64(KeyName);
        }
    }
    #endregion
    #region Check existing
    /// <summary>
    /// A missing subkey or a non-binary value throws inside the try and yields null with the
    /// message in Log, an absent value yields null with "RegValue empty!", and the key is closed in
    /// every case.
    /// </summary>
    public byte[] ReadB(string value) {
        RegistryKey rk = null;
        byte[] rkValue = null; Exception exc = null;
        try {
            if (this.userRoot == "HKEY_CURRENT_USER") {
                rk = Registry.CurrentUser.OpenSubKey(subKey);
            } else if (this.userRoot == "HKEY_LOCAL_MACHINE") {
                rk = Registry.LocalMachine.OpenSubKey(subKey);
            } else if (this.userRoot == "HKEY_USERS") {
                rk = Registry.Users.OpenSubKey(subKey);
            } else {
                rk = Registry.ClassesRoot.OpenSubKey(subKey);
            }
            rkValue = (byte[])(rk.GetValue(value));
        } catch (Exception e) {
            exc = e;
            this.p_Log = exc.Message;
            return null;
        } finally {
            if (rk != null) rk.Close();
        }

        if (rkValue == null) {
            p_Log = "RegValue empty!";
            return null;
        } else {
            return rkValue;
        }
    }
    #endregion
    #region Check if value exists
    /// <summary>
    /// Uses its own parameters, not the instance fields, and returns true only if the subkey opens;
    /// unlike the other methods it does not catch exceptions.
    /// </summary>
    public bool KeyExists(string userRoot, string location) {
        RegistryKey rk;
        if (userRoot == "HKEY_CURRENT_USER") {
            rk = Registry.CurrentUser;
        } else if (userRoot == "HKEY_LOCAL_MACHINE") {
            rk = Registry.LocalMachine;
        } else if (userRoot == "HKEY_USERS") {
            rk = Registry.Users;
        } else {
            rk = Registry.ClassesRoot;
        }

        using RegistryKey opened = rk.OpenSubKey(location);
        return (opened == null) ? false : true;
    }
    #endregion
    #region write functions
    public bool WriteW(string KeyName, int Value) {
        try {
            // Registry.SetValue creates a missing key, and on error Log receives the full
            // exception text, stack trace included.
            Microsoft.Win32.Registry.SetValue(RegLocation, KeyName, Value, RegistryValueKind.DWord);
        } catch (Exception e) {
            this.p_Log = e.ToString();
            return false;
        }

        return true;
    }

    public bool Write(string KeyName, string Value) {
        try {
            Microsoft.Win32.Registry.SetValue(RegLocation, KeyName, Value, RegistryValueKind.String);
        } catch (Exception e) {
            this.p_Log = e.ToString();
            return false;
        }

        return true;
    }

    #endregion
    #region read functions
    public int ReadW(String KeyName, int @default) {
        int returnValue;
        string _Log;
        try {
            returnValue = (int)Microsoft.Win32.Registry.GetValue(RegLocation, KeyName, "");
        } catch (Exception e) {
            _Log = e.Message;
            return @default;
        }
        return returnValue;
    }

    public string Read(string KeyName, string Default) {
        string returnValue;
        // Log is cleared first so a "FAIL" caused by a read error returns Default, while a stored
        // value that is literally "FAIL" with no error passes through.
        p_Log = "";
        returnValue = Read(KeyName);
        if (returnValue.Length == 0) { return Default; }
        if (p_Log.Length>0 && returnValue.Equals("FAIL")) { return Default; }
        return returnValue;
    }

    //Special Read() Version!
    public string Read(String KeyName) {
        // GetValue gives null for a missing key and the "" default for a missing value, and both
        // become ""; a non-string value fails the cast and returns "FAIL".
        string returnValue = null;
        try {
            returnValue = (String)Microsoft.Win32.Registry.GetValue(RegLocation, KeyName, "");
        }
        catch (Exception e) {
            this.p_Log = e.Message;
            return "FAIL";
        }

        if (returnValue == null) {
            return "";
        } else {
            return returnValue;
        }

    }
    #endregion
}
