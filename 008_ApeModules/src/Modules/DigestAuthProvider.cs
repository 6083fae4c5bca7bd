/*
 * Keeps an in-memory table of digest hashes keyed by user and realm joined with a colon, and
 * answers lookups against it for a request context, logging each lookup at debug level.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using System.Security.Cryptography;
using System.Web;

namespace Modules {
	/// <summary>
	/// Serves stored digest hashes keyed by "user:realm". It is also an Core.IPolicy, but it is never
	/// meant to process requests itself.
	/// </summary>
	internal class DigestAuthProvider : Core.IPolicy, ApeModules.IMatcher {
		/// <summary>
		/// Starts with an empty Credentials table; entries must be added through the public field
		/// before any lookup can succeed.
		/// </summary>
		public DigestAuthProvider()
		{
			this.Credentials = new Dictionary<string, string>();
		}

		public string Name
		{
			get
			{
				return this.name_;
			}
			set
			{
				this.name_ = value;
			}
		}

		public bool IsEnabled
		{
			get
			{
				return this.isEnabled;
			}
			set
			{
				this.isEnabled = value;
			}
		}

		private string name_ = "";
		private bool isEnabled;
		public Dictionary<string, string> Credentials;

		public override string ToString()
		{
			return Messages.AuthModuleName;
		}

		public Core.Verdict Evaluate(Core.IRequestContext context)
		{
			// Any call throws NotSupportedException, so this object must not be run as a request
			// policy.
			throw new NotSupportedException(Messages.AuthModuleName + ": Unexcepted ProcessRequest call");
		}

		public ApeModules.ResultCode GetCredentialsHash(Core.IRequestContext context, string user, string realm, out string hash)
		{
			// Builds the lookup key, e.g. user "bob" and realm "site" give "bob:site"; the match
			// is exact and case-sensitive because the dictionary uses the default string comparer.
			string text = string.Format("{0}:{1}", user, realm);
			context.Log(Talvotra.Ape.ELogLevel.debug, this, string.Format("GetCredentialsHash, username:realm [{0}]", text));
			// On a miss TryGetValue leaves hash null, and UserNotFound is returned after a second
			// debug log.
			if (this.Credentials.TryGetValue(text, out hash))
			{
				return ApeModules.ResultCode.UserFound;
			}
			context.Log(Talvotra.Ape.ELogLevel.debug, this, string.Format("user:realm [{0}] not found", text));
			return ApeModules.ResultCode.UserNotFound;
		}
	}
}
