/*
 * Holds the names and type strings under which the Talvotra.Ape module and handler are entered in
 * IIS and ASP.NET configuration, and builds their assembly-qualified type names for a given
 * version.
 */
namespace Talvotra.Ape.Manager
{
    /// <summary>
    /// Names and types of the web module (008, assembly Talvotra.Ape) as they are registered in the IIS and
    /// ASP.NET configuration.
    /// </summary>
    public static class ApeRegistratorConst
    {
        /// <summary>
        /// Iis7Metabase finds existing entries by searching the type property for the short type
        /// names below, so renaming one of them stops earlier registrations from being found,
        /// updated or removed.
        /// </summary>
        public const string TALVOTRA_APE_MODULE_NAME = "TalvotraApe";
        public const string TALVOTRA_APE_MODULE_TYPE = "Talvotra.Ape.ApeModule";
        public const string TALVOTRA_APE_HANDLER_NAME = "TalvotraApeHandler";
        public const string TALVOTRA_APE_HANDLER_TYPE = "Talvotra.Ape.Handler";
        public const string TALVOTRA_APE_HANDLER_EXT = "*.apehandler";
        public const string TALVOTRA_APE_HANDLER_VERB = "*";

        private const string FULL_TYPE_TEMPLATE = "{0}, Talvotra.Ape, Version={1}, Culture=neutral, PublicKeyToken=null";

        public static string GetTalvotraApeFullModuleType(string version)
        {
            return string.Format(FULL_TYPE_TEMPLATE, TALVOTRA_APE_MODULE_TYPE, version);
        }

        public static string GetTalvotraApeFullHandlerType(string version)
        {
            return string.Format(FULL_TYPE_TEMPLATE, TALVOTRA_APE_HANDLER_TYPE, version);
        }
    }
}
