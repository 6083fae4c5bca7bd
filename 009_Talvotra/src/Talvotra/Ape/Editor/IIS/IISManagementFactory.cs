/*
 * Decides which IIS version is installed from a registry value and maps it to a site-management
 * implementation or to the site tree's version enum. SiteInfo is a plain record for one site's ID,
 * name, bindings, root path and registration state.
 */
using System;
using System.Runtime.CompilerServices;
using App.Popup;
using Microsoft.Win32;

// ncrunch: no coverage start

namespace Talvotra.Ape.Editor.IIS {
    public class SiteInfo {
        public SiteInfo() {
        }

        public long ID;

        public string Name;

        public string Bindings;

        public string RootPath;

        public Talvotra.Ape.HardKey.RegistrationData Registration;

        public bool IsFree;
    }
    public class IISManagementFactory {
        public IISManagementFactory() {
        }

        /// <summary>
        /// Returns null when no supported version is found, so callers must handle a missing
        /// implementation.
        /// </summary>
        public static IISManagement GetIISManagement() {
            switch (GetIISVersion()) {
                case IISVersion.IIS6:
                    return new IIS6Management();
                case IISVersion.IIS7:
                    return new IisSiteAccess.SiteLister();
            }
            return null;
        }

        /// <summary>
        /// GetIISVersion in the site tree's terms.
        /// </summary>
        public static EIISVersion GetIISVersionFromRegistry() {
            switch (GetIISVersion()) {
                case IISVersion.IIS6:
                    return EIISVersion.IIS6;
                case IISVersion.IIS7:
                    return EIISVersion.IIS7;
            }
            return EIISVersion.UNKNOWN;
        }

        /// <summary>
        /// Reads one registry value, with an empty default. A value counts as a version only when
        /// the marker string occurs at index 2 or later; a match at index 0 or 1 is ignored. The
        /// IIS7 marker is checked before the IIS6 one. A missing value or any registry exception
        /// gives None.
        /// </summary>
        public static IISVersion GetIISVersion() {
            try {
                string version = Microsoft.Win32.Registry.GetValue((string)StringTable.ReadSegment14720Len90(), (string)StringTable.ReadSegment13816Len26(), string.Empty) as string;
                if (((string.IsNullOrEmpty(version) != true) && (version.IndexOf((string)StringTable.ReadSegment13580Len6()) > 1))) {
                    return IISVersion.IIS7;
                }
                if (((string.IsNullOrEmpty(version) != true) && (version.IndexOf((string)StringTable.ReadSegment13434Len6()) > 1))) {
                    return IISVersion.IIS6;
                }
            }
            catch (Exception) {
            }
            return IISVersion.None;
        }
    }
}

// ncrunch: no coverage end
