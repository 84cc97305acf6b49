/*
 * Wraps Microsoft.Win32 registry access behind a root name string and a subkey path, turning every
 * failure into a return value plus a message in Log instead of an exception. Reads and writes of
 * single values go through Registry.GetValue/SetValue on the combined RegLocation path. Listing
 * and binary reads open the subkey under a hive chosen by comparing userRoot with literal hive
 * names. The constructor's root and subkey are kept apart, so callers may point subKey elsewhere
 * for a while and call reset to return.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Resources;
using Microsoft.Win32;
using System.Runtime.InteropServices;   //Marshalling


public class _RegistryKey
{
    public String name;
    public ValueType lastWrite;
}

public partial class _Registry
{
    /// <summary>
    /// Constructor values, restored by reset.
    /// </summary>
    protected String prot_userRoot, prot_subKey;
    private string p_Log, p_subKeyBackup;

    /// <summary>
    /// Last error text; most methods never clear it on success, only the defaulted Read overloads
    /// do.
    /// </summary>
    public string Log
    {
        get { return p_Log; }
    }

    public string userRoot;
    public string subKey;
    /// <summary>
    /// Full key name such as HKEY_LOCAL_MACHINE\SOFTWARE\X, the form Registry.GetValue and SetValue
    /// expect.
    /// </summary>
    public String RegLocation
    {
            get
            {
                return this.userRoot + "\\" + this.subKey;
            }
    }
    /// <summary>
    /// Returns the constructor subkey, not the value stored by subKey_Save.
    /// </summary>
    public String subKeyBackup
    {
        get
        {
            return prot_subKey;
        }
    }

    //constructor with Path
    public _Registry(String _userRoot, String _subKey)
    {
        userRoot = _userRoot;
        subKey = _subKey;

        prot_userRoot = _userRoot;
        prot_subKey = _subKey;
        p_Log = "";
    }

    /// <summary>
    /// Returns subkey names; only HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE are handled, and any
    /// other root or a missing key gives an empty array.
    /// </summary>
    public String[] ListFolders()
    {
        Microsoft.Win32.RegistryKey reg = null;
        String[] rk = new String[0];
        Exception exception = null;
        try
        {
            if (this.userRoot == "HKEY_CURRENT_USER")
            { reg = Registry.CurrentUser.OpenSubKey(this.subKey); }
            else if (this.userRoot == "HKEY_LOCAL_MACHINE")
            { reg = Registry.LocalMachine.OpenSubKey(this.subKey); }
        }
        catch (Exception ex)
        {
            exception = ex;
            this.p_Log = "Error in ListKeys" + exception.Message;
            return rk;
        }
        if (reg != null) { rk = reg.GetSubKeyNames(); reg.Close(); }
        return rk;
    }

    public void subKey_Save()
    {
        this.p_subKeyBackup = this.subKey;
    }

    /// <summary>
    /// Returns false and leaves subKey unchanged when subKey_Save was never called or saved an
    /// empty path.
    /// </summary>
    public Boolean subKey_Restore()
    {
        if (!string.IsNullOrEmpty(p_subKeyBackup))
        {
            this.subKey = this.p_subKeyBackup;
            return true;
        }
        return false;
    }

    public void reset()
    {
        userRoot = prot_userRoot;
        subKey = prot_subKey;
    }

    /// <summary>
    /// An empty result from Read64 is replaced by Default.
    /// </summary>
    public string Read64(String KeyName, String Default)
    {
        String retVal = Read64(KeyName);
        if (retVal.Length == 0) { retVal = Default; }
        return retVal;
    }

    /// <summary>
    /// Deletes values (not subkeys) whose names start with StartFilter, counting each name passed
    /// to DeleteValue.
    /// </summary>
    public int DeleteKeys(String StartFilter)
    {
        int counter = 0;
        String[] keys = this.ListKeys();
        for (int i = 0; i < keys.Length; i++)
        {
            String key = keys[i];
            if (key.StartsWith(StartFilter))
            {
                this.DeleteValue(key);
                counter++;
            }
        }
        return counter;
    }

    public int DeleteKeys()
    {
        int counter = 0;
        String[] keys = this.ListKeys();
        for (int i = 0; i < keys.Length; i++)
        {
            String key = keys[i];
            this.DeleteValue(key);
            counter++;
        }
        return counter;
    }

    /// <summary>
    /// Lists value names of the current subkey; any root other than the three named ones falls
    /// through to HKEY_CLASSES_ROOT.
    /// </summary>
    public String[] ListKeys()
    {
        Microsoft.Win32.RegistryKey reg = null;
        String[] rk = new String[0];
        Exception exception = null;
        try
        {
            if (this.userRoot == "HKEY_CURRENT_USER")
            { reg = Registry.CurrentUser.OpenSubKey(this.subKey); }
            else if (this.userRoot == "HKEY_LOCAL_MACHINE")
            { reg = Registry.LocalMachine.OpenSubKey(this.subKey); }
            else if (this.userRoot == "HKEY_USERS")
            { reg = Registry.Users.OpenSubKey(this.subKey); }
            else { reg = Registry.ClassesRoot.OpenSubKey(this.subKey); }
        }
        catch (Exception ex)
        {
            exception = ex;
            this.p_Log = "Error in ListKeys" + exception.Message;
            return rk;
        }
        if (reg != null) { rk = reg.GetValueNames(); reg.Close(); }
        return rk;
    }

    public string ReadBitCheck(String KeyName, Boolean read32bit)
    {
        if (read32bit) { return Read(KeyName); } else { return Read64(KeyName); }
    }

    /// <summary>
    /// A missing subkey leaves reg null so GetValue throws, and a non-binary value fails the cast;
    /// both land in the catch and return null. A missing value returns null with "RegValue empty!"
    /// in Log.
    /// </summary>
    public byte[] ReadB(String value)
    {
        Microsoft.Win32.RegistryKey reg = null;

        byte[] retVal = null;
        Exception exception = null;
        try
        {
            if (this.userRoot == "HKEY_CURRENT_USER")
            { reg = Registry.CurrentUser.OpenSubKey(this.subKey); }
            else if (this.userRoot == "HKEY_LOCAL_MACHINE")
            { reg = Registry.LocalMachine.OpenSubKey(this.subKey); }
            else if (this.userRoot == "HKEY_USERS")
            { reg = Registry.Users.OpenSubKey(this.subKey); }
            else { reg = Registry.ClassesRoot.OpenSubKey(this.subKey); }

            retVal = (byte[])reg.GetValue(value);
        }
        catch (Exception ex)
        {
            exception = ex;
            p_Log = exception.Message;
            return null;
        }
        finally { if (reg != null) { reg.Close(); } }

        if (retVal == null) { p_Log = "RegValue empty!"; return null; }
        else return retVal;
    }

    /// <summary>
    /// Checks the root and path given as arguments, ignoring the userRoot and subKey fields.
    /// </summary>
    public Boolean KeyExists(String userRoot, String location)
    {
        Microsoft.Win32.RegistryKey Key;
        if (userRoot == "HKEY_CURRENT_USER") { Key = Registry.CurrentUser; }
        else if (userRoot == "HKEY_LOCAL_MACHINE") { Key = Registry.LocalMachine; }
        else if (userRoot == "HKEY_USERS") { Key = Registry.Users; }
        else { Key = Registry.ClassesRoot; }

        using Microsoft.Win32.RegistryKey opened = Key.OpenSubKey(location);
        Boolean exists = opened == null ? false : true;

        return exists;
    }

    //Write Registry - Worker
    public Boolean WriteW(String KeyName, int Value)
    {
        // SetValue creates the key when it is missing; any exception becomes false with the full
        // exception text in Log.
        try { Registry.SetValue(this.RegLocation, KeyName, Value, RegistryValueKind.DWord); }
        catch (Exception e) { p_Log = e.ToString(); return false; }
        return true;
    }

    //Write Registry - String Worker
    public Boolean Write(String KeyName, String Value)
    {
        try { Registry.SetValue(this.RegLocation, KeyName, Value, RegistryValueKind.String); }
        catch (Exception e) { p_Log = e.ToString(); return false; }
        return true;
    }

    //Read Registry - Worker
    public int ReadW(String KeyName, int Default, Boolean writeDefault)
    {
        int retVal;
        // GetValue returns null for a missing key and "" for a missing value; casting either to
        // int throws, so both fall to Default, as does any non-DWORD value.
        try { retVal = (int)Registry.GetValue(this.RegLocation, KeyName, ""); }
        catch (Exception exception)
        {
            if (writeDefault) { this.WriteW(KeyName, Default); }
            this.p_Log = exception.Message;
            retVal = Default;
        }
        return retVal;
    }

    public int ReadW(String KeyName, int Default)
    {
        return ReadW(KeyName, Default, false);
    }

    public string Read(String KeyName, String Default, Boolean writeDefault)
    {
        p_Log = "";
        String retVal = Read(KeyName);
        // Read returns "" for a missing value and the sentinel "FAIL" on an exception; clearing
        // p_Log first lets a stored literal FAIL pass through, since only a fresh log message
        // marks it as an error.
        if (retVal.Length == 0) { if (writeDefault) { Write(KeyName, Default); } return Default; } //key doesnt exist, return default entered and made
        else if (p_Log.Length > 0 && retVal.Equals("FAIL")) { if (writeDefault) { Write(KeyName, Default); } return Default; }//not understood error return default, make key
        else { return retVal; }
    }

    /// <summary>
    /// Same as the three-argument overload, but never writes the default.
    /// </summary>
    public string Read(String KeyName, String Default)
    {
        p_Log = "";
        String retVal = Read(KeyName);
        if (retVal.Length == 0) { return Default; }
        else if (p_Log.Length > 0 && retVal.Equals("FAIL")) { return Default; }
        else { return retVal; }
    }

    //Read Registry - Read 32Bit Registry
    //Call from main or Read overload
    public String Read(String KeyName)
    {
        String retVal = null;

        // A value that is not a string, such as a DWORD, fails the cast and yields "FAIL".
        try { retVal = (String)Registry.GetValue(this.RegLocation, KeyName, ""); }
        catch (Exception e)
        {
            p_Log = e.Message;
            return "FAIL";
        }
        if (retVal == null) return "";
        else return retVal;
    }
} // public class _Registry
