/*
 * Contract for browsing server configuration: sites, applications, one application's details, its
 * virtual directories, and physical paths for virtual paths.
 */
using System.Collections.Generic;

namespace Talvotra.Ape.Manager
{
    public interface IManager
    {
        List<SiteInfo> GetSitesNames();
        List<ApplicationInfo> GetApplications(string siteName, string virtualPath);
        ApplicationInfo GetApplicationInfo(string siteName, string applicationName);
        List<VirtualDirInfo> GetVirualDirs(string siteName, string applicationName);
        string GetPhysicalPath(string siteName, string virtualPath);
    }
}
