/*
 * A ParseException with a fixed message that also keeps the GlobalConfigFile given to it, readable
 * through LoadedConfig, so a handler can inspect that file.
 */
using System.Web;
using Ape.Web;

namespace App.Errors
{
    internal sealed class GlobalConfigLoadException : ParseException
    {
        readonly GlobalConfigFile XmlConfigurationInfo;

        public GlobalConfigLoadException( GlobalConfigFile xmlConfigurationInfo ) :
            base( "Talvotra Ape can't load global confiration file" ) {
            XmlConfigurationInfo = xmlConfigurationInfo;
        }

        public GlobalConfigFile LoadedConfig {
            get {
                return XmlConfigurationInfo;
            }
        }
    }
}
