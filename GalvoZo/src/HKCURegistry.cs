/*
 * Static shortcuts that pass the HKCU hive to DLRegistry, so callers give only the key path and
 * value name under HKEY_CURRENT_USER.
 */
namespace GalvoZo
{
    class HKCURegistry
    {
        public static bool BoolGet(string path, bool defVal)
        {
            return DLRegistry.BoolGet(DLRegistry.Hive.HKCU, path, defVal);
        }

        public static int IntGet(string path, int defVal)
        {
            return DLRegistry.IntGet(DLRegistry.Hive.HKCU, path, defVal);
        }

        public static string StringGet(string path, string defVal)
        {
            return DLRegistry.StringGet(DLRegistry.Hive.HKCU, path, defVal);
        }
    }
}
