/*
 * Runs WQL queries with System.Management and flattens the requested properties of each returned
 * object into one string array, object by object and property by property. Array properties are
 * joined with Delimiter. Errors are kept in lasterror, and the methods report success as a bool.
 * The convenience overloads target the local root\cimv2 namespace, and the single-value overload
 * returns only the first entry.
 */
using System;
using System.Management;

public class _WMI
{
    public string defaultNamespace;
    public string Delimiter;

    public _WMI()
    {
        this.defaultNamespace = "\\\\localhost\\root\\cimv2";
        this.Delimiter = ";";
    }

    private string p_lasterror;
    public string lasterror { get { return this.p_lasterror; } }

    public string query(string query, string prop)
    {
        string[] result = null;
        if (this.query(query, prop, ref result))
        {
            // Returns null both on query failure and when no object matched.
            if (result.Length >= 1)
            {
                return result[0];
            }
        }
        return null;
    }

    public bool query(string root, string query, string[] Properties, ref string[] result, bool verbose)
    {
        var breturn = true;
        ManagementObjectSearcher searcher = null;
        // result is cleared up front. Because it grows by reference, a failure partway through
        // leaves the caller the entries added before it.
        result = new string[0];
        try
        {
            searcher = new ManagementObjectSearcher(root, query);
            using ManagementObjectCollection mos = searcher.Get();
            foreach (ManagementObject mo in mos)
            using (mo)
            {
                // Objects whose string form is empty contribute no entries at all.
                if (mo.ToString().Length > 0)
                {
                    foreach (string p in Properties)
                    {
                        string temp = "";
                        try
                        {
                            if (mo[p] != null)
                            {
                                var t = mo[p].GetType();
                                if (t.IsArray)
                                {
                                    // ushort[] and string[] values are joined with Delimiter, e.g.
                                    // {1, 2, 3} gives "1;2;3"; any other array type leaves temp
                                    // empty.
                                    ushort[] array = mo[p] as ushort[];
                                    if (array != null)
                                    {
                                        if (array.Length > 0)
                                        {
                                            for (int i = 0; i < array.Length; ++i)
                                            {
                                                temp = temp + Convert.ToString(array[i]);
                                                if (i < (array.Length - 1))
                                                {
                                                    temp = temp + Delimiter;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        string[] sarray = mo[p] as string[];
                                        if (sarray != null)
                                        {
                                            if (sarray.Length > 0)
                                            {
                                                for (int i = 0; i < sarray.Length; ++i)
                                                {
                                                    temp = temp + sarray[i];
                                                    if (i < (sarray.Length - 1))
                                                    {
                                                        temp = temp + Delimiter;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    temp = mo[p].ToString();
                                }
                            }
                        }
                        catch (Exception E)
                        {
                            // A property that can't be read still produces an empty entry below.
                            this.p_lasterror = E.Message;
                        }

                        // Each property appends exactly one entry, "" when null, so with two
                        // properties object k's values sit at 2k and 2k+1.
                        Array.Resize(ref result, result.Length + 1);
                        result[result.Length - 1] = temp;
                    }
                }
            }
        }
        catch (Exception E)
        {
            p_lasterror = E.Message;
            breturn = false;
        }
        // The searcher is disposed whether or not the query threw.
        if (searcher != null)
        {
            searcher.Dispose();
        }

        return breturn;
    }

    public bool query(string query, string Property, ref string[] result)
    {
        return this.query(this.defaultNamespace, query, new string[] { Property }, ref result, true);
    }
    public bool query(string query, string[] Properties, ref string[] result)
    {
        return this.query(this.defaultNamespace, query, Properties, ref result, true);
    }

    /// <summary>
    /// True for the same type, when either derives from the other, or when both share a direct base
    /// type other than object. A single null returns false and two nulls return true.
    /// </summary>
    public bool TypeCompare(Type a, Type b)
    {
        if (a == b)
            return true;

        if ((a != null) && (b != null))
        {
            if (a.IsSubclassOf(b) == true || b.IsSubclassOf(a) == true || a.BaseType == b.BaseType && a.BaseType != null && a.BaseType != typeof(object))
                return true;
        }
        return false;
    }
}
