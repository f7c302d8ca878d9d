/*
 * Thin managed wrappers around three cdecl exports of a native logging library. Each method
 * forwards a string, and TestLog first adds an optional indent.
 */
using System.Runtime.InteropServices;

namespace DualTest2
{
    public class OPOSLogger
    {
        private const string dllFilePath = "ServiceOPOS.dll";

        [DllImport(dllFilePath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "APP_LOGGER_CREATE", ExactSpelling = false)]
        static extern private void APP_LOGGER_CREATE();

        [DllImport(dllFilePath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "APP_VAR_LOG", ExactSpelling = false)]
        static extern private void APP_VAR_LOG(string msg);

        [DllImport(dllFilePath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "APP_TEST_LOG", ExactSpelling = false)]
        static extern private void APP_TEST_LOG(string msg);

        public OPOSLogger()
        {
        }

        public void LoggerCreate()
        {
            APP_LOGGER_CREATE();
        }

        public void VarLog(string msg)
        {
            APP_VAR_LOG(msg);
        }

        public void TestLog(int indent, string msg)
        {
            // Only indents from 1 to 19 add leading spaces, so indent 4 gives four spaces. Zero,
            // negative values and 20 or more add nothing.
            string text = (indent > 0 && indent < 20 ? new string(' ', indent) : "");
            APP_TEST_LOG(text + msg);
        }
    }
}
