/*
 * Wraps Microsoft.Win32 registry access for one root name and subkey held in mutable fields, so
 * callers can point one instance at different keys and later reset it to the constructor's pair.
 * Readers and writers catch exceptions instead of throwing, signalling failure through a return
 * value such as false, null, "FAIL" or a default, and put the message in Log. Writes and string
 * reads go through the static Registry methods with the full RegLocation path, while listing and
 * binary reads open the key from the matching root.
 */
using System;
using Microsoft.Win32;

public partial class _Registry
{
    /// <summary>
    /// Constructor values kept apart from the public userRoot and subKey so reset can restore them.
    /// </summary>
    protected string prot_userRoot;
    protected string prot_subKey;


    public string userRoot;
    public string subKey;

    private string p_Log;
    private string p_subKeyBackup;

    public string Log { get { return this.p_Log; } }
    public string RegLocation
    {
        // Full path such as HKEY_LOCAL_MACHINE\<subKey>, the form Registry.GetValue and SetValue
        // take.
        get { return userRoot + "\\" + subKey; }
    }
    public string subKeyBackup
    {
        // Returns the subkey passed to the constructor, not the value stored by subKey_Save.
        get { return this.prot_subKey; }
    }

    public _Registry(string _userRoot, string _subKey)
    {
        this.userRoot = _userRoot;
        this.subKey = _subKey;

        this.prot_userRoot = _userRoot;
        this.prot_subKey = _subKey;

        this.p_Log = "";
    }

    /// <summary>
    /// Returns subkey names. Only HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE are opened, so any other
    /// root, a missing key or an open failure gives an empty array.
    /// </summary>
    public string[] ListFolders()
    { 
        RegistryKey RegRead = null;
        string[] result = new string[0];

        Exception Ex = null;
        try
        {
            if (userRoot == "HKEY_CURRENT_USER")
            {
                RegRead = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKey);
            }
            else if (userRoot == "HKEY_LOCAL_MACHINE")
            {
                RegRead = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey);
            }
        }
        catch (Exception ex)
        {
            Ex = ex;
            //Log file
            p_Log = "Error in ListKeys" + Ex.Message;

            return result;
        }
        finally { }

        if (RegRead != null)
        {
            result = RegRead.GetSubKeyNames();
            RegRead.Close();
        }

        return result;
    }

    public void subKey_Save()
    {
        p_subKeyBackup = subKey;
    }

    public bool subKey_Restore()
    {
        // Returns false when nothing was saved or an empty subkey was saved, leaving subKey
        // unchanged.
        if (!String.IsNullOrEmpty(this.p_subKeyBackup))
        {
            subKey = p_subKeyBackup;
            return true;
        }
        else
        {
            return false;
        }
    }

    public void reset()
    {
        this.userRoot = this.prot_userRoot;
        this.subKey = this.prot_subKey;
    }
    public string Read64(string KeyName, string Default)
    {
        string result = Read64(KeyName);
        // Only an empty result is replaced by Default.
        if (result.Length == 0)
        {
            result = Default;
        }
        return result;
    }

    /// <summary>
    /// Deletes every value whose name starts with StartFilter (case-sensitive) and returns how many
    /// names were passed to DeleteValue.
    /// </summary>
    public int DeleteKeys(string StartFilter)
    {
        string[] keys = ListKeys();
        int cnt = 0;
        for(int i=0; i<keys.Length; ++i)
        {
            string name = keys[i];
            if(name.StartsWith(StartFilter) == true)
            {
                this.DeleteValue(name);
                cnt = cnt + 1;
            }
        }
        return cnt;
    }

    /// <summary>
    /// Deletes every value under the current key and returns the number of names listed.
    /// </summary>
    public int DeleteKeys()
    {
        string[] keys = ListKeys();

        int cnt = 0;
        for (int i = 0; i < keys.Length; ++i)
        {
            this.DeleteValue(keys[i]);
            cnt = cnt + 1;
        }
        return cnt;
    }

    /// <summary>
    /// Returns value names, not subkeys; any root other than the three named opens ClassesRoot.
    /// </summary>
    public string[] ListKeys()
    {
        RegistryKey RegRead = null;
        string[] result = new string[0];

        Exception Ex = null;
        try
        {
            if (userRoot == "HKEY_CURRENT_USER")
            {
                RegRead = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKey);
            }
            else if (userRoot == "HKEY_LOCAL_MACHINE")
            {
                RegRead = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey);
            }
            else if (userRoot == "HKEY_USERS")
            {
                RegRead = Microsoft.Win32.Registry.Users.OpenSubKey(subKey);
            }
            else
            {
                RegRead = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(subKey);
            }
        }
        catch (Exception ex)
        {
            Ex = ex;
            //Log file
            p_Log = "Error in ListKeys" + Ex.Message;

            return result;
        }
        finally
        {
        }

        if (RegRead != null)
        {
            result = RegRead.GetValueNames();
            RegRead.Close();
        }

        return result;
    }

    public string ReadBitCheck(string KeyName, bool read32bit)
    {
        if (read32bit == true)
        {
            return this.Read(KeyName);
        }
        return this.Read64(KeyName);
    }

    public byte[] ReadB(string value)
    {
        RegistryKey RegRead = null;
        byte[] result = null;

        Exception Ex = null;
        try
        {
            if (userRoot == "HKEY_CURRENT_USER")
            {
                RegRead = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKey);
            }
            else if (userRoot == "HKEY_LOCAL_MACHINE")
            {
                RegRead = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey);
            }
            else if (userRoot == "HKEY_USERS")
            {
                RegRead = Microsoft.Win32.Registry.Users.OpenSubKey(subKey);
            }
            else
            {
                RegRead = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(subKey);
            }
            // A missing key leaves RegRead null so GetValue throws, and a non-binary value fails
            // the cast; both land in the catch and return null.
            result = (byte[])RegRead.GetValue(value);
        }
        catch (Exception ex)
        {
            Ex = ex;
            //Log file
            p_Log = Ex.Message;

            return null;
        }
        finally
        {
            // Runs on the catch's return too, so an opened key is closed on every path.
            if (RegRead != null)
                RegRead.Close();
        }

        if (result == null)
        {
            // A key that opens but lacks the value gives null here, told apart from errors only by
            // this Log text.
            p_Log = "RegValue empty!";
            return null;
        }

        return result;
    }

    /// <summary>
    /// Uses its own userRoot parameter, not the instance fields; any unlisted root checks
    /// ClassesRoot.
    /// </summary>
    public bool KeyExists(string userRoot, string location)
    {
        RegistryKey RegRead;

        if (userRoot == "HKEY_CURRENT_USER")
        {
            RegRead = Microsoft.Win32.Registry.CurrentUser;
        }
        else if (userRoot == "HKEY_LOCAL_MACHINE")
        {
            RegRead = Microsoft.Win32.Registry.LocalMachine;
        }
        else if (userRoot == "HKEY_USERS")
        {
            RegRead = Microsoft.Win32.Registry.Users;
        }
        else
        {
            RegRead = Microsoft.Win32.Registry.ClassesRoot;
        }

        using RegistryKey opened = RegRead.OpenSubKey(location);
        bool result = ((opened) == null ? false : true);

        return result;
    }

    public bool WriteW(string KeyName, int Value)
    {
        try
        {
            // SetValue creates the key path when it doesn't exist.
            Microsoft.Win32.Registry.SetValue(RegLocation, KeyName, Value, RegistryValueKind.DWord);
        }
        catch (Exception E)
        {
            p_Log = E.ToString();
            return false;
        }

        return true;
    }

    public bool Write(string KeyName, string Value)
    {
        try
        {
            Microsoft.Win32.Registry.SetValue(RegLocation, KeyName, Value, RegistryValueKind.String);
        }
        catch (Exception E)
        {
            // Errors keep the full exception text in Log, not just the message.
            p_Log = E.ToString();
            return false;
        }

        return true;
    }

    public int ReadW(string KeyName, int @default)
    {
        int result;
        try
        {
            // A missing value returns the "" default and a missing key returns null; neither casts
            // to int, so both fall back to @default, as does a non-DWORD value.
            result = (int)Microsoft.Win32.Registry.GetValue(RegLocation, KeyName, "");
        }
        catch (Exception E)
        {
            string msg = E.Message;
            result = @default;
        }
        return result;
    }

    /// <summary>
    /// Reads an REG_SZ value.
    /// </summary>
    /// <param name="KeyName"></param>
    /// <param name="Default"></param>
    /// <returns></returns>
    public string Read(string KeyName, string Default)
    {
        // Clearing Log first means a non-empty Log below was set by this call's Read.
        p_Log = "";
        string result = Read(KeyName);
        if (result.Length == 0)
        {
            return Default;
        }
        else
        {
            if (p_Log.Length > 0)//error og
            {
                // Only "FAIL" together with an error maps to Default; a stored value that is
                // literally "FAIL" and read without error is returned as is.
                if (result.Equals("FAIL"))
                {
                    return Default;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Reads an REG_SZ value. 
    /// Does not look in Wow6432Node.
    /// </summary>
    /// <param name="KeyName"></param>
    /// <returns></returns>
    public string Read(string KeyName)
    {
        string result = null;

        try
        {
            // The "" default covers a missing value. A missing key makes GetValue return null,
            // turned into "" below, and a non-string value throws on the cast, giving "FAIL".
            result = (string)Microsoft.Win32.Registry.GetValue(RegLocation, KeyName, "");
        }
        catch (Exception Ex)
        {
            p_Log = Ex.Message;
            return "FAIL";
        }

        if (result == null)
        {
            return "";
        }

        return result;
    }
}
