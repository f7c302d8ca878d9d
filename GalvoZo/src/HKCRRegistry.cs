/*
 * Static shortcuts that pass the HKCR hive to DLRegistry, so callers give only the key path and
 * value name under HKEY_CLASSES_ROOT.
 */
namespace GalvoZo
{
    class HKCRRegistry
    {
        public static bool BoolGet(string path, bool defVal)
        {
            return DLRegistry.BoolGet(DLRegistry.Hive.HKCR, path, defVal);
        }

        public static int IntGet(string path, int defVal)
        {
            return DLRegistry.IntGet(DLRegistry.Hive.HKCR, path, defVal);
        }

        public static string StringGet(string path, string defVal)
        {
            return DLRegistry.StringGet(DLRegistry.Hive.HKCR, path, defVal);
        }
    }
}
