using System;
using System.Linq;
using Microsoft.Win32;


	public partial class _Registry
{
	/// <summary>
	/// The prot_ fields keep the constructor values for reset. Note that subKeyBackup returns
	/// prot_subKey, not the value stored by subKey_Save.
	/// </summary>
	protected String prot_userRoot;
	protected String prot_subKey;
	private String p_Log;
	private String p_subKeyBackup;

	public String userRoot;
	public String subKey;

	public String Log
	{
		get { return p_Log; }
	}
	public string RegLocation
	{
		// Example: "HKEY_LOCAL_MACHINE" + "\" + "SOFTWARE\x". Registry.SetValue and GetValue need
		// the full root name at the start of this path.
		get { return userRoot + @"\" + subKey; }
	}
	public string subKeyBackup
	{
		get { return prot_subKey; }
	}


	public _Registry(String _userRoot, String _subKey)
	{
		this.userRoot = _userRoot;
		this.subKey = _subKey;

		prot_userRoot = _userRoot;
		prot_subKey = _subKey;
		p_Log = "";
	}


	/// <summary>
	/// Returns subkey names. Only HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE are handled; any other
	/// root, or a missing key, gives an empty array.
	/// </summary>
	public string[] ListFolders()
	{
		Microsoft.Win32.RegistryKey RegValue = null;
		string[] result = new string[0];
		Exception exception = null;

		try
		{
			//subKey is the path of the registry folder you want to consider
			if (userRoot == "HKEY_CURRENT_USER")
				RegValue = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKey);
			else if (userRoot == "HKEY_LOCAL_MACHINE")
				RegValue = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey);
		}
		catch (Exception ex)
		{
			exception = ex;
			p_Log = "Error in ListKeys" + exception.Message;
			return result;
		}

		if (RegValue != null)
		{
			result = RegValue.GetSubKeyNames();
			RegValue.Close();
		}

		return result;
	}

	/// <summary>
	/// before doing stuff that is temporary to subKey, save it an restore if needed
	/// </summary>
	public void subKey_Save()
	{
		this.p_subKeyBackup = this.subKey;
	}

	public bool subKey_Restore()
	{
		// subKey_Save must be called first; before that the backup is null and this throws.
		if (this.p_subKeyBackup.Length > 0)
		{ 
			this.subKey = this.p_subKeyBackup;
			return true;
		}
		else
			return false;
	}

	/// <summary>
	/// Reset to prot_ - values that were set in contructor
	/// </summary>
	public void reset()
	{
		userRoot = prot_userRoot;
		subKey = prot_subKey;
	}

	/// <summary>
	/// read-value with return value of default if keyname not exist or empty
	/// </summary>
	/// <param name="KeyName"></param>
	/// <param name="Default"></param>
	/// <returns></returns>
	public String Read64(String KeyName, String Default)
	{
		String result = Read64(KeyName);
		if (result.Length == 0)
			result = Default;

		return result;
	}

	/// <summary>
	/// Delete Value of all keys beginning with...simillar as Reset
	/// </summary>
	/// <param name="StartFilter"></param>
	public int DeleteKeys(String StartFilter)
	{
		int max;
		int count; //deleted Keys
		String[] items;
		items = this.ListKeys();
		count = 0;

		max = items.Length - 1;

		for (int i = 0; i <= max; i++)
		{
			string item = items[i];
			if (item.StartsWith(StartFilter))
			{
				DeleteValue(item);
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Delete Value of all keys...simillar as Reset
	/// </summary>
	public int DeleteKeys()
	{
		int max;
		int count; //deleted Keys
		String[] items;
		items = this.ListKeys();
		count = 0;

		max = items.Length - 1;

		for (int i = 0; i <= max; i++)
		{
			DeleteValue(items[i]);
			count++;
		}

		return count;
	}

	/// <summary>
	/// [userRoot + subKey] [eg. "HKEY_LOCAL_MACHINE", "SOFTWARE\\gtk-sharp\\"]
	/// list all keys available
	/// </summary>
	/// <returns></returns>
	public String[] ListKeys()
	{
		Microsoft.Win32.RegistryKey RegValue = null;
		String[] result = new String[0];
		Exception exception = null;

		try
		{
			//subKey is the pat of the registry folder you want to consider
			if (userRoot == "HKEY_CURRENT_USER")
				RegValue = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKey);
			else if (userRoot == "HKEY_LOCAL_MACHINE")
				RegValue = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey);
			else if (userRoot == "HKEY_USERS")
				RegValue = Microsoft.Win32.Registry.Users.OpenSubKey(subKey);
			else
				RegValue = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(subKey);
		}
		catch (Exception ex)
		{
			exception = ex;
			p_Log = "Error in ListKeys" + exception.Message;
			return result;
		}


		if (RegValue != null)
		{
			result = RegValue.GetValueNames();
			RegValue.Close();
		}

		return result;
	}

	/// <summary>
	/// read32bit true uses Read; false uses Read64.
	/// </summary>
	public String ReadBitCheck(String KeyName, bool read32bit)
	{
		return read32bit ? Read(KeyName) : Read64(KeyName);
	}

	/// <summary>
	/// [userRoot] [eg. "HKEY_LOCAL_MACHINE"];     Read function 
	/// returns 1-byte-Array
	/// </summary>
	/// <param name="value">The value returns the specific variable we want to get</param>

	public byte[] ReadB(string value)
	{
		Microsoft.Win32.RegistryKey RegValue = null;
		byte[] result = null;
		Exception exception = null;

		try
		{
			if (userRoot == "HKEY_CURRENT_USER")
				RegValue = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKey);
			else if (userRoot == "HKEY_LOCAL_MACHINE")
				RegValue = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey);
			else if (userRoot == "HKEY_USERS")
				RegValue = Microsoft.Win32.Registry.Users.OpenSubKey(subKey);
			else
				RegValue = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(subKey);

			// A missing subkey makes RegValue null and this throws; the catch returns null with
			// the message in Log. Data that is not binary also throws. A missing value gives
			// "RegValue empty!".
			result = (byte[])RegValue.GetValue(value);
		}
		catch (Exception ex)
		{
			exception = ex;
			p_Log = exception.Message;
			return null;
		}
		finally
		{
			if (RegValue != null)
				RegValue.Close();
		}

		if (result == null)
		{
			this.p_Log = "RegValue empty!";
			return null;
		}
		return result;
	}


	/// <summary>
	/// [userRoot] [eg. "HKEY_LOCAL_MACHINE"]; [subKey] should be simillar to: "SOFTWARE\\gtk-sharp\\";
	/// this finds the key
	/// </summary>
	public bool KeyExists(string userRoot, string location)
	{
		Microsoft.Win32.RegistryKey regValue;

		if (userRoot == "HKEY_CURRENT_USER")
			regValue = Microsoft.Win32.Registry.CurrentUser;
		else if (userRoot == "HKEY_LOCAL_MACHINE")
			regValue = Microsoft.Win32.Registry.LocalMachine;
		else if (userRoot == "HKEY_USERS")
			regValue = Microsoft.Win32.Registry.Users;
		else
			regValue = Microsoft.Win32.Registry.ClassesRoot;

		using Microsoft.Win32.RegistryKey opened = regValue.OpenSubKey(location);
		bool result = opened != null;
		return result;
	}



	/*======================================================================================
	 * 
	 * READ/WRITE (NORMAL)
	 * 
	 *======================================================================================
	 */


	//opens a RegistryKey and writes the given Value into it, given the key name
	//relies on internal class members for the key's parent and path.
	public bool WriteW(string KeyName, Int32 Value)
	{
		try
		{
			//we don't need too much try and catch since HKLM is the only key 
			Microsoft.Win32.Registry.SetValue(RegLocation, KeyName, Value, RegistryValueKind.DWord);
		}
		catch (Exception ex)
		{
			p_Log = ex.ToString();
			return false;
		}

		return true;
	}

	/// <summary>
	/// [bool] This function writes a specific value to the given Key Name [string] in the instantiated RegKeyParent & RegKeyPath [eg. "HKEY_CURRENT_USER\\"]
	/// </summary>
	/// <param name="KeyName"></param>
	/// <param name="Value"></param>
	/// <returns></returns>
	public bool Write(String KeyName, String Value)
	{
		try
		{
			//we don't need too much try and catch since HKLM is the only key 
			Microsoft.Win32.Registry.SetValue(RegLocation, KeyName, Value, RegistryValueKind.String);
		}
		catch (Exception ex)
		{
			p_Log = ex.ToString();
			return false;
		}

		return true;
	}

	/// <summary>
	/// [Int32] opens a RegistryKey and gets an integer value from it, returns the default if fail
	/// </summary>
	/// <param name="KeyName"></param>
	/// <returns>the return value of the given key.</returns>
	/// 
	public Int32 ReadW(String KeyName, Int32 @default)
	{
		Int32 result;

		try
		{
			// A missing value returns "", and a missing key returns null. Both casts throw, as
			// does data that is not a DWORD, so every such case ends with @default.
			result = (Int32)Microsoft.Win32.Registry.GetValue(RegLocation, KeyName, "");
		}
		catch (Exception ex)
		{
			String exception = ex.Message;
			result = @default;
		}

		return result;
	}

	/// <summary>
	/// [string] overloaded function for Wild-AnyCPU-System ;opens a RegistryKey and gets a string value from it, returns the default if fail
	/// </summary>
	/// <param name="KeyName"></param>
	/// <returns>the return value of the given key.</returns>
	/// 
	public String Read(String KeyName, String Default)
	{
		// Log is cleared first so a non-empty Log afterwards means this call failed. That tells
		// the "FAIL" error marker apart from a stored value that happens to read "FAIL".
		this.p_Log = "";

		String result = Read(KeyName);

		if (result.Length == 0)
			return Default;

		if (p_Log.Length > 0)
		{
			if (result.Equals("FAIL"))
				return Default;
		}

		return result;
	}


	/// <summary>
	/// [string] opens a RegistryKey and gets a string value from it
	/// </summary>
	/// <param name="KeyName"></param>
	/// <returns>the return value of the given key.</returns>
	public String Read(String KeyName)
	{
		String RegValue = null;

		try
		{
			// A missing key gives null and a missing value gives ""; both return "". Data that is
			// not a string makes the cast throw, which returns "FAIL".
			RegValue = (String)Microsoft.Win32.Registry.GetValue(RegLocation, KeyName, "");
		}
		catch (Exception ex)
		{
			p_Log = ex.Message;
			return "FAIL";
		}

		if (RegValue == null)
			return "";

		return RegValue;
	}
}
