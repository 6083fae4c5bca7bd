/*
 * Builds the IIS tree from Microsoft.Web.Administration's ServerManager. The server node, which
 * has no site, lists the sites, and every other node lists the applications and virtual
 * directories directly below its own virtual path. Each listing or bindings call opens its own
 * ServerManager and reads the configuration again, so nothing is cached between calls. Children
 * share their parent's Impl, and the server node takes its folder from the configuration file Impl
 * names.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Web.Administration;
using Talvotra.Manager.Lib;

namespace ManagerExample
{
    /// <summary>
    /// The IIS configuration stand-in seen as the manager's IIS access mode.
    /// </summary>
    public class ConfigIisManager : IisManager
    {
        public string GetModeName()
        {
            return "IIS configuration file";
        }

        public string ServerConfigPhysicalPath()
        {
            return ServerManager.ConfigPath();
        }
    }

    /// <summary>
    /// A node of the tree: the server (no site), a site, an application or a virtual directory.
    /// </summary>
    public class ConfigNode : IisNodeBase
    {
        private readonly string _site;
        private readonly string _virtualPath;
        private readonly string _appVirtualPath;
        private readonly string _physicalPath;
        private readonly bool _isApplication;

        /// <summary>
        /// The server node.
        /// </summary>
        public ConfigNode(IisManager impl) : base("IIS server")
        {
            Impl = impl;
            _virtualPath = "";
            // The server's folder is that of its configuration file, for example C:\cfg for
            // C:\cfg\applicationHost.config. getWebConfigFileName then gives back
            // applicationHost.config, so getWebConfigPhysicalPath rejoins the full file path.
            _physicalPath = Path.GetDirectoryName(impl.ServerConfigPhysicalPath());
        }

        private ConfigNode(IisNodeBase parent, string name, string site, string virtualPath, string appVirtualPath, string physicalPath, bool isApplication)
            : base(name)
        {
            Parent = parent;
            Impl = parent.Impl;
            _site = site;
            _virtualPath = virtualPath;
            _appVirtualPath = appVirtualPath;
            _physicalPath = physicalPath;
            _isApplication = isApplication;
        }

        public override List<IisNodeBase> GetChildren(bool force)
        {
            // Any node with a site, whether a site, an application or a virtual directory, lists
            // its children by its own virtual path; only the server node lists sites.
            if (_site != null)
            {
                List<IisNodeBase> res = findApps(_virtualPath);
                res.AddRange(findVirtDirs(_virtualPath));
                return res;
            }
            List<IisNodeBase> sites = new List<IisNodeBase>();
            // A site node is an application at "/" whose folder is the root virtual directory of
            // its root application.
            using (ServerManager sm = new ServerManager())
                foreach (Site site in sm.Sites)
                    sites.Add(new ConfigNode(this, site.Name, site.Name, "/", "/", site.Applications["/"].VirtualDirectories["/"].PhysicalPath, true));
            return sites;
        }

        public override List<IisNodeBase> findApps(string virtpath)
        {
            List<IisNodeBase> res = new List<IisNodeBase>();
            // The first test drops the node's own application, and the second keeps direct
            // children only. Under "/", the application "/a" is kept but "/a/b" is not, and the
            // name is built from the part after virtpath.
            using (ServerManager sm = new ServerManager())
                foreach (Application app in sm.Sites[_site].Applications)
                    if (app.Path != virtpath && ParentPath(app.Path) == virtpath)
                        res.Add(new ConfigNode(this, CutSlash(app.Path.Substring(virtpath.Length)), _site, app.Path, app.Path, app.VirtualDirectories["/"].PhysicalPath, true));
            return res;
        }

        public override List<IisNodeBase> findVirtDirs(string virtpath)
        {
            List<IisNodeBase> res = new List<IisNodeBase>();
            using (ServerManager sm = new ServerManager())
                foreach (Application app in sm.Sites[_site].Applications)
                    foreach (VirtualDirectory dir in app.VirtualDirectories)
                    {
                        string path = addPath(app.Path, dir.Path);
                        // An application's root virtual directory is left out because the
                        // application node from findApps already stands for it, with the same
                        // folder.
                        if (dir.Path != "/" && ParentPath(path) == virtpath)
                            res.Add(new ConfigNode(this, CutSlash(path.Substring(virtpath.Length)), _site, path, app.Path, dir.PhysicalPath, false));
                    }
            return res;
        }

        private static string ParentPath(string path)
        {
            int i = path.LastIndexOf('/');
            // A slash at index 0, or no slash, gives the root: "/a/b" gives "/a", while "/a" and
            // "/" both give "/".
            return i <= 0 ? "/" : path.Substring(0, i);
        }

        public override List<string> getSiteBindings()
        {
            List<string> res = new List<string>();
            using (ServerManager sm = new ServerManager())
                foreach (Binding b in sm.Sites[_site].Bindings)
                    res.Add(b.ToString());
            return res;
        }

        public override int getImageIndex()
        {
            // 0 for the server, 1 for sites and applications, 2 for virtual directories.
            return _site == null ? 0 : _isApplication ? 1 : 2;
        }

        public override string getVirtualPath() { return _virtualPath; }

        public override string getTitle()
        {
            // A site's title joins its name and path, so the site itself shows as "Default Web
            // Site/" and its application "/app" as "Default Web Site/app".
            return _site == null ? Name : _site + _virtualPath;
        }

        public override string getSiteName() { return _site; }

        public override string getApplicationVirtualPath() { return _appVirtualPath; }

        public override string getConfFileName() { return ".htaccess"; }

        public override string getWebConfigFileName()
        {
            return _site == null ? Path.GetFileName(Impl.ServerConfigPhysicalPath()) : "web.config";
        }

        public override string getWebConfigPhysicalPath()
        {
            return Path.Combine(getPhysicalPath(), getWebConfigFileName());
        }

        public override bool HasWebconfig() { return File.Exists(getWebConfigPhysicalPath()); }

        public override bool HasHtaccess() { return File.Exists(getConfPhysicalPath()); }

        public override string getPhysicalPath() { return _physicalPath; }

        public override IIISNode getApplication()
        {
            // Walks up through Parent to the nearest node built as an application, and sites are
            // built that way. Reaching a node without a Parent gives null.
            return _isApplication ? this : Parent == null ? null : Parent.getApplication();
        }

        public override bool IsApplication() { return _isApplication; }
    }
}
