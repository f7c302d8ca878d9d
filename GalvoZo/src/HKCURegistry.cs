namespace GalvoZo
{
    /// <summary>
    /// Reads from HKEY_CURRENT_USER with the same default and parsing rules as DLRegistry.
    /// </summary>
    class HKCURegistry
    {
        public static bool BoolGet(string path, bool defVal)
        {
            bool boolValue = DLRegistry.BoolGet(DLRegistry.Hive.HKCU, path, defVal);
            return boolValue;
        }

        public static int IntGet(string path, int defVal)
        {
            int intValue = DLRegistry.IntGet(DLRegistry.Hive.HKCU, path, defVal);
            return intValue;
        }

        public static string StringGet(string path, string defVal)
        {
            string stringValue = DLRegistry.StringGet(DLRegistry.Hive.HKCU, path, defVal);
            return stringValue;
        }
    }
}
