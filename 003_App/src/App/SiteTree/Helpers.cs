using System.Collections.Generic;
using System.Windows.Forms;
using Talvotra.Ape.Manager;

namespace App.SiteTree
{
    abstract partial class TreeNode2
    {
        public string NickName { get; set; }

        public VirtualDirInfo WebDirectory
        {
            get { return new VirtualDirInfo(getVirtualPath(), getPhysicalPath()); }
        }

        public string getUrlRest()
        {
            return getVirtualPath();
        }

        /// <summary>
        /// Registration status and actions of a node, as the window calls them.
        /// </summary>
        internal static class Registration
        {
            /// <summary>
            /// Reads the node's status again, and that of the children it has loaded.
            /// </summary>
            public static void LoadStatus(TreeNode2 node)
            {
                if (node == null) return;
                node.ApeRegistration = null;
                ApeRegistrationStatus status = node.ApeRegistration;
                if (node.children != null)
                    foreach (TreeNode2 child in node.children)
                        child.ApeRegistration = null;
            }

            public static string GetInfoMessage(TreeNode2 node) { return node.GetWarningMessage(); }
            public static string GetConfigFile(TreeNode2 node) { return node.getConfPhysicalPath(); }
            public static void Activate(TreeNode2 node) { node.RegisterApe(); }
            public static void Remove(TreeNode2 node) { node.UnregisterApe(); }
            public static void Renew(TreeNode2 node) { node.UpgradeApe(); }
        }
    }

    partial class TreeHelper
    {
        public static string GetApeVersion()
        {
            return GetCurrentApeVersion();
        }

        internal static class Џ
        {
            public static string GetApeVersion() { return TreeHelper.GetApeVersion(); }
        }

        /// <summary>
        /// The tree-display helpers as the window calls them.
        /// </summary>
        internal static class NodeTools
        {
            /// <summary>
            /// Colours the node; a node whose children are not shown yet gets them.
            /// </summary>
            public static void ApplyNodeColourState(TreeNode2 node, TreeNode treeNode, bool checkRegistration)
            {
                ColourTreeNode(node, treeNode, checkRegistration);
                if (treeNode.Nodes.Count == 0)
                    FillChildren(treeNode);
            }

            /// <summary>
            /// Colours the node and rebuilds its child nodes from the tree model.
            /// </summary>
            public static void UpdateSiteNode(TreeNode treeNode)
            {
                UpdateTreeNode(treeNode);
                FillChildren(treeNode);
            }

            /// <summary>
            /// One tree node per child of the model node, with its image; a child shows its
            /// registration colour once it is expanded or selected. The placeholder under each child
            /// lets it be expanded, which reads its own children.
            /// </summary>
            private static void FillChildren(TreeNode treeNode)
            {
                TreeNode2 node = (TreeNode2)treeNode.Tag;
                treeNode.Nodes.Clear();
                foreach (TreeNode2 child in node.GetOrUpdateChildren())
                {
                    TreeNode childNode = new TreeNode(child.Name);
                    childNode.Tag = child;
                    ColourTreeNode(child, childNode, false);
                    childNode.Nodes.Add(TEMP_TREE_NODE);
                    treeNode.Nodes.Add(childNode);
                }
            }

            public static ApeRegistrationStatus GetApeRegistration(TreeNode2 node) { return node.ApeRegistration; }
            public static int GetImageIndex(TreeNode2 node) { return node.getImageIndex(); }
            public static string BuildUrl(TreeNode2 node, string binding) { return GetUrl(node, binding); }
        }
    }

    static class SiteConfig
    {
        internal static class Accessor
        {
            public static string GetConfigPath(TreeNode2 node) { return node.getConfPhysicalPath(); }
            public static string GetName(TreeNode2 node) { return node.getTitle(); }
        }
    }

    static class SiteFolder
    {
        internal static class Accessor
        {
            public static string GetPhysicalPath(TreeNode2 node) { return node.getPhysicalPath(); }
        }
    }

    static class d
    {
        internal static class њ
        {
            public static string kc(IisManager impl) { return impl.GetModeName(); }

            public static ApeRegistrationStatus lh(IisManager impl, string siteName, string applicationPath)
            {
                return impl.GetApeStatus(siteName, applicationPath);
            }
        }
    }

    static class e
    {
        public static TreeNode2 ar(TreeNode2 parent, IisManager impl, string fullPath, string directoryName)
        {
            return new DirectoryNode(parent, impl, fullPath, directoryName);
        }
    }
}
