using System.Windows.Forms;

namespace Talvotra.Manager.Lib
{
    /// <summary>
    /// A plug-in of the manager: it is created with its parameterless constructor, adds its tab in
    /// InitPlugin and is told of each selected node and each tab change.
    /// </summary>
    public interface ITalvotraManagerPlugin
    {
        void InitPlugin(ITalvotraManager manager);

        void OnNodeChanged(IIISNode iisNode, TreeNode node);

        /// <summary>
        /// True when unsaved changes remain after the attempt.
        /// </summary>
        bool TrySaveChanges();

        bool HasUnsavedChanges();

        /// <summary>
        /// Tabs are ordered by this number.
        /// </summary>
        int GetOrderNubmer();

        string GetDescriptionAndVersion();

        void OnTabChanged(TabPage selectedTab);
    }
}
