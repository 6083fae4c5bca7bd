/*
 * Holds the user:realm to hash map read by AuthnFileModule and answers lookups from it. IsEnabled
 * tells whether a file was loaded, Attach lets a scope take over another scope's loaded map, and
 * TryMatch joins user and realm into the lookup key.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Talvotra.Ape;
using Core;

namespace ApeModules
{
    internal class CredentialStore : IPolicy, IMatcher
    {
        /// <summary>A loaded file of the other context replaces this one's (the map is not changed).</summary>
        public void Attach(Core.IPolicy parent)
        {
            CredentialStore other = parent as CredentialStore;
            // A parent that is not a CredentialStore, or has no file loaded, leaves this store as
            // it is.
            if (other == null || !other.loaded) return;
            // Both stores now refer to one dictionary object.
            credentials = other.credentials;
            loaded = true;
        }

        public string Describe(bool html)
        {
            return string.Empty;
        }
        string realm = "";
        public string Realm
        {
            get
            {
                return realm;
            }
            set
            {
                realm = value;
            }
        }

        bool loaded;
        public bool IsEnabled
        {
            get
            {
                return loaded;
            }
            set
            {
                loaded = value;
            }
        }

        public Dictionary<string, string> credentials;

        public CredentialStore()
		{
            this.credentials = new Dictionary<string, string>();
		}

        public override string ToString()
        {
            return AuthnFileModule.ModuleKey;
        }

        public Verdict Evaluate(IRequestContext ctx)
        {
            throw new NotSupportedException(AuthnFileModule.ModuleKey + ": Unexcepted ProcessRequest call");
        }

        public ResultCode TryMatch(IRequestContext ctx, string ForUserName, string realm, out string hash)
        {
            // User "alice" with realm "" gives "alice:", which matches a line from a two-field
            // htpasswd file.
            string username = string.Format("{0}:{1}", ForUserName, realm);
            ctx.Log(ELogLevel.Debug, this, string.Format("GetCredentialsHash, username:realm [{0}]", username), new object[0]);
            // On a miss TryGetValue leaves hash null and NotFound is returned.
            if (this.credentials.TryGetValue(username, out hash))
            {
                return ResultCode.Found;
            }

            ctx.Log(ELogLevel.Debug, this, string.Format("user:realm [{0}] not found", username), new object[0]);
            return ResultCode.NotFound;
        }
    }
}
