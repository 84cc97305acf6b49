/*
 * Runs WMI queries through System.Management and flattens the requested properties of every
 * returned object into one string array. The five-argument query overload does the work: it walks
 * each result object, turns each property into text, joining ushort and string arrays with
 * Delimiter, and appends it. The other overloads supply defaultNamespace and wrap a single
 * property name in an array. Errors are stored for lasterror instead of being thrown. TypeCompare
 * is a separate helper that checks whether two types are related.
 */
using System;
using System.Management;

public class _WMI
{
    /// <summary>
    /// Holds the message of the most recently caught exception; a successful query leaves it
    /// unchanged.
    /// </summary>
    private string p_lasterror;

    public string lasterror
    {
        get { return p_lasterror; }
    }

    public string defaultNamespace;
    /// <summary>
    /// Placed between elements when an array-valued property is joined into one string.
    /// </summary>
    public string Delimiter;

    public _WMI()
    {
        defaultNamespace = @"\\localhost\root\cimv2";
        Delimiter = ";";
    }

    /// <summary>
    /// Returns only the first object's value, or null when the query fails or matches no objects; a
    /// null property gives "".
    /// </summary>
    public string query(string query, string prop)
    {
        string[] props;
        string[] result = null;

        props = new string[] { prop };

        if (this.query(defaultNamespace, query, props, ref result, true) && result.Length >= 1)
        {
            return result[0];
        }
        else return null;
    }


    /// <summary>
    /// Result is flat, with one entry per requested property for each object in turn, e.g. two
    /// objects and {A,B} give [A1,B1,A2,B2]. Returns false only when creating or enumerating the
    /// searcher throws, and result keeps any entries already added.
    /// </summary>
    public bool query(string root, string query, string[] Properties, ref string[] result, bool verbose)
    {
        ManagementObjectSearcher moSearcher = null;
        ManagementObject SerObject = null;

        bool retval = true;

        // Reset first so callers get an empty, non-null array even when the search throws.
        result = new string[0];

        try
        {
            moSearcher = new ManagementObjectSearcher(root, query);

            using ManagementObjectCollection queryObjs = moSearcher.Get();
            foreach (ManagementObject queryObj in queryObjs)
            using (queryObj)
            {
                // Objects whose text form is empty add no entries.
                if (queryObj.ToString().Length <= 0) continue;

                foreach (string prop in Properties)
                {
                    // Defaults to "" so a null or unreadable property still fills its slot and
                    // later entries stay aligned.
                    string Value = "";

                    try
                    {
                        if (queryObj[prop] != null)
                        {
                            if (queryObj[prop].GetType().IsArray)
                            {

                                // Numeric arrays are joined as decimal text, e.g. {1,2} becomes
                                // "1;2" with the default Delimiter.
                                ushort[] m = queryObj[prop] as ushort[];

                                if (m != null)
                                {
                                    for (int i = 0; i < m.Length; i++)
                                    {
                                        Value += Convert.ToString(m[i]);
                                        if (i < m.Length - 1)
                                            Value += Delimiter;
                                    }
                                }
                                else
                                {
                                    // Array types other than ushort[] and string[] leave Value as
                                    // "".
                                    string[] s = queryObj[prop] as string[];
                                    if (s != null && s.Length > 0)
                                    {
                                        for (int i = 0; i < s.Length; i++)
                                        {
                                            Value += s[i];
                                            if (i < s.Length - 1)
                                                Value += Delimiter;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Value = queryObj[prop].ToString();
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // A failure on one property is recorded, but its "" slot is still appended
                        // and the loop goes on.
                        p_lasterror = e.Message;
                    }

                    // The array grows by one per value, so each append copies all earlier entries.
                    Array.Resize<string>(ref result, result.Length + 1);
                    result[result.Length - 1] = Value;
                }
            }
        }
        catch (Exception e)
        {
            p_lasterror = e.Message;
            retval = false;
        }

        if (SerObject != null) SerObject.Dispose();
        if (moSearcher != null) moSearcher.Dispose();

        return retval;
    }



    public bool query(string query, string Property, ref string[] result)
    {
        string[] props = new string[] { Property };
        return this.query(defaultNamespace, query, props, ref result, true);
    }

    public bool query(string query, string[] Properties, ref string[] result)
    {
        return this.query(defaultNamespace, query, Properties, ref result, true);
    }

    /// <summary>
    /// True when the types are equal, when either derives from the other, or when both share a
    /// direct base type other than object; a single null gives false.
    /// </summary>
    public bool TypeCompare(Type a, Type b)
    {
        if (a == b) return true;                        //equal
        if (a != null && b != null)
            if (a.IsSubclassOf(b) || b.IsSubclassOf(a) || a.BaseType == b.BaseType && a.BaseType != null && a.BaseType != typeof(object))
                return true;                            //check inheretance
        return false;                                   //no successfull comparison
    }
}
