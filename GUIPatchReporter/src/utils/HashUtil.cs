using System.Security.Cryptography;
using System.Text;

namespace utils
{
    public static class HashUtil
    {
        /// <summary>
        /// SHA-1 of the text, as hex
        /// </summary>
        public static string getSHA1(ref string text)
        {
            // Hashes the UTF-8 bytes, so the result does not depend on culture.
            return Module1.hashToString(new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes(text)));
        }
    }
}
