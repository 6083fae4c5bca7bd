/*
 * Abstract base for a tree of named nodes with a parent, a tag and a lazily built child list
 * sorted by name. Subclasses supply the children and all path and file details through the
 * abstract getters. The static helpers here join and trim path strings. GetAllFilesForSupport
 * walks up the Parent chain to gather the existing config files from the root down to this node.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Talvotra.Manager.Lib
{
    public abstract class IisNodeBase : IIISNode, IComparable
    {
        public IisManager Impl { get; set; }
        public IisNodeBase Parent { get; set; }
        public string Name { get; set; }
        public object Tag { get; set; }

        private List<IisNodeBase> _children;
        public List<IisNodeBase> GetOrUpdateChildren()
        {
            // The cache is rebuilt when it is empty as well as when it is null, so a node with no
            // children calls GetChildren(false) on every access.
            if (_children == null || _children.Count == 0) UpdateChildren(false);
            return _children;
        }

        public abstract List<string> getSiteBindings();
        public abstract int getImageIndex();
        public abstract string getVirtualPath();
        public abstract string getTitle();
        public abstract List<IisNodeBase> GetChildren(bool force);
        public abstract string getSiteName();
        public abstract string getApplicationVirtualPath();
        public abstract string getConfFileName();
        public abstract string getWebConfigFileName();
        public abstract string getWebConfigPhysicalPath();
        public abstract bool HasWebconfig();
        public abstract bool HasHtaccess();

        public string getConfPhysicalPath()
        {
            string tmp = getPhysicalPath();
            string file = getConfFileName();

            return Path.Combine(tmp, file);
        }

        public abstract string getPhysicalPath();
        public abstract IIISNode getApplication();
        public abstract bool IsApplication();
        public abstract List<IisNodeBase> findApps(string virtpath);
        public abstract List<IisNodeBase> findVirtDirs(string virtpath);

        protected IisNodeBase(string name)
        {
            Name = name;
        }

        protected static string addPath(string parent, string child)
        {
            string pt = parent;
            // Only one slash is trimmed on each side, so addPath("/a/", "/b") gives "/a/b", and a
            // null or empty parent gives "/b".
            if (!string.IsNullOrEmpty(parent)) pt = parent[parent.Length - 1] == '/' ? parent.Substring(0, parent.Length - 1) : parent;

            string ch = child;
            if (!string.IsNullOrEmpty(child)) ch = child[0] == '/' ? child.Substring(1) : child;

            return string.Format("{0}/{1}", pt, ch);
        }

        public int CompareTo(object obj)
        {
            // This is case-sensitive and culture-aware, and it is what Sort in UpdateChildren
            // uses; comparing with a non-IisNodeBase object throws InvalidCastException.
            return string.Compare(Name, ((IisNodeBase)obj).Name, false);
        }

        public void UpdateChildren(bool force)
        {
            // Clearing the old list in place also empties any list handed out earlier by
            // GetOrUpdateChildren.
            if (_children != null) _children.Clear();
            _children = GetChildren(force);
            _children.Sort();
        }

        protected static string CutSlash(string applicationName)
        {
            if (!applicationName.StartsWith("/"))
                return applicationName;
            return applicationName.Substring(1);
        }

        protected static string CutLastSlash(string path)
        {
            if (!path.EndsWith("\\"))
                return path;
            // TrimEnd removes every trailing backslash, so "C:\\site\\\\" becomes "C:\\site".
            return path.TrimEnd(new char[] { '\\' });
        }

        protected static string AppendLastSlash(string path)
        {
            if (path.EndsWith("/"))
                return path;
            return path + "/";
        }

        public virtual List<string> GetAllFilesForSupport()
        {
            List<string> result = new List<string>();
            // Ancestor files come first, root first, then this node's conf file and then its web
            // config; duplicates are kept.
            if (Parent != null)
                result.AddRange(Parent.GetAllFilesForSupport());
            if (File.Exists(getConfPhysicalPath()))
                result.Add(getConfPhysicalPath());
            if (File.Exists(getWebConfigPhysicalPath()))
                result.Add(getWebConfigPhysicalPath());
            return result;
        }
    }
}
