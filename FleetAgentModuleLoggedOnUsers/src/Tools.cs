using System.Security.Cryptography;
using System.Text;

public static class Tools
{
    /// <summary>
    /// hash text of the module data, to tell whether it changed
    /// </summary>
    public static string createDataHash(ref string data)
    {
        // UTF-8 here, whereas the event log module hashes ASCII bytes.
        return Module1.hashToString(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(data)));
    }
}
