/*
 * Runs WQL queries through System.Management and flattens the requested properties of every
 * returned object into one string array. The main query overload appends one entry per property
 * per object, in the order the properties are given. A property that is missing or fails to read
 * becomes null, and array values are joined with Delimiter. The other overloads fill in
 * defaultNamespace. Exception messages are kept in lasterror rather than thrown. TypeCompare is a
 * separate check on how two types are related.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

public class WmiHelper
{
        /// <summary>
        /// The namespace path used by the convenience overloads; the constructor sets it to the
        /// local cimv2 namespace.
        /// </summary>
        public string defaultNamespace;
        /// <summary>
        /// Holds the message of the latest caught exception. It is never cleared, so it may come
        /// from an earlier call.
        /// </summary>
        private string p_lasterror;

        public string lasterror
        {
                get { return p_lasterror; }
        }

        /// <summary>
        /// Joins the elements of array-valued properties, for example ushort[] {1, 2, 3} becomes
        /// "1;2;3".
        /// </summary>
        public string Delimiter;

        public WmiHelper()
        {
                defaultNamespace = "\\\\localhost\\root\\cimv2";
                Delimiter = ";";
        }

        /// <summary>
        /// Returns the first property value of the first object. It returns null when the query
        /// fails, when nothing matches, or when that value itself is null.
        /// </summary>
        public string query(string query, string prop)
        {
                string[] result = null;
                string[] props = new string[] { prop };
                if (this.query(defaultNamespace, query, props, ref result, true))
                {
                        if (result.Length >= 1) { return result[0]; }
                }
                return null;
        }

        /// <summary>
        /// result receives objects × Properties entries in row order. The method returns false only
        /// when the search or enumeration itself throws.
        /// </summary>
        public bool query(string root, string query, string[] Properties, ref string[] result, bool verbose)
        {
                string returnValue = null;
                ManagementObjectSearcher searcher = null;
                ManagementObject obj = null;
                List<string> list = new List<string>();
                // Errors on single properties are caught inside the delegate and leave success
                // true.
                bool success = true;
                try
                {
                        searcher = new ManagementObjectSearcher(root, query);
                        using ManagementObjectCollection objects = searcher.Get();
                        foreach (ManagementObject item in objects)
                        using (item)
                        {
                                obj = item;
                                // Objects whose ToString is empty are skipped whole, adding no
                                // entries, so the three-per-object layout stays aligned.
                                if (obj.ToString().Length == 0) { continue; }
                                Array.ForEach(Properties, delegate (string prop)
                                {
                                        // Reset for each property so that a value from the
                                        // previous property cannot carry over.
                                        returnValue = null;
                                        try
                                        {
                                                if (obj[prop] != null)
                                                {
                                                        if (obj[prop].GetType().IsArray)
                                                        {
                                                                // Starts as an empty string, so an empty array
                                                                // yields "" rather than null.
                                                                returnValue = "";
                                                                // ushort arrays are joined directly. Any other array
                                                                // is converted element by element with
                                                                // Convert.ToString below.
                                                                ushort[] ushortArray = obj[prop] as ushort[];
                                                                if (ushortArray != null)
                                                                {
                                                                        if (ushortArray.Length > 0)
                                                                        {
                                                                                for (int i = 0; i < ushortArray.Length; i++)
                                                                                {
                                                                                        returnValue += Convert.ToString(ushortArray[i]);
                                                                                        if (i < ushortArray.Length - 1) { returnValue += Delimiter; }
                                                                                }
                                                                        }
                                                                        // return only leaves the anonymous delegate; the
                                                                        // finally block still appends the value.
                                                                        return;
                                                                }
                                                                string[] stringArray = ((Array)obj[prop]).Cast<object>().Select(Convert.ToString).ToArray();
                                                                if (stringArray != null && stringArray.Length > 0)
                                                                {
                                                                        for (int i = 0; i < stringArray.Length; i++)
                                                                        {
                                                                                returnValue += stringArray[i];
                                                                                if (i < stringArray.Length - 1) { returnValue += Delimiter; }
                                                                        }
                                                                }
                                                                return;
                                                        }
                                                        returnValue = obj[prop].ToString();
                                                }
                                        }
                                        catch (Exception ex)
                                        {
                                                p_lasterror = ex.Message;
                                        }
                                        finally
                                        {
                                                // Runs on every path, so each property adds exactly
                                                // one entry, which callers rely on when they index
                                                // result by position.
                                                list.Add(returnValue);
                                        }
                                });
                        }
                }
                catch (Exception ex)
                {
                        // After an outer failure, the entries collected so far are still returned
                        // through result.
                        p_lasterror = ex.Message;
                        success = false;
                }
                // The searcher is not in a using block, so it is disposed here on both the success
                // and failure paths.
                if (searcher != null) { searcher.Dispose(); }
                result = list.ToArray();
                return success;
        }

        public bool query(string query, string Property, ref string[] result)
        {
                string[] Properties = new string[] { Property };
                return this.query(defaultNamespace, query, Properties, ref result, true);
        }

        public bool query(string query, string[] Properties, ref string[] result)
        {
                return this.query(defaultNamespace, query, Properties, ref result, true);
        }

        /// <summary>
        /// Returns true when the types are equal, when one derives from the other, or when both
        /// share the same direct base type other than object. For example, two sibling classes
        /// deriving from Exception match, but two unrelated classes deriving straight from object
        /// do not.
        /// </summary>
        public bool TypeCompare(Type a, Type b)
        {
                // This also covers both arguments being null, which returns true.
                if (a == b)
                {
                        return true;
                }
                else if (a != null && b != null)
                {
                        // The non-short-circuit | evaluates all three tests; the && part rejects a
                        // missing base type and object as the shared base.
                        if (a.IsSubclassOf(b) | b.IsSubclassOf(a) | (a.BaseType == b.BaseType && a.BaseType != null && a.BaseType != typeof(object)))
                        {
                                return true;
                        }
                        else
                        {
                                return false;
                        }
                }
                else
                {
                        return false;
                }
        }
}
