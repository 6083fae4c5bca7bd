/*
 * Implements IisManager mainly through one Iis7Metabase instance, with an Iis6Metabse instance
 * used only for registrations where IntegratedMode is false. Both helpers are created once in the
 * constructor, and every call reuses them. Site, application, virtual directory, path and status
 * queries are passed straight to the IIS7 helper. Registration, upgrade and removal branch on
 * ApeRegistrationStatus.IntegratedMode.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Web;

using Talvotra.Ape.Common;
using Talvotra.Ape.Manager;
using Talvotra.Ape.Lib.Registrators;

namespace App.SiteTree
{
    class CombinedIisManager : IisManager
    {
        /// <summary>
        /// Used only by the non-integrated branches of RegisterApe, UpgradeApe and UnregisterApe.
        /// </summary>
        Iis6Metabse iis6Metabse;
        Iis7Metabase iis7Metabase;

        public CombinedIisManager()
        {
            iis6Metabse = new  Iis6Metabse();
            iis7Metabase = new Iis7Metabase();
        }

        #region IisManager  Members



        public List<SiteInfo> GetSitesNames()
        {
            return iis7Metabase.GetSitesNames();
        }

        public List<ApplicationInfo> GetApplications(string siteName)
        {
            // The second argument comes from StringTable rather than being an empty string.
            return iis7Metabase.GetApplications(siteName, (string)StringTable.ReadText1452Len10());
        }
        public string GetModeName()
        {
            return (string)StringTable.ReadText5340Len30();
        }
        public string ServerConfigPhysicalPath()
        {
            // Replaces %name% references in the stored path with this machine's environment
            // values.
            return Environment.ExpandEnvironmentVariables((string)StringTable.ReadText4740Len110());
        }
        public bool IsApeAllowedServerWide() {
            // Returns true in every case, without checking the site or the registration.
            return true;
        }

        public string GetPhysicalPath(string siteName, string applicationPath)
        {
            return iis7Metabase.GetPhysicalPath(siteName, applicationPath);
        }

        public ApplicationInfo GetApplication(string siteName, string applicationName)
        {
            return iis7Metabase.GetApplicationInfo(siteName, applicationName);
        }
       

        public List<VirtualDirInfo> GetVirualDirs(string siteName, string applicationName)
        {
            return iis7Metabase.GetVirualDirs(siteName, applicationName);
        }

        public ApeRegistrationStatus GetApeStatus(string siteName, string applicationName)
        {
            return iis7Metabase.GetApeStatus(siteName, applicationName);
        }

        public void RegisterApe(ApeRegistrationStatus apeRegistration, string siteName, string applicationName)
        {
            // Schema registration and the install folder read from the registry happen before the
            // mode branch, so both modes get them.
            iis7Metabase.RegisterApeSchema();
            string installFolder = Talvotra.Ape.Lib.Registrators.ApeConfiguration.GetInstallDirFromRegistry();
            iis7Metabase.SetInstallDir(installFolder);

            // In non-integrated mode the wildcard mapping is enabled through the IIS7 helper, but
            // the registration itself is written by the IIS6 helper.
            if (apeRegistration.IntegratedMode == false)
            {
                iis7Metabase.EnableWildcardMappig(siteName, applicationName);
                iis6Metabse.Register(siteName, applicationName, TreeHelper.GetApeVersion());
            }
            else
            {
                iis7Metabase.Register(siteName, applicationName, TreeHelper.GetApeVersion());
            }

        }

        public void UpgradeApe(ApeRegistrationStatus apeRegistration, string siteName, string applicationName)
        {
            // Follows the same split as RegisterApe but skips the schema and install folder steps.
            if (apeRegistration.IntegratedMode == false)
            {
                iis7Metabase.EnableWildcardMappig(siteName, applicationName);
                iis6Metabse.Upgrade(siteName, applicationName, TreeHelper.GetApeVersion());
            }
            else
            {
                iis7Metabase.Upgrade(siteName, applicationName, TreeHelper.GetApeVersion());
            }
 
        }

        public void UnregisterApe(ApeRegistrationStatus apeRegistration, string siteName, string applicationName)
        {
            // The order is the reverse of RegisterApe: the IIS6 registration is removed first,
            // then the wildcard mapping.
            if (apeRegistration.IntegratedMode == false)
            {
                iis6Metabse.UnRegister(siteName, applicationName);
                iis7Metabase.RemoveWildcardMappig(siteName, applicationName);
            }
            else
            {
                iis7Metabase.UnRegister(siteName, applicationName);
            }
        }
        #endregion

    }
}
