/*
 * Builds a map of web sites keyed by numeric ID by walking the child directory entries under
 * IIS_INFO_PATH. For each site it reads its name from the site entry and opens the site's root
 * entry to read its path. It joins the plain and secure socket bindings into one
 * semicolon-separated URL string.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using Talvotra.Ape.Editor.IIS;

namespace IisSiteAccess
{
    class DirectoryIisManagement : IISManagement
    {
        public Dictionary<long, SiteInfo> GetSiteList()
        {
            Dictionary<long, SiteInfo> ret = new Dictionary<long, SiteInfo>();
            try
            {
                DirectoryEntry w3sve = new DirectoryEntry(IIS_INFO_PATH);
                DirectoryEntries sites = w3sve.Children;
                foreach (DirectoryEntry site in sites)
                {
                    // Only children with integer names are treated as sites; the rest are skipped.
                    if (!IsNumeric(site.Name))
                        continue;
                    SiteInfo ski = new SiteInfo();
                    ski.ID = long.Parse(site.Name);
                    ski.Name = site.Properties[PROPERTIES_SERVER_COMMENT].Value.ToString();

                    DirectoryEntry root = new DirectoryEntry(IIS_INFO_PATH + "/" + site.Name + "/" + IIS_INFO_ROOT_PATH);
                    ski.RootPath = root.Properties[IAS_INFO_ROOT_PATH_PATH].Value.ToString();

                    if (site.Properties.Contains(PROPERTIES_SOCKET_AADRESSES))
                    {
                        foreach (string s in site.Properties[PROPERTIES_SOCKET_AADRESSES])
                        {
                            ski.Bindings = ski.Bindings + (String.IsNullOrEmpty(ski.Bindings) ? "" : ";") + String.Format("http://{0}", (s[0] == ':' ? "localhost" + s : s));
                        }
                    }
                    if (site.Properties.Contains(PROPERTIES_SECURE_BINDINGS))
                    {
                        foreach (string s in site.Properties[PROPERTIES_SECURE_BINDINGS])
                        {
                            ski.Bindings = ski.Bindings + (String.IsNullOrEmpty(ski.Bindings) ? "" : ";") + String.Format("https://{0}", (s[0] == ':' ? "localhost" + s : s));
                        }
                    }
                    // Indexer assignment means a repeated ID replaces the earlier entry instead of
                    // throwing.
                    ret[ski.ID] = ski;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return ret;
        }

        private static Boolean IsNumeric(string s)
        {
            int n;
            return int.TryParse(s, out n);
        }
    }
}
