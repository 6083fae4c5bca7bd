/*
 * Defines what a server back end supplies to the site tree. It names its mode, locates the server
 * configuration, and enumerates sites, applications and virtual directories. It also resolves
 * physical paths and reads or changes Ape registration, addressing each item by site name and
 * application name or path.
 */
using System.Collections.Generic;
using System.Windows.Forms;


namespace Talvotra.Ape.Manager
{
    public interface IisManager
    {
        string GetModeName();
        string ServerConfigPhysicalPath();
        bool IsApeAllowedServerWide();
        List<SiteInfo> GetSitesNames();
        List<ApplicationInfo> GetApplications(string siteName);
        ApplicationInfo GetApplication(string siteName, string applicationName);
        List<VirtualDirInfo> GetVirualDirs(string siteName, string applicationName);
        ApeRegistrationStatus GetApeStatus(string siteName, string applicationName);
        string GetPhysicalPath(string siteName, string applicationPath);
        /// <summary>
        /// Each of the three registration-changing methods takes back, as its first argument, the
        /// status object that GetApeStatus returns.
        /// </summary>
        void UnregisterApe(ApeRegistrationStatus apeRegistration, string siteName, string applicationName);
        void UpgradeApe(ApeRegistrationStatus apeRegistration, string siteName, string applicationName);
        void RegisterApe(ApeRegistrationStatus apeRegistration, string siteName, string applicationName);
    }
}
