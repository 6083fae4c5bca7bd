/*
 * Reads the local IIS metabase through Active Directory Services and builds a map from numeric
 * site ID to a SiteInfo. Each SiteInfo holds the site's ServerComment name, the physical path of
 * its ROOT virtual directory, and its HTTP and HTTPS bindings as text. GetSiteList is the only
 * entry point and keeps no state between calls.
 */
using System;

using System.Collections.Generic;


using System.DirectoryServices;



namespace Talvotra.Ape.Editor.IIS

{
    internal class IIS6Management : IISManagement

    {
        public Dictionary<long, SiteInfo> GetSiteList()
        {
            Dictionary<long, SiteInfo> sites = new Dictionary<long, SiteInfo>();



            try
            {
                DirectoryEntry rootDire = new DirectoryEntry("IIS://Localhost/W3SVC");

                DirectoryEntries servers = rootDire.Children;



                // Only children whose names parse as integers are treated as sites, and isSiteID
                // skips every other entry under W3SVC.
                foreach (DirectoryEntry vrDir in servers)

                {

                    if (isSiteID(vrDir.Name))

                    {
                        SiteInfo siteInfo = new SiteInfo();


                        siteInfo.ID = long.Parse(vrDir.Name);

                        siteInfo.Name = vrDir.Properties["ServerComment"].Value.ToString();



                        DirectoryEntry rootSite = new DirectoryEntry("IIS://localhost/W3SVC/" + vrDir.Name + "/ROOT");

                        siteInfo.RootPath = rootSite.Properties["Path"].Value.ToString();



                        if (vrDir.Properties.Contains("ServerBindings"))
                        {
                            foreach (string item in vrDir.Properties["ServerBindings"])
                            {
                                // Each binding adds one line. An entry starting with ':' has no IP
                                // part, so it gets a '*' prefix: for example ":80:" becomes
                                // "http:*:80:" followed by a newline.
                                siteInfo.Bindings += string.Format("http:{0}\n", (':' == item[0]) ? "*" + item : item);
                            }
                        }



                        if (vrDir.Properties.Contains("SecureBindings"))
                        {
                            foreach (string item in vrDir.Properties["SecureBindings"])
                            {
                                siteInfo.Bindings += string.Format("https:{0}\n", (':' == item[0]) ? "*" + item : item);
                            }

                        }
                        // This uses indexer assignment, so a repeated ID replaces the earlier
                        // entry instead of throwing.
                        sites[siteInfo.ID] = siteInfo;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return sites;
        }



        private static bool isSiteID(string keyName)
        {
            int siteid;
            return int.TryParse(keyName, out siteid);
        }
    }
}
