using System;
using System.Linq;
using System.Management;


public class _WMI
{
	private string p_lasterror;

	public string lasterror
	{
		get { return p_lasterror; }
	}

	/// <summary>
	/// Public default root namespace for WMI queries: \\localhost\root\CIMV2
	/// </summary>
	public string defaultNamespace;

	/// <summary>
	/// Can be used to set the delimiter token for retrieving properties that are of type string[] or ushort[].
	/// </summary>
	public string Delimiter;


	public _WMI()
	{
		// Queries without an explicit root go to the local machine.
		defaultNamespace = @"\\localhost\root\cimv2";
		Delimiter = ";";
	}


	/// <summary>
	/// Checks whether types a and b are identical, inherit from one another or share the same base type.
	/// </summary>
	public bool TypeCompare(Type a, Type b)
	{
		// Two null types also count as equal.
		if (a == b)
		{
			return true;
		}
		if ((a != null) && (b != null))
		{
			// if a does not inherit b and b does not inherit a
			// if the type of a does not equal the type of b
			if ((!a.IsSubclassOf(b) && !b.IsSubclassOf(a)) && (a.BaseType != b.BaseType || a.BaseType == null || a.BaseType == typeof(object)))
			{
				return false;
			}
			return true;
		}
		return false;
	}


	/// <summary>
	/// Generic query method, searches the specified Root Namespace for specified class members matching a custom WHERE clause.<br/>
	/// Results are pushed into a Result Array.<br/><br/>
	/// <example>
	/// <code>
	///  query( <br/> 
	///   root = \\localhost\root\cimv2, <br/> 
	///   query = SELECT * FROM Win32_OperatingSystem, <br/> 
	///   Properties ={"Name", "Version", "CSDVersion"}, <br/> 
	///   result, verbose = true<br/> 
	///  ); <br/> 
	///  </code>
	/// </example>
	/// </summary>
	/// <param name="root">WMI Root namespace to search in, i.e. \\localhost\root\cimv2</param> 
	/// <param name="query">Query string matching a WMI class, i.e. "SELECT * FROM Win32_OperatingSystem"</param> 
	/// <param name="Properties">An array listing all class members to obtain the values of from the specified class and WHERE conditions.</param> 
	/// <param name="result">Output array for storing all resulting strings. This array will be resized (containing 0 elements in case of an error) after the function has been executed.</param> 
	/// <param name="verbose">Currently not used.</param>
	public bool query(string root, string query, string[] Properties, ref string[] result, bool verbose)
	{
		ManagementObjectSearcher searcher = null;
		bool success = true;
		// Cleared first, so a failure returns false with either no entries or the entries gathered
		// before the exception.
		result = new string[0];

		try
		{
			searcher = new ManagementObjectSearcher(root, query);
			using ManagementObjectCollection mobs = searcher.Get();
			foreach (ManagementObject mob in mobs)
			using (mob)
			{
				// Objects whose text form is empty contribute no entries.
				if (mob.ToString().Length > 0)
				{
					// The output is flat, one entry per property per object in Properties order.
					// Two properties over three objects give 6 entries, and entry r*2+p is
					// property p of object r.
					foreach (string name in Properties)
					{
						// A null or unreadable property still adds "", which keeps the positions
						// aligned.
						string result_rec = "";
						try
						{
							if (mob[name] != null)
							{
								// Only ushort[] and string[] are joined with Delimiter. Other
								// array types yield "".
								if (mob[name].GetType().IsArray)
								{
									ushort[] arrayU = mob[name] as ushort[];
									if (arrayU != null)
									{
										if (arrayU.Length > 0)
										{
											for (int i = 0; i < arrayU.Length; i++)
											{
												result_rec = result_rec + Convert.ToString(arrayU[i]);
												if (i < (arrayU.Length - 1))
												{
													result_rec = result_rec + Delimiter;
												}
											}
										}
									}
									else
									{
										string[] arrayS = mob[name] as string[];
										if (arrayS != null)
										{
											if (arrayS.Length > 0)
											{
												for (int i = 0; i < arrayS.Length; i++)
												{
													result_rec = result_rec + arrayS[i];
													if (i < (arrayS.Length - 1))
													{
														result_rec = result_rec + Delimiter;
													}
												}
											}
										}
									}
								}
								else
								{
									result_rec = mob[name].ToString();
								}
							}
						}
						catch (Exception exception)
						{
							// A failure on one property is recorded but does not fail the query.
							p_lasterror = exception.Message;
						}
						Array.Resize<string>(ref result, result.Length + 1);
						result[result.Length - 1] = result_rec;
					}
				}
			} //generic loop


		}
		catch (Exception exception)
		{
			p_lasterror = exception.Message;
			success = false;
		}
		if (searcher != null)
		{
			searcher.Dispose();
		}
		return success;
	}


	/// <summary>
	/// Short hand version of the generic query() method that returns the first value of the given property in the default namespace, or null.
	/// </summary>
	public string query(string query, string prop)
	{
		string[] resultArray = new string[] { "" };

		// No matching object yields null. A null property on the first object yields "".
		if ((this.query(defaultNamespace, query, new string[] { prop }, ref resultArray, true)) && (resultArray.Length >= 1))
		{
			{
				return resultArray[0];
			}
		}
		return null;
	}

	/// <summary>
	/// This variant of query() reads a single property in the default namespace and pushes the resulting strings into a string array.
	/// </summary>
	public bool query(string query, string Property, ref string[] result)
	{
		string[] strArray = new string[] { Property };
		return this.query(defaultNamespace, query, strArray, ref result, true);
	}

	public bool query(string query, string[] Properties, ref string[] result)
	{
		return this.query(defaultNamespace, query, Properties, ref result, true);
	}
}
