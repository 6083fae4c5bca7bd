using System.Windows.Forms;

namespace Talvotra.Manager.Lib
{
    /// <summary>
    /// The manager program as its plug-ins see it.
    /// </summary>
    public interface ITalvotraManager
    {
        /// <summary>
        /// The place where the plug-ins add their tab pages.
        /// </summary>
        ITabPlaceholder GetTabPlaceholder();

        /// <summary>
        /// Shows the menu of the plug-in whose tab is active.
        /// </summary>
        void SetMenu(MenuStrip menu);

        void ShowAbout();
    }

    public interface ITabPlaceholder
    {
        TabControl GetControl();
    }
}
