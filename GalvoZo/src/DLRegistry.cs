/*
 * Reads values from a chosen Windows registry hive, addressed by one path string whose last
 * backslash separates the key from the value name. IntGet and BoolGet build on StringGet.
 * SubKeyOpen maps the Hive enum to the matching root key.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace GalvoZo
{
    // hive prefix
    //	is intended to convey user expectation (e.g., "HKLM\Software")
    //	is converted internally before passing to OS (e.g., "Software")
    //	is examined to choose explicit registry (rather than registry's logical merge), 
    //	possible values are
    //		HKCR - HKEY_CLASSES_ROOT  
    //		HKCU - HKEY_CURRENT_USER  
    //		HKLM - HKEY_LOCAL_MACHINE  
    //		HKU - HKEY_USERS
    //		HKCC - HKEY_CURRENT_CONFIG
    class DLRegistry
    {
        public enum Hive
        {
            HKCR,
            HKCU,
            HKLM,
            HKU,
            HKCC,
        };

        /// <summary>
        /// Only a parsed value of exactly 1 is true, so 2 is false. A missing or unparsable value
        /// gives defVal, passed to IntGet as 1 or 0.
        /// </summary>
        public static bool BoolGet(Hive hive, string path, bool defVal)
        {
            int intValue = IntGet(hive, path, defVal ? 1 : 0);
            return intValue == 1;
        }

        /// <summary>
        /// StringGet returns only string values, so a DWORD value, like a missing or unparsable
        /// one, gives defVal.
        /// </summary>
        public static int IntGet(Hive hive, string path, int defVal)
        {
            int intValue = defVal;
            string stringValue = StringGet(hive, path, null);
            if (stringValue != null)
            {
                try
                {
                    intValue = int.Parse(stringValue);
                }
                catch { }
            }

            return intValue;
        }

        public static string StringGet(Hive hive, string path, string defVal)
        {
            string stringValue = defVal;

            // Example: "SOFTWARE\A\Name" opens key "SOFTWARE\A" and reads value "Name". A path
            // with no backslash, or only a leading one, returns defVal without opening a key.
            int lastEntry = path.LastIndexOf('\\');
            if (lastEntry > 0)
            {
                string subkeyPath = path.Substring(0, lastEntry);
                string valueName = path.Substring(lastEntry + 1);
                RegistryKey subkey = SubKeyOpen(hive, subkeyPath, false);
                if (subkey != null)
                {
                    string temp = subkey.GetValue(valueName) as string;
                    if (temp != null)
                    {
                        stringValue = temp;
                    }

                    subkey.Close();
                }
            }

            return stringValue;
        }

        /// <summary>
        /// Opens read-only when writable is false, as StringGet passes. Returns null when the key
        /// does not exist.
        /// </summary>
        private static RegistryKey SubKeyOpen(Hive hive, string name, bool writable)
        {
            RegistryKey subkey = null;
            switch (hive)
            {
                case Hive.HKCR:
                    subkey = Registry.ClassesRoot.OpenSubKey(name, writable);
                    break;

                case Hive.HKCU:
                    subkey = Registry.CurrentUser.OpenSubKey(name, writable);
                    break;

                case Hive.HKLM:
                    subkey = Registry.LocalMachine.OpenSubKey(name, writable);
                    break;

                case Hive.HKU:
                    subkey = Registry.Users.OpenSubKey(name, writable);
                    break;

                case Hive.HKCC:
                    subkey = Registry.CurrentConfig.OpenSubKey(name, writable);
                    break;
            }
            return subkey;
        }
    }
}
