using System.Text;
using f;
using g;

namespace Modules
{
    internal class AuthDefaultSettings : IHandler
    {
        private FlagHolder authoritative = new FlagHolder(true);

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

        public void CopyFrom(IHandler handler)
        {
            AuthDefaultSettings other = handler as AuthDefaultSettings;
            if (other == null)
            {
                return;
            }
            authoritative.Merge(other.authoritative);
        }

        public string Describe(bool verbose)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("AuthDefaultAuthoritative {0}", FlagHolder.IsOn(authoritative) ? "On" : "Off").AppendLine();
            return sb.ToString();
        }
    }
}
