using System;
using Microsoft.Win32;

/// <summary>
/// Reading the 64-bit view and deleting values, through the hive's base key.
/// </summary>
public partial class _Registry
{
    private RegistryKey rootKey(RegistryView view)
    {
        // Any root name other than the three below falls back to HKEY_CLASSES_ROOT, as ListKeys
        // does.
        RegistryHive hive = RegistryHive.ClassesRoot;
        if (userRoot == "HKEY_CURRENT_USER") hive = RegistryHive.CurrentUser;
        else if (userRoot == "HKEY_LOCAL_MACHINE") hive = RegistryHive.LocalMachine;
        else if (userRoot == "HKEY_USERS") hive = RegistryHive.Users;
        return RegistryKey.OpenBaseKey(hive, view);
    }

    /// <summary>
    /// reads a string value from the 64-bit view of the registry, "" when missing
    /// </summary>
    public string Read64(string KeyName)
    {
        try
        {
            // RegistryView.Registry64 reaches the 64-bit view even from a 32-bit process, where
            // OpenSubKey alone would be redirected.
            using (RegistryKey key = rootKey(RegistryView.Registry64).OpenSubKey(subKey))
            {
                object value = key == null ? null : key.GetValue(KeyName);
                return value == null ? "" : value.ToString();
            }
        }
        catch (Exception e)
        {
            p_Log = e.Message;
            return "";
        }
    }

    public bool DeleteValue(string KeyName)
    {
        try
        {
            // A missing subkey leaves key null; the resulting exception is caught and returns
            // false.
            using (RegistryKey key = rootKey(RegistryView.Default).OpenSubKey(subKey, true))
            {
                // throwOnMissingValue false: deleting a value that is not there still counts as
                // success.
                key.DeleteValue(KeyName, false);
            }
            return true;
        }
        catch (Exception e)
        {
            p_Log = e.Message;
            return false;
        }
    }
}
