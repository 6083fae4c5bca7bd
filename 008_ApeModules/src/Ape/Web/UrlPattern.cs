/*
 * A URL pattern whose fields Matches compares with another pattern's fields. Path and Query start
 * as the wildcard "*", so a pattern built with the default constructor matches any key.
 */
namespace Ape.Web {
    internal class UrlPattern {
        public string Protocol;
        public string Host;
        public string Port;
        public string Path;
        public string Query;

        public UrlPattern() {
            Path = "*";
            Query = "*";
        }

        /// <summary>
        /// Tests run in order and the first hit returns true. A set Protocol equal to the key's,
        /// ignoring case, is enough on its own. Host, Port or Path (which may also be "*") must
        /// each be equal ignoring case, and must also have Query "*" or an equal query.
        /// </summary>
        public bool Matches(UrlPattern key) {
            if(! string.IsNullOrEmpty(this.Protocol) && (string.Compare(this.Protocol, key.Protocol, true) == 0)) {
                return true;
            }

            if(! string.IsNullOrEmpty(this.Host) && (string.Compare(this.Host, key.Host, true) == 0)) {
                // The query is compared case-sensitively, unlike the other fields.
                if("*" == this.Query || (string.Compare(this.Query, key.Query) == 0)) {
                    return true;
                }
            }

            if(! string.IsNullOrEmpty(this.Port) && (string.Compare(this.Port, key.Port, true) == 0)) {
                if("*" == this.Query || (string.Compare(this.Query, key.Query) == 0)) {
                    return true;
                }
            }

            if(! string.IsNullOrEmpty(this.Path)) {
                if("*" == this.Path || (string.Compare(this.Path, key.Path, true) == 0)) {
                    if("*" == this.Query || (string.Compare(this.Query, key.Query) == 0)) {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
