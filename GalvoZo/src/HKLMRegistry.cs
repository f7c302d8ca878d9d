namespace GalvoZo
{
    /// <summary>
    /// Reads from HKEY_LOCAL_MACHINE with the same default and parsing rules as DLRegistry.
    /// </summary>
    public class HKLMRegistry
    {
        public static bool BoolGet(string path, bool defVal)
        {
            bool boolValue = DLRegistry.BoolGet(DLRegistry.Hive.HKLM, path, defVal);
            return boolValue;
        }

        public static int IntGet(string path, int defVal)
        {
            int intValue = DLRegistry.IntGet(DLRegistry.Hive.HKLM, path, defVal);
            return intValue;
        }

        public static string StringGet(string path, string defVal)
        {
            string stringValue = DLRegistry.StringGet(DLRegistry.Hive.HKLM, path, defVal);
            return stringValue;
        }
    }
}
