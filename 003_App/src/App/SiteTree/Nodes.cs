/*
 * Site-tree nodes that wrap IIS data: a ServerNode lists the sites as SiteNodes, each site being
 * its root ApplicationNode, and below them ApplicationNode and VirtualDirNode entries. Every node
 * answers path, title, image and configuration-file questions through TreeNode2 overrides and
 * reaches the server through its IisManager in Impl. DirectoryNode's findApps and findVirtDirs
 * turn the manager's flat lists of applications and virtual directories into the children one
 * level below a virtual path, using ChildName to pick and name them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Talvotra.Ape.Common;
using Talvotra.Ape.Manager;

namespace App.SiteTree
{
    /// <summary>
    /// The server: its children are the sites; its own file is the install root's httpd.conf.
    /// </summary>
    class ServerNode : TreeNode2
    {
        private readonly string rootDir;
        private ApeRegistrationStatus apeRegistration;

        public ServerNode(IisManager impl, string rootDir)
            : base(Environment.MachineName)
        {
            this.Impl = impl;
            this.rootDir = rootDir;
        }

        public override ApeRegistrationStatus ApeRegistration
        {
            // Computed on first read from this node's null site name and application path, then
            // cached; assigning null makes the next read compute it again.
            get { return apeRegistration ?? (apeRegistration = d.њ.lh(this.Impl, getSiteName(), getApplicationVirtualPath())); }
            set { apeRegistration = value; }
        }

        public override List<TreeNode2> GetChildren()
        {
            List<TreeNode2> res = new List<TreeNode2>();
            // One SiteNode per site, in the order the manager returns them.
            foreach (SiteInfo site in this.Impl.GetSitesNames())
                res.Add(new SiteNode(this, this.Impl, site));
            return res;
        }

        public override int getImageIndex() { return 0; }
        public override string getVirtualPath() { return "/"; }
        public override string getTitle() { return this.Name; }
        public override string getSiteName() { return null; }
        public override string getApplicationVirtualPath() { return null; }
        /// <summary>
        /// The server has no bindings, so its context menu gets no browse items.
        /// </summary>
        public override List<string> getSiteBindings() { return new List<string>(); }
        /// <summary>
        /// Only the server uses the httpd.conf name; application and virtual-directory nodes use
        /// the .htaccess name.
        /// </summary>
        public override string getConfFileName() { return ApeConstant.HTTPD_CONF_FILE_NAME; }
        public override string getWebConfigFileName() { return ApeConstant.WEBCONFIG_FILE_NAME; }
        public override string getWebConfigPhysicalPath() { return Path.Combine(getPhysicalPath(), getWebConfigFileName()); }
        public override bool HasWebconfig() { return File.Exists(getWebConfigPhysicalPath()); }
        public override bool HasHtaccess() { return File.Exists(getConfPhysicalPath()); }
        /// <summary>
        /// The server's permission comes from the manager, whereas every ApplicationNode allows the
        /// action.
        /// </summary>
        public override bool apeIsAllowed() { return this.Impl.IsApeAllowedServerWide(); }
        /// <summary>
        /// All of the server's file paths, such as its web.config, are resolved under the install
        /// root given at construction.
        /// </summary>
        public override string getPhysicalPath() { return rootDir; }
        public override ApplicationNode getApplication() { return null; }
        public override List<TreeNode2> findApps(string virtpath) { return new List<TreeNode2>(); }
        public override List<TreeNode2> findVirtDirs(string virtpath) { return new List<TreeNode2>(); }
    }

    /// <summary>
    /// An IIS application; its children are the applications, virtual directories and folders below it.
    /// </summary>
    class ApplicationNode : DirectoryNode
    {
        private readonly string virtualPath;

        public ApplicationNode(TreeNode2 parent, IisManager impl, VirtualDirInfo app, string name)
            : base(parent, impl, app.PhysicalPath, name)
        {
            // Kept as given: getApplicationVirtualPath returns it unchanged, while getVirtualPath
            // passes it through VirtualDirInfo.Combine with "/".
            this.virtualPath = app.VirtualPath;
        }

        public override int getImageIndex() { return 3; }
        public override string getVirtualPath() { return VirtualDirInfo.Combine(virtualPath, "/"); }
        /// <summary>
        /// For a SiteNode this reads as the site name followed by its root path.
        /// </summary>
        public override string getTitle() { return getSiteName() + getVirtualPath(); }
        public override string getApplicationVirtualPath() { return virtualPath; }
        public override ApplicationNode getApplication() { return this; }
        public override bool apeIsAllowed() { return true; }
        public override string getConfFileName() { return ApeConstant.HTACCESS_FILE_NAME; }
        public override string getWebConfigFileName() { return ApeConstant.WEBCONFIG_FILE_NAME; }
        public override string getWebConfigPhysicalPath() { return Path.Combine(getPhysicalPath(), getWebConfigFileName()); }
    }

    /// <summary>
    /// A site: its root application, named by the site and carrying the site's bindings.
    /// </summary>
    class SiteNode : ApplicationNode
    {
        private readonly List<string> bindings;

        public SiteNode(TreeNode2 parent, IisManager impl, SiteInfo site)
            : base(parent, impl, new VirtualDirInfo("/", impl.GetPhysicalPath(site.SiteName, "/")), site.SiteName)
        {
            this.bindings = site.SiteBindings;
        }

        public override int getImageIndex() { return 1; }
        /// <summary>
        /// Returns the node name, which the constructor sets to the site name; the inherited
        /// getTitle builds on this value.
        /// </summary>
        public override string getSiteName() { return this.Name; }
        public override List<string> getSiteBindings() { return bindings; }
    }

    /// <summary>
    /// A virtual directory of an application.
    /// </summary>
    class VirtualDirNode : DirectoryNode
    {
        private readonly string virtualPath;

        public VirtualDirNode(TreeNode2 parent, IisManager impl, VirtualDirInfo dir, string name)
            : base(parent, impl, dir.PhysicalPath, name)
        {
            // Same structure as ApplicationNode but with its own image, and it does not override
            // getApplicationVirtualPath or getApplication.
            this.virtualPath = dir.VirtualPath;
        }

        public override int getImageIndex() { return 4; }
        public override string getVirtualPath() { return VirtualDirInfo.Combine(virtualPath, "/"); }
        public override string getTitle() { return getSiteName() + getVirtualPath(); }
        public override string getConfFileName() { return ApeConstant.HTACCESS_FILE_NAME; }
        public override string getWebConfigFileName() { return ApeConstant.WEBCONFIG_FILE_NAME; }
        public override string getWebConfigPhysicalPath() { return Path.Combine(getPhysicalPath(), getWebConfigFileName()); }
    }

    partial class DirectoryNode
    {
        /// <summary>
        /// The applications of the site directly below the given virtual path.
        /// </summary>
        public override List<TreeNode2> findApps(string virtpath)
        {
            // Fetches every application of the site and keeps only those one level below virtpath,
            // named by their last segment.
            List<TreeNode2> res = new List<TreeNode2>();
            foreach (ApplicationInfo app in this.Impl.GetApplications(getSiteName()))
            {
                string name = ChildName(virtpath, app.VirtualPath);
                if (name != null)
                    res.Add(new ApplicationNode(this, this.Impl, app, name));
            }
            return res;
        }

        /// <summary>
        /// The virtual directories of this node's application directly below the given virtual path.
        /// </summary>
        public override List<TreeNode2> findVirtDirs(string virtpath)
        {
            List<TreeNode2> res = new List<TreeNode2>();
            // The list covers the node's whole application; ChildName keeps the directories
            // directly below virtpath, so deeper ones appear under their own parent nodes.
            foreach (VirtualDirInfo dir in this.Impl.GetVirualDirs(getSiteName(), getApplicationVirtualPath()))
            {
                string name = ChildName(virtpath, dir.VirtualPath);
                if (name != null)
                    res.Add(new VirtualDirNode(this, this.Impl, dir, name));
            }
            return res;
        }

        /// <summary>
        /// The last segment of path when path lies one level below parentPath, otherwise null.
        /// </summary>
        private static string ChildName(string parentPath, string path)
        {
            // Example with parentPath "/shop/": "/shop/cart" gives "cart", "/shop/cart/x" gives
            // null because a "/" remains, and "/shop" gives null because it lacks the trailing "/"
            // prefix; with parentPath "/", "/blog" gives "blog".
            string parent = parentPath.TrimEnd('/') + "/";
            string child = path.TrimEnd('/');
            // Both the prefix test and the later return ignore case differences only in the
            // prefix; the returned name keeps the child's own casing.
            if (!child.StartsWith(parent, StringComparison.OrdinalIgnoreCase) || child.Length == parent.Length)
                return null;
            string name = child.Substring(parent.Length);
            return name.IndexOf('/') < 0 ? name : null;
        }
    }
}
