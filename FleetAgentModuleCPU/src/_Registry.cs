/*
 * Wraps Microsoft.Win32 registry access around a current location made of a root name string and a
 * subkey path. Callers may change userRoot and subKey, while the constructor values are kept so
 * that reset can return to them. subKey_Save and subKey_Restore keep one extra saved path. Methods
 * report failure through return values such as false, null, "FAIL" or a caller default rather than
 * by throwing, and they put the error text in Log.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;

public class _RegistryKey
{
	public _RegistryKey()
	{
	}

	public string name;

	public ValueType lastWrite;
}

public partial class _Registry
{
	public _Registry(string _userRoot, string _subKey)
	{
		this.userRoot = _userRoot;
		this.subKey = _subKey;
		this.prot_userRoot = _userRoot;
		this.prot_subKey = _subKey;
		this.p_Log = "";
	}

	public string Log
	{
		get
		{
			return this.p_Log;
		}
	}

	public string RegLocation
	{
		get
		{
			// Example: root HKEY_LOCAL_MACHINE and subkey SOFTWARE\X\cpu give
			// HKEY_LOCAL_MACHINE\SOFTWARE\X\cpu, the full path form that Registry.GetValue and
			// SetValue take.
			return this.userRoot + "\\" + this.subKey;
		}
	}

	/// <summary>
	/// Returns the path given to the constructor, not the one stored by subKey_Save.
	/// </summary>
	public string subKeyBackup
	{
		get
		{
			return this.prot_subKey;
		}
	}

	/// <summary>
	/// Lists subkey names, unlike ListKeys, which lists value names. Only HKEY_CURRENT_USER and
	/// HKEY_LOCAL_MACHINE are recognized here. Any other root, a missing key or an open error
	/// returns an empty array.
	/// </summary>
	public string[] ListFolders()
	{
		RegistryKey registryKey = null;
		string[] array = new string[0];
		string[] result;
		try
		{
			bool flag = this.userRoot == "HKEY_CURRENT_USER";
			if (flag)
			{
				registryKey = Registry.CurrentUser.OpenSubKey(this.subKey);
			}
			else
			{
				bool flag2 = this.userRoot == "HKEY_LOCAL_MACHINE";
				if (flag2)
				{
					registryKey = Registry.LocalMachine.OpenSubKey(this.subKey);
				}
			}
		}
		catch (Exception ex)
		{
			this.p_Log = "Error in ListKeys" + ex.Message;
			result = array;
			return result;
		}
		bool flag3 = registryKey != null;
		if (flag3)
		{
			array = registryKey.GetSubKeyNames();
			registryKey.Close();
		}
		return array;
	}

	public void subKey_Save()
	{
		this.p_subKeyBackup = this.subKey;
	}

	public bool subKey_Restore()
	{
		bool result;
		// Returns false and leaves subKey unchanged when the saved path is empty.
		if (this.p_subKeyBackup.Length > 0)
		{
			this.subKey = this.p_subKeyBackup;
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	public void reset()
	{
		this.userRoot = this.prot_userRoot;
		this.subKey = this.prot_subKey;
	}

	public string Read64(string KeyName, string Default)
	{
		string text = this.Read64(KeyName);
		bool flag = text.Length == 0;
		string result;
		if (flag)
		{
			result = Default;
		}
		else
		{
			result = text;
		}
		return result;
	}

	/// <summary>
	/// Deletes values, not subkeys, whose names start with StartFilter. The count is of names
	/// passed to DeleteValue.
	/// </summary>
	public int DeleteKeys(string StartFilter)
	{
		string[] array = this.ListKeys();
		int deleted = 0;
		for (int i = 0; i < array.Length; i++)
		{
			string text = array[i];
			bool flag = text.StartsWith(StartFilter);
			if (flag)
			{
				this.DeleteValue(text);
				deleted++;
			}
		}
		return deleted;
	}

	public int DeleteKeys()
	{
		string[] array = this.ListKeys();
		int deleted = 0;
		for (int i = 0; i < array.Length; i++)
		{
			this.DeleteValue(array[i]);
			deleted++;
		}
		return deleted;
	}

	/// <summary>
	/// Roots other than the three named ones fall through to HKEY_CLASSES_ROOT.
	/// </summary>
	public string[] ListKeys()
	{
		RegistryKey registryKey = null;
		string[] array = new string[0];
		string[] result;
		try
		{
			bool flag = this.userRoot == "HKEY_CURRENT_USER";
			if (flag)
			{
				registryKey = Registry.CurrentUser.OpenSubKey(this.subKey);
			}
			else
			{
				bool flag2 = this.userRoot == "HKEY_LOCAL_MACHINE";
				if (flag2)
				{
					registryKey = Registry.LocalMachine.OpenSubKey(this.subKey);
				}
				else
				{
					bool flag3 = this.userRoot == "HKEY_USERS";
					if (flag3)
					{
						registryKey = Registry.Users.OpenSubKey(this.subKey);
					}
					else
					{
						registryKey = Registry.ClassesRoot.OpenSubKey(this.subKey);
					}
				}
			}
		}
		catch (Exception ex)
		{
			this.p_Log = "Error in ListKeys" + ex.Message;
			result = array;
			return result;
		}
		bool flag4 = registryKey != null;
		if (flag4)
		{
			array = registryKey.GetValueNames();
			registryKey.Close();
		}
		return array;
	}

	public string ReadBitCheck(string KeyName, bool read32bit)
	{
		bool flag = read32bit;
		string result;
		if (flag)
		{
			result = this.Read(KeyName);
		}
		else
		{
			result = this.Read64(KeyName);
		}
		return result;
	}

	public byte[] ReadB(string value)
	{
		RegistryKey registryKey = null;
		byte[] array = null;
		byte[] result;
		try
		{
			bool flag = this.userRoot == "HKEY_CURRENT_USER";
			if (flag)
			{
				registryKey = Registry.CurrentUser.OpenSubKey(this.subKey);
			}
			else
			{
				bool flag2 = this.userRoot == "HKEY_LOCAL_MACHINE";
				if (flag2)
				{
					registryKey = Registry.LocalMachine.OpenSubKey(this.subKey);
				}
				else
				{
					bool flag3 = this.userRoot == "HKEY_USERS";
					if (flag3)
					{
						registryKey = Registry.Users.OpenSubKey(this.subKey);
					}
					else
					{
						registryKey = Registry.ClassesRoot.OpenSubKey(this.subKey);
					}
				}
			}
			// Any failure to open the key, read the value or cast it to a byte array lands in the
			// catch and returns null, with the message in Log. The key is closed in finally either
			// way.
			array = (byte[])registryKey.GetValue(value);
		}
		catch (Exception ex)
		{
			this.p_Log = ex.Message;
			result = null;
			return result;
		}
		finally
		{
			if (registryKey != null)
				registryKey.Close();
		}
		bool flag4 = array == null;
		if (flag4)
		{
			this.p_Log = "RegValue empty!";
			result = null;
		}
		else
		{
			result = array;
		}
		return result;
	}

	/// <summary>
	/// Checks the root and path passed as arguments, not the instance's current location. An
	/// unrecognized root means HKEY_CLASSES_ROOT.
	/// </summary>
	public bool KeyExists(string userRoot, string location)
	{
		bool flag = userRoot == "HKEY_CURRENT_USER";
		RegistryKey registryKey;
		if (flag)
		{
			registryKey = Registry.CurrentUser;
		}
		else
		{
			bool flag2 = userRoot == "HKEY_LOCAL_MACHINE";
			if (flag2)
			{
				registryKey = Registry.LocalMachine;
			}
			else
			{
				bool flag3 = userRoot == "HKEY_USERS";
				if (flag3)
				{
					registryKey = Registry.Users;
				}
				else
				{
					registryKey = Registry.ClassesRoot;
				}
			}
		}
		using RegistryKey opened = registryKey.OpenSubKey(location);
		bool result = opened != null;
		return result;
	}

	public bool WriteW(string KeyName, int Value)
	{
		bool result;
		try
		{
			// Registry.SetValue creates the key if it is missing, so writes into a new subkey such
			// as the cpu history need no separate creation step.
			Registry.SetValue(this.RegLocation, KeyName, Value, RegistryValueKind.DWord);
		}
		catch (Exception ex)
		{
			this.p_Log = ex.ToString();
			result = false;
			return result;
		}
		result = true;
		return result;
	}

	public bool Write(string KeyName, string Value)
	{
		bool result;
		try
		{
			Registry.SetValue(this.RegLocation, KeyName, Value, RegistryValueKind.String);
		}
		catch (Exception ex)
		{
			this.p_Log = ex.ToString();
			result = false;
			return result;
		}
		result = true;
		return result;
	}

	public int ReadW(string KeyName, int @default)
	{
		int num;
		try
		{
			// A missing value returns the "" default and a missing key returns null. Neither
			// unboxes to int, so both reach the catch and give @default, as does a value stored as
			// a string.
			num = (int)Registry.GetValue(this.RegLocation, KeyName, "");
		}
		catch (Exception)
		{
			num = @default;
		}
		return num;
	}

	public string Read(string KeyName, string Default)
	{
		// Clearing Log first lets this overload tell a "FAIL" caused by an exception apart from a
		// stored value that literally reads FAIL.
		this.p_Log = "";
		string text = this.Read(KeyName);
		bool flag = text.Length == 0;
		string result;
		if (flag)
		{
			result = Default;
		}
		else
		{
			bool flag2 = this.p_Log.Length > 0 && text.Equals("FAIL");
			if (flag2)
			{
				result = Default;
			}
			else
			{
				result = text;
			}
		}
		return result;
	}

	public string Read(string KeyName)
	{
		string text = null;
		string result;
		try
		{
			// A non-string value such as a DWORD fails the cast and is reported as "FAIL". A
			// missing key yields null, which is returned as "".
			text = (string)Registry.GetValue(this.RegLocation, KeyName, "");
		}
		catch (Exception ex)
		{
			this.p_Log = ex.Message;
			result = "FAIL";
			return result;
		}
		bool flag = text == null;
		if (flag)
		{
			result = "";
		}
		else
		{
			result = text;
		}
		return result;
	}

	protected string prot_userRoot;

	protected string prot_subKey;

	private string p_Log;

	private string p_subKeyBackup;

	public string userRoot;

	public string subKey;
}
