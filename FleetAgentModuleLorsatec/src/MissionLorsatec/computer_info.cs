/*
 * Detects this machine's role by probing a directory and registry values, caching each answer in a
 * static boxed bool. A null cache means the check has not run; nothing resets a cache, so later
 * disk or registry changes go unseen. isKuasShip combines the three checks.
 */
using System;
using System.Runtime.InteropServices;

namespace MissionLorsatec
{
    class computer_info
    {
        /// <summary>
        /// Each cache is null or a boxed bool; the casts below unbox it, so only bool values may be
        /// stored.
        /// </summary>
        protected static ValueType cache_isKuas = null;
        protected static ValueType cache_isKuas2 = null;
        protected static ValueType cache_isKuas3 = null;
        protected static ValueType cache_isKuasClient = null;
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool isKuas2Server()
        {
            bool flag;
            if (computer_info.cache_isKuas2 != null)
            {
                flag = (bool)computer_info.cache_isKuas2;
            }
            else
            {
                if (!System.IO.Directory.Exists("E:\\coprog\\keepup"))
                {
                    flag = false;
                }
                else
                {
                    flag = true;
                }
                computer_info.cache_isKuas2 = flag;
            }
            return flag;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool isKuas3Server()
        {
            bool flag;
            if (computer_info.cache_isKuas3 != null)
            {
                flag = (bool)computer_info.cache_isKuas3;
            }
            else
            {
                _Registry registry = new _Registry("HKEY_LOCAL_MACHINE", "SOFTWARE\\Elvizo\\KUAS30");
                string text = registry.Read("KUAS Install Date", "");
                // A length of 0 or 1 counts as absent, so the empty default or a one-character
                // value falls through to the ServerInfo check.
                int num = text.Length;
                if (num <= 1)
                {
                    // Points the same _Registry object at the ServerInfo subkey, built from
                    // subKeyBackup rather than the current subKey.
                    registry.subKey = registry.subKeyBackup + "\\ServerInfo\\";
                    text = registry.Read("serverDomainName", "");
                    int num2 = text.Length;
                    if (num2 <= 1)
                    {
                        computer_info.cache_isKuas3 = false;
                        flag = false;
                    }
                    else
                    {
                        computer_info.cache_isKuas3 = true;
                        flag = true;
                    }
                }
                else
                {
                    computer_info.cache_isKuas3 = true;
                    flag = true;
                }
            }
            return flag;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool isKuasClient()
        {
            if (computer_info.cache_isKuasClient != null)
            {
                return (bool)computer_info.cache_isKuasClient;
            }
            _Registry registry = new _Registry("HKEY_LOCAL_MACHINE", "SOFTWARE\\Elvizo\\PatchReporter");
            byte b = 0;
            // Only a positive value marks a client; zero, negative, or the 0 default passed here
            // yield false.
            if (registry.ReadW("isKuasClient", 0) > 0)
            {
                b = 1;
            }
            bool flag = b != 0;
            computer_info.cache_isKuasClient = flag;
            return flag;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool isKuasShip()
        {
            bool flag2;
            if (computer_info.cache_isKuas != null)
            {
                flag2 = (bool)computer_info.cache_isKuas;
            }
            else
            {
                // Tries isKuas3Server, isKuasClient, then isKuas2Server, stopping at the first
                // true; the combined result is never written to cache_isKuas, so each call reruns
                // this chain against the individual caches.
                if (computer_info.isKuas3Server())
                {
                    flag2 = true;
                    return flag2;
                }
                if (computer_info.isKuasClient())
                {
                    flag2 = true;
                    return flag2;
                }
                flag2 = computer_info.isKuas2Server();
            }
            return flag2;
        }
    }
}
