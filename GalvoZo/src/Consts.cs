/*
 * Shared names and numbers: lower-case string keys, the APP and CFG flags that PayloadQuery ORs
 * into ORD, and further flag and mode codes. Each conflict code from APP_CONFLICT to FILE_CONFLICT
 * is a distinct power of two, so several can be combined in one int.
 */
namespace GalvoZo
{
    public class Consts
    {
        public const string GROUP = "group";
        public const string SERVER = "server";
        public const string FREQUENCY = "frequency";
        public const string RUN_TIME = "time";
        public const string PROFILE = "profile";
        public const string PAYLOAD = "payload";
        public const string APP = "app";
        public const string CFG = "cfg";
        public const string EC = "ec";
        public const string ORD = "ord";
        public const string SWID = "swid";

        public const string EMPTY_STRING = "";

        public const int CFG_EMPTY = 1;
        public const int CFG_DEFINED = 2;
        public const int APP_EMPTY = 4;
        public const int APP_DEFINED = 8;
        /// <summary>
        /// Each equals two flags above ORed together: MISC 5 = APP_EMPTY 4 | CFG_EMPTY 1, CFG_ONLY
        /// 6 = 4 | 2, APP_ONLY 9 = 8 | 1, APP_AND_CFG 10 = 8 | 2.
        /// </summary>
        public const int MISC = 5;
        public const int CFG_ONLY = 6;
        public const int APP_ONLY = 9;
        public const int APP_AND_CFG = 10;


        public const int NO_ISSUES = 0;
        public const int APP_CONFLICT = 1;
        public const int CFG_CONFLICT = 2;
        public const int APP_CONFLICT2 = 4;
        public const int CFG_CONFLICT2 = 8;
        public const int NEW_GROUP = 16;
        public const int NEW_PROFILE = 32;
        public const int NEW_MODEL = 64;
        public const int FILE_CONFLICT = 128;

        public const int REPLACE = 4096;
        public const int SUPERSEDE = 8192;

        public const int LOCAL_SCRIPTED = 0;
        public const int LOCAL_SERVICE = 1;
        public const int SERVER_SCRIPTED = 2;
        public const int SERVER_SERVICE = 3;
    }
}
