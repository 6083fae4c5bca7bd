/*
 * Looks up site, application and virtual directory elements through the AppHostAdminLibrary admin
 * manager, which is held as a static instance along with the sites section read from it.
 * getSitesCollection gets the manager from getAppHostAdminManager and reads the section. Each
 * lookup then walks a child collection in order, keeps children whose element name matches a
 * ServerConstants section name, and compares one property value. Passing refresh as true replaces
 * both cached objects, and later calls with false see the new ones.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AppHostAdminLibrary;

namespace Talvotra.Ape.Manager {
    public class AHALAPI {

        #region CONSTANTS

        /// <summary>
        /// Each constant is decoded from its ASCII bytes once, during static initialisation; this
        /// one is the configuration path passed with the section name to GetAdminSection.
        /// </summary>
        public static String CONF_PATH_SERVER = Encoding.ASCII.GetString(new Byte[] { 0x69, 0x73, 0x73, 0x2f, 0x61, 0x64, 0x6d, 0x69, 0x6e, 0x69, 0x73, 0x74, 0x72, 0x61, 0x74, 0x6f, 0x72, 0x2f });

        public static String CONF_SECTION_MODULES = Encoding.ASCII.GetString(new Byte[] { 0x73, 0x79, 0x73, 0x74, 0x65, 0x6d, 0x2e, 0x77, 0x65, 0x62, 0x53, 0x65, 0x72, 0x76, 0x65, 0x72, 0x2f, 0x6d, 0x6f, 0x64, 0x75, 0x6c, 0x65, 0x73 });

        public static String CONF_SECTION_HANDLERS = Encoding.ASCII.GetString(new Byte[] { 0x73, 0x79, 0x73, 0x74, 0x65, 0x6d, 0x2e, 0x77, 0x65, 0x62, 0x53, 0x65, 0x72, 0x76, 0x65, 0x72, 0x2f, 0x68, 0x61, 0x6e, 0x64, 0x6c, 0x65, 0x72, 0x73 });

        /// <summary>
        /// Section name that getSitesCollection reads.
        /// </summary>
        public static String CONF_SECTION_SITES = Encoding.ASCII.GetString(new Byte[] { 0x73, 0x79, 0x73, 0x74, 0x65, 0x6d, 0x2e, 0x61, 0x70, 0x70, 0x6c, 0x69, 0x63, 0x61, 0x74, 0x69, 0x6f, 0x6e, 0x48, 0x6f, 0x73, 0x74, 0x2f, 0x73, 0x69, 0x74, 0x65, 0x73 });

        public static String CONF_SECTION_APP_POOLS = Encoding.ASCII.GetString(new Byte[] { 0x73, 0x79, 0x73, 0x74, 0x65, 0x6d, 0x2e, 0x61, 0x70, 0x70, 0x6c, 0x69, 0x63, 0x61, 0x74, 0x69, 0x6f, 0x6e, 0x48, 0x6f, 0x73, 0x74, 0x2f, 0x61, 0x70, 0x70, 0x50, 0x6f, 0x6f, 0x6c, 0x73 });

        #endregion

        /// <summary>
        /// Cache of the sites section; it is null until the first getSitesCollection call and is
        /// then reused until a refresh.
        /// </summary>
        private static IAppHostElement sitesCollection = null;

        /// <summary>
        /// Shared manager instance; a refresh replaces it for every later caller of
        /// getAppHostAdminManager.
        /// </summary>
        private static AppHostAdminManager aham = null;

        /// <param name="refresh">true to force refresh, false to use cache</param>
        /// <returns>site collection</returns>
        private static IAppHostElement getSitesCollection(Boolean refresh) {
            // A refresh also requests a new manager, so the section is re-read from a fresh
            // instance rather than the cached one.
            if (sitesCollection == null || refresh) {
                AppHostAdminManager a = getAppHostAdminManager(refresh);
                sitesCollection = a.GetAdminSection(CONF_SECTION_SITES, CONF_PATH_SERVER);
            }
            return sitesCollection;
        }

        /// <param name="refresh">true to force refresh, false to use cache</param>
        /// <returns>app host</returns>
        public static AppHostAdminManager getAppHostAdminManager(Boolean refresh) {
            if (aham == null || refresh) {
                aham = new AppHostAdminManagerClass();
            }
            return aham;
        }

        /// <param name="aham">admin manager</param>
        /// <param name="name">site name</param>
        /// <returns>site (childElement)</returns>
        public static IAppHostElement getSiteByName(AppHostAdminManager aham, String name) {
            IAppHostElement siteSection = getSitesCollection(false);
            // Count is unsigned, so the index is cast for the comparison; an empty collection
            // skips the loop and the method returns null.
            for (int i = 0; (UInt32) i < siteSection.Collection.Count; i ++) {
                IAppHostElement site = siteSection.Collection[i];
                // Children of other element types are skipped, so only site entries are compared
                // by name.
                if (site.Name.Equals(ServerConstants.CONF_SITE_SECT, StringComparison.OrdinalIgnoreCase)) {
                    Object siteName = site.Properties[ServerConstants.PROP_APPHOST__NAME].Value;
                    // Unlike the path lookups below, this name match is case-sensitive: "Default"
                    // does not find a site named "default".
                    if (siteName.ToString().Equals(name)) {
                        return site;
                    }
                }
            }
            return null;
        }

        /// <param name="site">site element</param>
        /// <param name="path">application path</param>
        /// <returns>application (childElement)</returns>
        public static IAppHostElement getAppByPath(IAppHostElement site, String path) {
            // Only a site element is searched; any other element type returns null at once.
            if (!site.Name.Equals(ServerConstants.CONF_SITE_SECT, StringComparison.OrdinalIgnoreCase)) {
                return null;
            }
            for (int i = 0; (UInt32) i < site.Collection.Count; i ++) {
                IAppHostElement app = site.Collection[i];
                if (app.Name.Equals(ServerConstants.CONF_APPS_SECT, StringComparison.OrdinalIgnoreCase)) {
                    Object appPath = app.Properties[ServerConstants.PROP_APPHOST__PATH].Value;
                    // The path match ignores case, so "/App" finds an application stored as
                    // "/app"; the first match in collection order wins.
                    if (appPath.ToString().Equals(path, StringComparison.OrdinalIgnoreCase)) {
                        return app;
                    }
                }
            }
            return null;
        }

        /// <param name="app">application element</param>
        /// <param name="path">virtual directory path</param>
        /// <returns>virtual directory (childElement)</returns>
        public static IAppHostElement getVirtDirByPath(IAppHostElement app, String path) {
            // Same pattern one level deeper: only an application element is searched, and only its
            // virtual-directory children are compared by path.
            if (!app.Name.Equals(ServerConstants.CONF_APPS_SECT, StringComparison.OrdinalIgnoreCase)) {
                return null;
            }
            for (int i = 0; (UInt32) i < app.Collection.Count; i ++) {
                IAppHostElement virtDir = app.Collection[i];
                if (virtDir.Name.Equals(ServerConstants.CONF_VIRTS_SECT, StringComparison.OrdinalIgnoreCase)) {
                    Object siteName = virtDir.Properties[ServerConstants.PROP_APPHOST__PATH].Value;
                    if (siteName.ToString().Equals(path, StringComparison.OrdinalIgnoreCase)) {
                        return virtDir;
                    }
                }
            }
            return null;
        }

        /// <returns>list of IIS sites</returns>
        public static List<String> findSitesAsStrings() {
            List<String> result = new List<String>();
            try {
                IAppHostElement section = getSitesCollection(false);
                for (int i = 0; (UInt32) i < section.Collection.Count; i ++) {
                    IAppHostElement site = section.Collection[i];
                    if (site.Name.Equals(ServerConstants.CONF_SITE_SECT, StringComparison.OrdinalIgnoreCase)) {
                        // Any exception in this loop, including one from reading the property,
                        // discards the partial list.
                        result.Add(site.Properties[ServerConstants.PROP_APPHOST__NAME].Value.ToString());
                    }
                }
                return result;
            }
            catch (Exception) {
                // Callers get null rather than an empty list when the section cannot be read or
                // walked, so they need to check for both.
                return null;
            }
        }

        /// <param name="refresh">true to force refresh, false to use cache</param>
        /// <returns>list of IIS sites</returns>
        public static List<IAppHostElement> findSitesAsElements(Boolean refresh) {
            List<IAppHostElement> result = new List<IAppHostElement>();
            try {
                // Unlike findSitesAsStrings, this passes the caller's refresh flag, so true
                // re-creates the manager and re-reads the section before listing.
                IAppHostElement section = getSitesCollection(refresh);
                for (int i = 0; (UInt32) i < section.Collection.Count; i ++) {
                    IAppHostElement site = section.Collection[i];
                    if (site.Name.Equals(ServerConstants.CONF_SITE_SECT, StringComparison.OrdinalIgnoreCase)) {
                        result.Add(site);
                    }
                }
                return result;
            }
            catch (Exception) {
                return null;
            }
        }
    }
}
