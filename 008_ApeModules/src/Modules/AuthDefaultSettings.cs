/*
 * Holds the per-directory AuthDefaultAuthoritative flag, which starts as true, and supports
 * merging another settings object into it and printing it back as a directive line.
 */
using System.Text;
using Core;
using Http;

namespace Modules
{
    internal class AuthDefaultSettings : Core.IPolicy
    {
        private Http.BoolBox authoritative = new Http.BoolBox(true);

        public AuthDefaultSettings()
        {
        }

        public bool Authoritative
        {
            get
            {
                return authoritative.Value;
            }
            set
            {
                authoritative.Value = value;
            }
        }

        public override string ToString()
        {
            return AuthDefaultModule.ModuleIdentifier;
        }

        public void CopyFrom(Core.IPolicy handler)
        {
            // Merging with a policy of any other type does nothing; the copy itself is left to
            // BoolBox.CopyFrom.
            AuthDefaultSettings other = handler as AuthDefaultSettings;
            if (other == null)
            {
                return;
            }
            authoritative.CopyFrom(other.authoritative);
        }

        public string Describe(bool verbose)
        {
            StringBuilder sb = new StringBuilder();
            // Emits one line, e.g. AuthDefaultAuthoritative On for the default; verbose is not
            // consulted.
            sb.AppendFormat("AuthDefaultAuthoritative {0}", ((bool)authoritative) ? "On" : "Off").AppendLine();
            return sb.ToString();
        }
    }
}
