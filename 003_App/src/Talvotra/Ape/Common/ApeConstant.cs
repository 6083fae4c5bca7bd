/*
 * Holds file name constants and three support lists. The static constructor fills the lists from
 * StringTable, so these reads run once, before the class is first used.
 */
using App.SiteTree;

namespace Talvotra.Ape.Common
{
    public class ApeConstant
    {
        public const string HTTPD_CONF_FILE_NAME = "httpd.conf";
        public const string HTACCESS_FILE_NAME = ".htaccess";
        public const string WEBCONFIG_FILE_NAME = "web.config";
        public const string APPHOSTCONFIG_FILE_NAME = "applicationHost.config";
        public const string ERRORLOG_FILE_NAME = "error.log";
        public const string REWRITELOG_FILE_NAME = "rewrite.log";
        public const string LICENSESCONF_FILE_NAME = "licenses.conf";
        public const string WINDOWS_APP_LOG_FILE_NAME = "windows.application.log";
        public const string SYSINFO_LOG_FILE_NAME = "systeminfo.log";
        public const string INST_LOG_FILE_NAME = "InstallDebugTalvotraApe.log";

        /// <summary>
        /// Readonly fixes only the array references; the elements can still be overwritten through
        /// them.
        /// </summary>
        public static readonly string[] FILES_FOR_SUPPORT;
        public static readonly string[] EVENTS_FOR_SUPPORT;
        public static readonly string[] INFOS_FOR_SUPPORT;

        static ApeConstant()
        {
            // Nine entries, kept in the order given here.
            FILES_FOR_SUPPORT = new string[]
            {
                (string)StringTable.ReadText430Len20(),
                (string)StringTable.ReadText2556Len52(),
                (string)StringTable.ReadText3984Len20(),
                (string)StringTable.ReadText3012Len18(),
                (string)StringTable.ReadText2968Len44(),
                (string)StringTable.ReadText478Len42(),
                (string)StringTable.ReadText1490Len18(),
                (string)StringTable.ReadText5156Len22(),
                (string)StringTable.ReadText1378Len26()
            };
            // Each of these lists has exactly one entry read from StringTable.
            EVENTS_FOR_SUPPORT = new string[] { (string)StringTable.ReadText204Len46() };
            INFOS_FOR_SUPPORT = new string[] { (string)StringTable.ReadText4534Len28() };
        }
    }
}
