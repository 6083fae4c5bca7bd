/*
 * Models one node of a site tree (sites, applications, directories), with the shared logic in the
 * abstract TreeNode2 and a DirectoryNode subclass for folders. Children are loaded lazily through
 * the abstract GetChildren, sorted by Name, and cached in a private list. Registration commands
 * pass the node's current ApeRegistration, site name and application path to Impl, then clear the
 * status so the next read can load it again. DirectoryNode gets site-level data by walking up the
 * Parent chain, so every directory needs a non-null Parent that eventually answers these calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Talvotra.Ape.Manager;

namespace App.SiteTree
{
    abstract partial class TreeNode2 : ITreeNode, IComparable 
    {
        //hack для получения дочерних только изредка (по кореню - выше действие слишком тяжелое)
        public List<TreeNode2> GetOrUpdateChildren()
        {
            // A null or empty cache both trigger a reload, so a node with no children calls
            // GetChildren again on every call.
            if ((children == null) || (children.Count == 0))
            {
                UpdateChildren();
            }
            return children;
        }

        //====переопределения
        public abstract ApeRegistrationStatus ApeRegistration { get; set; }

        public abstract List<string> getSiteBindings();

        public abstract int getImageIndex();
        public abstract string getVirtualPath();
        public abstract string getTitle();
        public abstract List<TreeNode2> GetChildren();
        public abstract string getSiteName();
        public abstract string getApplicationVirtualPath();
        public abstract string getConfFileName();
        public abstract string getWebConfigFileName();
        public abstract string getWebConfigPhysicalPath();
        public abstract bool HasWebconfig();

        /// <summary>
        /// Наличие файла и секций in .htaccess и директории в webconfig   для support mod apache
        /// </summary>
        /// <returns></returns>
        public abstract bool HasHtaccess();

        public abstract bool apeIsAllowed();

        public abstract string getPhysicalPath();//нужно для сайтов

        public abstract ApplicationNode getApplication();

        public abstract List<TreeNode2> findApps(string virtpath);

        public abstract List<TreeNode2> findVirtDirs(string virtpath);

        public IisManager Impl { get; set; }
        public TreeNode2 Parent { get; set; }
        public string Name { get; set; }
        public object Tag { get; set; }

        private List<TreeNode2> children;

        protected TreeNode2(string name)
        {
            this.Name = name;
        }

        public string getConfPhysicalPath()
        {
            // The conf file is expected next to the node's physical folder, so both parts come
            // from the subclass overrides.
            string phys = getPhysicalPath();
            string f = getConfFileName();
            return Path.Combine(phys, f);
        }

        protected static string JoinVirtualPath(string bpath, string path)
        {
            // Only one slash is removed from each side, so "/site/" and "/app" become "/site" and
            // "app" before formatting. An empty bpath or path throws, because the first or last
            // character is indexed directly.
            string bp = bpath[bpath.Length - 1] == '/' ? bpath.Substring(0, bpath.Length - 1) : bpath;
            string p = path[0] == '/' ? path.Substring(1) : path;
            return string.Format((string)StringTable.ReadText1748Len14(), bp, p);
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // This ordinal-culture comparison is case-sensitive and casts without a check, so a
            // non-TreeNode2 argument throws InvalidCastException. List.Sort in UpdateChildren
            // relies on it.
            return string.Compare(this.Name, ((TreeNode2)obj).Name, false);
        }

        #endregion

        public void RegisterApe()
        {
            EnshureIsApeNotRegistered();
            // The status passed here is whatever the getter returns. In DirectoryNode that value
            // is loaded lazily.
            this.Impl.RegisterApe(ApeRegistration, getSiteName(), getApplicationVirtualPath());
            // Setting the status to null drops the cached value, so the next read reflects the
            // state after the change.
            ApeRegistration = null;
        }

        public void UpgradeApe()
        {
            this.Impl.UpgradeApe(ApeRegistration, getSiteName(), getApplicationVirtualPath());
            ApeRegistration = null;
        }

        public void UnregisterApe()
        {
            this.Impl.UnregisterApe(ApeRegistration, getSiteName(), getApplicationVirtualPath());
            ApeRegistration = null;
        }

        public void EnshureIsApeNotRegistered()
        {
            //server-wide  проверки перед регистрацией
        }

        public void UpdateChildren()
        {
            // Clearing the old list changes the same list object that earlier GetOrUpdateChildren
            // callers may still hold, before the field points to a new list.
            if (children != null)
                children.Clear();   //это нужно чтобы правильно обновлялись дети входящие в Tree и List
            children = GetChildren();
            // The list is sorted by CompareTo, which compares Name only.
            children.Sort();
        }

        public string GetWarningMessage()
        {
            // A node with no status gives no warning at all.
            if (ApeRegistration == null) return "";
            string res = "";
            // An error message takes precedence, and the mode checks are skipped.
            if (!string.IsNullOrEmpty(ApeRegistration.Error))
            {
                res = (string)StringTable.ReadText4276Len88() + ApeRegistration.Error;
            }
            else if (!ApeRegistration.IntegratedMode)
            {
                res += (string)StringTable.ReadText1024Len156();
                // This second text is added only when an Inner status exists and neither it nor
                // the outer status is wildcard mapped. A null Inner never adds it.
                if (!ApeRegistration.IsWildCardAspNetMapped && ApeRegistration.Inner != null && !ApeRegistration.Inner.IsWildCardAspNetMapped)
                    res += (string)StringTable.ReadText2640Len134();
            }
            return res;
        }

        protected static string StripLeadingSlash(string path)
        {
            return path.StartsWith((string)StringTable.ReadText1550Len2()) ? path.Substring(1) : path;
        }

        protected static string StripTrailingBackslash(string p)
        {
            // When the check passes, TrimEnd removes every trailing backslash, not just one, so
            // "C:\\web\\\\" becomes "C:\\web".
            return !p.EndsWith((string)StringTable.ReadText0Len2()) ? p : p.TrimEnd(new char[] {'\\'});
        }

        protected static string EnsureTrailingSlash(string p)
        {
            // The suffix is appended at most once, because a path that already ends with it is
            // returned unchanged.
            return p.EndsWith((string)StringTable.ReadText1550Len2()) ? p : p + (string)StringTable.ReadText1550Len2();
        }

        protected static void AddSupportFiles(TreeNode2 item, System.Collections.Generic.HashSet<string> list)
        {
            // A path is added only when the matching file check passes. The HashSet stores each
            // path string only once.
            if (item.HasHtaccess())
            {
                list.Add(item.getConfPhysicalPath());
            }
            if (item.HasWebconfig())
            {
                list.Add(item.getWebConfigPhysicalPath());
            }
        }

        protected void AddBaseSupportFiles(HashSet<string> list)
        {
            AddSupportFiles(this, list);
            // The call goes through the virtual GetAllFilesForSupport, so files are collected up
            // the Parent chain until a node with no Parent.
            if (this.Parent != null)
                list.UnionWith(this.Parent.GetAllFilesForSupport());
        }

        public virtual HashSet<string> GetAllFilesForSupport()
        {
            HashSet<string> list = new HashSet<string>();
            AddSupportFiles(this, list);
            // AddBaseSupportFiles adds this node's files again, and the set keeps them single.
            AddBaseSupportFiles(list);
            return list;
        }

        public bool apeNeedUpgrade()
        {
           string current = ApeRegistration.ModuleVersion;
           if (!string.IsNullOrEmpty(current))
           {
               // A module version set on this status is compared directly with the expected
               // version. Inner is checked only when it is empty.
               return current != TreeHelper.Џ.GetApeVersion();
           }
           else if (ApeRegistration.Inner != null && ApeRegistration.Inner.ModuleVersion != TreeHelper.Џ.GetApeVersion()) //for children vdir
           {
               return true;
           }
           return false;
        }
    }




    partial class DirectoryNode : TreeNode2
    {
        public DirectoryNode(TreeNode2 parent, IisManager version, string fullPath, string directoryName)
            : base(directoryName)
        {
            // Parent must be set before getVirtualPath, getSiteName and the other delegating
            // members are used, since they dereference it.
            this.Parent = parent;  
            this.Impl = version;
            this.physicalPath = TreeNode2.StripTrailingBackslash(fullPath);  
        }

        private ApeRegistrationStatus apeRegistration;   
        private string physicalPath;
        public override int getImageIndex()
        {
            return 2;
        }

        public override string getVirtualPath() {
            // The virtual path is built from the parent's path plus Name and then given its
            // trailing suffix, which recurses up to the root.
            return EnsureTrailingSlash(this.Parent.getVirtualPath() + this.Name);
        }

        public override string getTitle()
        {
            string res = string.Format((string)StringTable.ReadText4442Len38(), getSiteName(), getVirtualPath(), d.њ.kc(this.Impl));
            // The suffix check makes sure a title ends with the same suffix that
            // EnsureTrailingSlash uses.
            if (!res.EndsWith((string)StringTable.ReadText1550Len2()))
                res += (string)StringTable.ReadText1550Len2();
            return res;
        }

        public override bool HasWebconfig()
        {
            return System.IO.File.Exists(this.getWebConfigPhysicalPath());
        }

        public override string getWebConfigPhysicalPath()
        {
             return System.IO.Path.Combine(getPhysicalPath(), (string)StringTable.ReadText430Len20());
        }

        public override string getPhysicalPath()
        {
            return physicalPath;
        }

        public override List<TreeNode2> GetChildren()
        {
            // The virtual path is computed once here because each call walks the whole parent
            // chain.
            string vpath = getVirtualPath();    //кеширование 

            List<TreeNode2> res = this.findApps(vpath);
            // The order of these calls sets the priority. Apps are added first, then virtual
            // directories, then physical folders. A later entry with an existing virtual path is
            // dropped, so a folder that is also an app appears once, as the app.
            DirectoryNode.AddUnique(res, findVirtDirs(vpath));
            DirectoryNode.AddUnique(res, findPhysDirs());
            return res;
        }

        public List<TreeNode2> findPhysDirs()
        {
            List<TreeNode2> res = new List<TreeNode2>();
            // If the folder is missing, the list comes back empty and no error is raised.
            if (Directory.Exists(getPhysicalPath()))
            {
                try
                {
                    foreach (string dir in Directory.GetDirectories(getPhysicalPath()))
                    {
                        // The folder name is the text after the last backslash in the full path
                        // returned by GetDirectories.
                        string dirName = dir.Substring(dir.LastIndexOf('\\') + 1);
                        res.Add(e.ar(this, this.Impl, dir, dirName));
                    }
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (Exception ex)
                {
                    // Other errors are shown to the user, and the partial list is still returned.
                    MessageBox.Show(ex.Message, (string)StringTable.ReadText1416Len36(), MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }
            }
            return res;
        }

        public override string getSiteName()
        {
            return this.Parent.getSiteName();
        }

        public override string getApplicationVirtualPath()
        {
            return this.Parent.getApplicationVirtualPath();
        }

        public override List<string> getSiteBindings()
        {
            return this.Parent.getSiteBindings();
        }

        public override ApplicationNode getApplication()
        {
            return this.Parent.getApplication();
        }

        public override ApeRegistrationStatus ApeRegistration
        {
            get
            {
                // The status is loaded on first read and cached until a setter or a register,
                // upgrade or unregister call clears it.
                return apeRegistration ?? (apeRegistration = d.њ.lh(this.Impl, getSiteName(), getApplicationVirtualPath()));
            }
            set { apeRegistration = value; }
        }

        /// <summary>
        /// Наличие файла и секций in .htaccess и директории в webconfig   for support mod apache
        /// </summary>
        /// <returns></returns>
        public override bool HasHtaccess()
        {
            return System.IO.File.Exists(this.getConfPhysicalPath());
        }

        public override string getConfFileName() {
            return (string)StringTable.ReadText3012Len18();
        }
        public override string getWebConfigFileName()
        {
            return (string)StringTable.ReadText430Len20();
        }

        public override bool apeIsAllowed() {
            // Directories always report false here.
            return false; 
        }
        public static void AddUnique(IList<TreeNode2> self, IEnumerable<TreeNode2> items)
        {
            foreach (var item in items)
            {
                bool found = false;
                foreach (var existing in self)
                {
                    // Virtual paths are matched ignoring case. Because self grows as items are
                    // added, duplicates within the same items batch are also skipped. The loop
                    // keeps scanning after a match, so the cost is the size of self times the size
                    // of items.
                    if (String.Compare(item.getVirtualPath(), existing.getVirtualPath(), StringComparison.InvariantCultureIgnoreCase) == 0)
                        found = true;
                }
                if (!found) self.Add(item);
            }
        }
    }
}
