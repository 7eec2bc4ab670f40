using System;
using Microsoft.Win32;
using Resources;

namespace App.Registry
{
    /// <summary>
    /// Reads and writes values under HKEY_CURRENT_USER; errors are logged to debug output and never
    /// thrown.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// Description: to write the given text in the registry key path
        /// </summary>
        /// <param name="keyPath">registry key path</param>
        /// <param name="valueName">parameter (key) required to write new text</param>
        /// <param name="value">new text</param>
        private static void WriteString(string keyPath, string valueName, string value)
        {
            try
            {
                // CreateSubKey opens the key or creates the whole path when it is missing.
                using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath);
                key.SetValue(valueName, value);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(StringTable.Lookup116() + ex.Message);
            }
        }


        /// <summary>
        /// Description: return the text in the registry
        /// </summary>
        /// <param name="keyPath">registry key path</param>
        /// <param name="valueName">parameter (key) required to return value from registry</param>
        /// <returns>text contained in param</returns>
        private static string ReadString(string keyPath, string valueName)
        {
            try
            {
                using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath);
                // Returns null for a value that is not a string; a missing key makes key null,
                // which throws and is caught as null.
                return key.GetValue(valueName) as string;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(StringTable.Lookup117() + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Description: to write a bool as a DWORD in the registry
        /// </summary>
        /// <param name="keyPath">registry key path</param>
        /// <param name="valueName">parameter (key) required to write new boolean</param>
        /// <param name="value">new bool</param>
        private static void WriteBool(string keyPath, string valueName, bool value)
        {
            try
            {
                using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath);
                // Stored as DWORD 1 or 0 so other tools can read it as a number.
                key.SetValue(valueName, value ? 1 : 0, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(StringTable.Lookup116() + ex.Message);
            }
        }

        /// <summary>
        /// Description: to return boolean value from the registry,
        /// false when the value is missing or not a number
        /// </summary>
        /// <param name="keyPath">registry key path</param>
        /// <param name="valueName">parameter (key) required to read the bool from registry</param>
        /// <returns></returns>
        private static bool ReadBool(string keyPath, string valueName)
        {
            try
            {
                using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath);
                var regValue = key?.GetValue(valueName);
                // Anything that parses to a nonzero integer counts as true, including a string
                // value such as "5".
                return regValue != null && int.TryParse(regValue.ToString(), out var @int) && @int != 0;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(StringTable.Lookup117() + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Description: to delete the given key from the registry
        /// </summary>
        /// <param name="keyPath">parameter (key) from registry if exists</param>
        public static void DeleteRegistryKey(string keyPath)
        {
            try
            {
                // Opened only to check the key exists, so deleting an absent key does nothing.
                using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath, true);
                if (key != null)
                {
                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(keyPath);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
