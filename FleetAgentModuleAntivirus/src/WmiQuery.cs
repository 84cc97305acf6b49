/*
 * Runs WMI queries and flattens the results into one string array, holding one string per
 * requested property for each returned object, in the requested order. Callers read the array in
 * strides of the property count. The two short overloads use defaultNamespace with verbose
 * logging.
 */
using System;
using System.Management;

public class WmiQuery {
	private _GUIlog log;
	private string p_lasterror;
	public string lasterror {
		get { return p_lasterror; }
	}

	public string defaultNamespace;
	public string Delimiter;

	public WmiQuery() {
		log = _GUIlog.getInstance();
		defaultNamespace = @"\\localhost\root\cimv2";
		Delimiter = ";";
	}

	public bool query(string root, string query, string[] Properties, ref string[] result, bool verbose) {
		ManagementObjectSearcher searcher = null;

		bool boolRet = true;
		string v;

		// result is replaced before anything else, so callers never get null back; after a failed
		// search it may hold the values collected up to the failure.
		result = new string[0];

		string delim = this.Delimiter;

		try {

			searcher = new ManagementObjectSearcher(root, query);


			using ManagementObjectCollection tasks = searcher.Get();

			foreach (ManagementObject task in tasks) using (task) {
				// An object whose text is empty adds nothing, not even blanks.
				if (task.ToString().Length <= 0) {
					continue;
				}
				foreach (string p in Properties) {
					v = "";
					try {

						if (task[p] != null) {
							// Array values are joined with Delimiter, so ushort[] {1,2,3} becomes
							// "1;2;3". Other array types are logged and give an empty string.
							if (task[p].GetType().IsArray) {
								ushort[] o1 = task[p] as ushort[];
								if (o1 != null) {
									for (int x = 0; x < o1.Length; x++) {
										v += Convert.ToString(o1[x]);
										if (x < o1.Length - 1) {
											v += delim;
										}
									}
								} else {
									string[] o2 = task[p] as string[];
									if (o2 != null) {
										for (int x = 0; x < o2.Length; x++) {
											v += o2[x];
											if (x < o2.Length - 1) {
												v += delim;
											}
										}
									} else {
										log.write("Error! dynamic casting format not supported for property: " + p, LogType.Error);
									}
								}
							} else {
								v = task[p].ToString();
							}
						}

					} catch (Exception exx) {
						p_lasterror = exx.Message;
						if (verbose) {
							log.write("Error getting Property: " + p + " ,Exception: " + exx.Message, LogType.Error);
						}
					}
					// Every property adds exactly one entry, empty when the value is null or
					// fails, which keeps the fixed stride.
					Array.Resize<string>(ref result, result.Length + 1);
					result[result.Length - 1] = v;

				}

			}

		} catch (Exception exx) {
			p_lasterror = exx.Message;
			if (verbose) {
				log.write("Error querying WMI: " + exx.Message, LogType.Error);
			}
			// Only a failure of the search or enumeration returns false; per-property errors only
			// set lasterror.
			boolRet = false;
		}

		if (searcher != null) {
			searcher.Dispose();
		}

		return boolRet;
	}

	public bool query(string query, string Property, ref string[] result) {
		string[] p = new string[1];
		p[0] = Property;
		return this.query(defaultNamespace, query, p, ref result, true);
	}

	public bool query(string query, string[] Properties, ref string[] result) {
		return this.query(defaultNamespace, query, Properties, ref result, true);
	}
	/// <summary>
	/// True for identical types, when either derives from the other, or when both share a base type
	/// other than object.
	/// </summary>
	public bool TypeCompare(Type a, Type b) {
		if (a == b) {
			return true;
		}
		if(a != null && b != null) {
			if (a.IsSubclassOf(b) || b.IsSubclassOf(a)) {
				return true;
			}
			if (a.BaseType == b.BaseType && a.BaseType != null && a.BaseType != typeof(object)) {
				return true;
			}
		}
		return false;
	}
}
