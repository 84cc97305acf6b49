/*
 * Runs WMI queries and flattens the chosen properties of every returned object into one string
 * array. The main query overload does the work; the others fill in the default local cimv2
 * namespace or return only the first value. Array properties are joined with Delimiter, and
 * failures are recorded in lasterror instead of being thrown. lasterror is written only when an
 * exception occurs, so it can still hold a message from an earlier call.
 */
using System;
using System.Security.Principal;
using System.Management;

public class _WMI
{
    private string p_lasterror;
    public string lasterror { get { return p_lasterror; } }
    public string defaultNamespace;
    public string Delimiter;

    public _WMI()
    {
        defaultNamespace = "\\\\localhost\\root\\cimv2";
        Delimiter = ";";
    }

    public string query(string query, string prop)
    {
        string[] result = null;
        bool success = this.query(defaultNamespace, query, new string[] { prop }, ref result, true);

        // Returns the first object's value, or null when the query failed or matched nothing.
        return (success && result.Length != 0) ? result[0] : default(String);
    }

    public bool query(string root, string query, string[] Properties, ref string[] result, bool verbose)
    {
        bool retValue = true;
        ManagementObjectSearcher searcher = null;
        ManagementObject m = null;
        // result is reset first, so on failure the caller gets an empty array or only the entries
        // added before the exception.
        result = new string[0];

        try
        {
            searcher = new ManagementObjectSearcher(root, query);
            using ManagementObjectCollection objects = searcher.Get();
            foreach (ManagementObject item in objects)
            using (item)
            {
                m = item;
                // Objects whose text form is empty are skipped and add no entries.
                if (m.ToString().Length > 0)
                {
                    // Each object adds one entry per property, so two objects queried for
                    // {"Name","Size"} give [Name1, Size1, Name2, Size2].
                    foreach (string prop in Properties)
                    {
                        String temp = "";
                        try
                        {
                            if (m[prop] != null)
                            {
                                // Only UInt16 and String arrays are joined, e.g. {3, 7} becomes
                                // "3;7"; any other array type yields an empty entry.
                                if (m[prop].GetType().IsArray)
                                {
                                    UInt16[] arr = m[prop] as System.UInt16[];
                                    if (arr != null)
                                    {
                                        if (arr.Length > 0)
                                        {
                                            for (int i = 0; i < arr.Length; i++)
                                            {
                                                temp += Convert.ToString(arr[i]);
                                                if (i < arr.Length - 1)
                                                    temp += Delimiter;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        String[] arr1 = m[prop] as System.String[];
                                        if (arr1 != null)
                                        {
                                            if (arr1.Length > 0)
                                            {
                                                for (int i = 0; i < arr1.Length; i++)
                                                {
                                                    temp += arr1[i];
                                                    if (i < arr1.Length - 1)
                                                        temp += Delimiter;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    temp = m[prop].ToString();
                                }
                            }

                        }
                        catch (Exception e)
                        {
                            // A failure reading one property is recorded but not fatal: the entry
                            // is still added as an empty string so positions stay aligned.
                            p_lasterror = e.Message;
                        }
                        // The array grows by one on each property read.
                        Array.Resize(ref result, result.Length +1);
                        result[result.Length - 1] = temp;
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Errors from the search itself, such as a bad namespace or query, make the method
            // return false.
            p_lasterror = e.Message;
            retValue = false;
        }
        finally
        {
            if (m != null)
                m.Dispose();
            if (searcher != null)
                searcher.Dispose();
        }

        return retValue;
    }

    public bool query(string query, string Property, ref string[] result)
    {
        return this.query(defaultNamespace, query, new string[] { Property}, ref result, true);
    }

    public bool query(string query, string[] Properties, ref string[] result)
    {
        return this.query(defaultNamespace, query, Properties, ref result, true);
    }

    public bool TypeCompare(Type a, Type b)
    {
        if (a == b)
            return true;

        if (a != null && b != null)
        {
            // Here && binds tighter than ||, so the third case means both share the same base type
            // other than object, e.g. two classes deriving from Stream match. Two null arguments
            // match through the equality check above.
            return (a.IsSubclassOf(b) || b.IsSubclassOf(a) || a.BaseType == b.BaseType && a.BaseType != null && a.BaseType != typeof(object));
        }

        return false;
    }
}
