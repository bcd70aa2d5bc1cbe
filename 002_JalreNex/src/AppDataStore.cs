/*
 * Reads and writes string values under one registry key path, which SetLocation must set first.
 * Get answers null, and Set does nothing, whenever the registry call fails.
 */
using System;

namespace JalreNex
{
    public class AppDataStore
    {
        private static string m_strRegLoc = null;

        #region Public methods
        public static void SetLocation(string strRegLoc)
        {
            m_strRegLoc = strRegLoc;
        }

        public static string Get(string strKey)
        {
            try
            {
                // A value that is not a string fails the cast and also yields null.
                return (string)Microsoft.Win32.Registry.GetValue(m_strRegLoc, strKey, null);
            }
            catch
            {
                return null;
            }
        }

        public static void Set(string strKey, string strParam)
        {
            try
            {
                Microsoft.Win32.Registry.SetValue(m_strRegLoc, strKey, strParam, Microsoft.Win32.RegistryValueKind.String);
            }
            catch
            {
            }
        }
        #endregion
    }
}
