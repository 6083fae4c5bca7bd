using System.Collections.Generic;
using Core;

namespace Ape.Web
{
	sealed class GlobalConfigFile
	{
		private readonly RequestContext2 owner;
		private readonly ILogger logger;
		private VirtualHost active;
		private readonly List<VirtualHost> hosts;
		private bool isMatched;
		private string matchedName;

		public GlobalConfigFile(RequestContext2 owner, ILogger logger)
		{
			this.owner = owner;
			this.logger = logger;
			hosts = new List<VirtualHost>();
		}

		/// <summary>
		/// The server's own block (the main part of httpd.conf), added first.
		/// </summary>
		public VirtualHost Server
		{
			get { return hosts[0]; }
		}

		public RequestContext2 Owner
		{
			get { return owner; }
		}

		public string SourceName
		{
			get { return logger.Source; }
		}

		public VirtualHost Active
		{
			get { return active; }
		}

		internal bool IsMatched
		{
			get { return isMatched; }
			private set { isMatched = value; }
		}

		internal string MatchedName
		{
			get { return matchedName; }
			private set { matchedName = value; }
		}

		public void AddNode(VirtualHost host)
		{
			hosts.Add(host);
		}

		/// <summary>
		/// The exact match searches from the end, so the most recently added matching host wins.
		/// </summary>
		public VirtualHost ResolveNode(RequestContext context)
		{
			VirtualHost exact = null;
			for (int i = hosts.Count - 1; i != -1; i--)
			{
				if (hosts[i].Matches(context))
				{
					exact = hosts[i];
					break;
				}
			}

			VirtualHost fallback = null;
			// The fallback loop does not break, so it ends on the earliest-added fallback host.
			for (int i = hosts.Count - 1; i != -1; i--)
			{
				if (hosts[i].MatchesFallback(context))
				{
					fallback = hosts[i];
				}
			}

			// Returns null when no host matches in either way. The caller merges an exact match
			// over a copy of the fallback (merging into the host itself changed it at every request
			// and let the fallback's settings win).
			if (exact == null)
			{
				return fallback;
			}
			return exact;
		}
	}
}
