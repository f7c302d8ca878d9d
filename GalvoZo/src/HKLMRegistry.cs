/*
 * Static shortcuts that pass the HKLM hive to DLRegistry; ConfigMgr and ModelSwidMap use StringGet
 * to find their folders and files.
 */
namespace GalvoZo
{
    public class HKLMRegistry
    {
        public static bool BoolGet(string path, bool defVal)
        {
            return DLRegistry.BoolGet(DLRegistry.Hive.HKLM, path, defVal);
        }

        public static int IntGet(string path, int defVal)
        {
            return DLRegistry.IntGet(DLRegistry.Hive.HKLM, path, defVal);
        }

        public static string StringGet(string path, string defVal)
        {
            return DLRegistry.StringGet(DLRegistry.Hive.HKLM, path, defVal);
        }
    }
}
