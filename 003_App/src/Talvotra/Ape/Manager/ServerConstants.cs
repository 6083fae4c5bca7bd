using System;
using System.Text;

namespace Talvotra.Ape.Manager {
    /// <summary>
    /// Element and property names of the sites section, kept as byte-array strings like AHALAPI's.
    /// Their bytes are not in the repo: blank placeholders.
    /// </summary>
    public static class ServerConstants {
        public static String CONF_SITE_SECT = Encoding.ASCII.GetString(new Byte[] { });
        public static String CONF_APPS_SECT = Encoding.ASCII.GetString(new Byte[] { });
        public static String CONF_VIRTS_SECT = Encoding.ASCII.GetString(new Byte[] { });
        public static String PROP_APPHOST__NAME = Encoding.ASCII.GetString(new Byte[] { });
        public static String PROP_APPHOST__PATH = Encoding.ASCII.GetString(new Byte[] { });
    }
}
