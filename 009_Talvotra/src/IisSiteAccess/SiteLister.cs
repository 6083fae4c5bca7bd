/*
 * Opens the local IIS configuration through ServerManager and returns one SiteInfo per site, keyed
 * by site ID, with every binding followed by a semicolon.
 */
using System.Collections.Generic;
using Microsoft.Web.Administration;
using Talvotra.Ape.Editor.IIS;

namespace IisSiteAccess
{
	///
	/// Wrapper for functions of Microsoft.Web.Administration.dll
	///
	class SiteLister : IISManagement
	{
		public Dictionary<long, SiteInfo> GetSiteList()
		{
			Dictionary<long, SiteInfo> result = new Dictionary<long, SiteInfo>();
			using (ServerManager ourSrvMngr = new ServerManager())
			{
				foreach (Site v in ourSrvMngr.Sites)
				{
					SiteInfo s = new SiteInfo();
					s.ID = v.Id;
					s.Name = v.Name;
					foreach (Microsoft.Web.Administration.Binding binding in v.Bindings)
						s.Bindings += binding.ToString() + ";";

					// Needs each site to have a root application with a root virtual directory.
					s.RootPath = v.Applications["/"].VirtualDirectories["/"].PhysicalPath;
					// The indexer overwrites an entry that has the same ID.
					result[v.Id] = s;
				}
			}
			return result;
		}
	}
}
