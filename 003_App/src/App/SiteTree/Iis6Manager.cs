/*
 * Implements IisManager for IIS6 through one Iis6Metabse instance created in the constructor and
 * reused by every call. It reports an empty server config path and does not allow server-wide use.
 * Registration and upgrade enable the wildcard mapping before writing the versioned registration.
 * Unregistration removes the mapping first and then the registration. Queries are passed straight
 * to the metabase helper.
 */
using System.Collections.Generic;

using Talvotra.Ape.Common;
using Talvotra.Ape;
using Talvotra.Ape.Manager;
using Talvotra.Ape.Lib.Registrators;

namespace App.SiteTree
{
    class Iis6Manager : IisManager
    {
        /// <summary>
        /// Readonly, so one helper object serves the manager's whole lifetime.
        /// </summary>
        private readonly Iis6Metabse iisMetabase;

        public Iis6Manager()
        {
            this.iisMetabase = new Iis6Metabse();
        }

        #region IisManager  Members
        public string GetModeName()
        {
            return (string)StringTable.ReadText1016Len8();
        }
        public string ServerConfigPhysicalPath()
        {
            // An empty string, not null, is returned when there is no server config path in this
            // mode.
            return "";
        }
        public bool IsApeAllowedServerWide()
        {
            // Always false, unlike the combined manager, which always returns true.
            return false;
        }

        public ApeRegistrationStatus GetApeStatus(string siteName, string applicationName)
        {
            return this.iisMetabase.GetApeStatus(siteName, applicationName); ;
        }
        public string GetPhysicalPath(string siteName, string applicationPath)
        {
            return iisMetabase.GetPhysicalPath(siteName, applicationPath);
        }
        

        public List<SiteInfo> GetSitesNames()
        {
            return this.iisMetabase.GetSitesNames();
        }

        public List<ApplicationInfo> GetApplications(string siteName)
        {
            // Passes an empty string as the second argument to GetApplications.
            return this.iisMetabase.GetApplications(siteName, "");
        }

        public ApplicationInfo GetApplication(string siteName,string applicationName)
        {
            return this.iisMetabase.GetApplicationInfo(siteName, applicationName);
        }

        public List<VirtualDirInfo> GetVirualDirs(string siteName, string applicationName)
        {
            return this.iisMetabase.GetVirualDirs(siteName, applicationName);
        }

        public void RegisterApe(ApeRegistrationStatus apeRegistration, string siteName, string applicationName)
        {
            // The wildcard mapping is enabled before Register, and the version comes from
            // TreeHelper.GetApeVersion.
            this.iisMetabase.EnableWildcardMappig(siteName, applicationName);
            this.iisMetabase.Register(siteName, applicationName, TreeHelper.GetApeVersion());
        }

        public void UpgradeApe(ApeRegistrationStatus apeRegistration, string siteName, string applicationName)
        {
            this.iisMetabase.EnableWildcardMappig(siteName, applicationName);
            this.iisMetabase.Upgrade(siteName, applicationName, TreeHelper.GetApeVersion());
        }

        public void UnregisterApe(ApeRegistrationStatus apeRegistration, string siteName, string applicationName)
        {
            // The mapping is removed before the registration, the reverse of RegisterApe.
            this.iisMetabase.RemoveWildcardMappig(siteName, applicationName);
            this.iisMetabase.UnRegister(siteName, applicationName);
        }
        #endregion


    }
}
