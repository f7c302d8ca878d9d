namespace GalvoZo
{
    /// <summary>
    /// Reads from HKEY_CLASSES_ROOT with the same default and parsing rules as DLRegistry.
    /// </summary>
    class HKCRRegistry
    {
        public static bool BoolGet(string path, bool defVal)
        {
            bool boolValue = DLRegistry.BoolGet(DLRegistry.Hive.HKCR, path, defVal);
            return boolValue;
        }

        public static int IntGet(string path, int defVal)
        {
            int intValue = DLRegistry.IntGet(DLRegistry.Hive.HKCR, path, defVal);
            return intValue;
        }

        public static string StringGet(string path, string defVal)
        {
            string stringValue = DLRegistry.StringGet(DLRegistry.Hive.HKCR, path, defVal);
            return stringValue;
        }
    }
}
