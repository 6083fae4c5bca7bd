/*
 * Builds the context menu a site-tree node shows, choosing the registration action from the node's
 * status and listing one browse item per binding, and opens the license manager dialog.
 */
using System;
using System.Windows.Forms;
using AboutUI;
using KeyRegistration;
using Talvotra.Ape.Manager;

namespace App.SiteTree
{
    partial class MainForm
    {
        /// <summary>
        /// Gives a tree node the node menu: the registration item set to activate, renew or remove
        /// from the node's status, one browse item per site binding, the document and Exit.
        /// </summary>
        private void assignContextMenu(TreeNode node)
        {
            // Nodes whose Tag is not a TreeNode2 get no menu at all.
            TreeNode2 a = node.Tag as TreeNode2;
            if (a == null)
            {
                node.ContextMenuStrip = null;
                return;
            }

            ApeRegistrationStatus status = TreeHelper.NodeTools.GetApeRegistration(a);
            // Registration is tested before apeNeedUpgrade, so the renew text appears only for
            // registered nodes; each branch also stores a string from StringTable in the item's
            // Tag.
            if (!status.IsApeRegistered())
            {
                miLicense.Text = "Activate " + ApeRegistratorConst.TALVOTRA_APE_MODULE_NAME;
                miLicense.Tag = (string)StringTable.ReadText5120Len16();
            }
            else if (a.apeNeedUpgrade())
            {
                miLicense.Text = "Renew " + ApeRegistratorConst.TALVOTRA_APE_MODULE_NAME;
                miLicense.Tag = (string)StringTable.ReadText5640Len20();
            }
            else
            {
                miLicense.Text = "Remove " + ApeRegistratorConst.TALVOTRA_APE_MODULE_NAME;
                miLicense.Tag = (string)StringTable.ReadText2858Len14();
            }
            // The item's text still reflects the status even when the node does not allow the
            // action.
            miLicense.Enabled = a.apeIsAllowed();

            // Items after the last separator are rebuilt for each node.
            int first = toolStripMenu.Items.IndexOf(toolStripSeparator3) + 1;
            // The same strip serves every node, so without this removal each opened menu would
            // keep the previous node's browse, Documentation and Exit items.
            while (toolStripMenu.Items.Count > first)
                toolStripMenu.Items.RemoveAt(first);
            foreach (string binding in a.getSiteBindings())
            {
                ToolStripMenuItem browse = new ToolStripMenuItem(TreeHelper.GetBrowseString(binding));
                // The raw binding is kept in Tag for the click handler, while the text comes from
                // TreeHelper.GetBrowseString.
                browse.Tag = binding;
                browse.Click += new EventHandler(onMenuItemHelpClick);
                toolStripMenu.Items.Add(browse);
            }
            ToolStripMenuItem document = new ToolStripMenuItem("Documentation");
            document.Click += new EventHandler(onMenuItemOpenDocumentClick);
            toolStripMenu.Items.Add(document);
            ToolStripMenuItem exit = new ToolStripMenuItem("Exit");
            exit.Click += new EventHandler(onMenuItemExitClick);
            toolStripMenu.Items.Add(exit);

            node.ContextMenuStrip = toolStripMenu;
        }

        private void onLicenseManagerClick(object sender, EventArgs e)
        {
            SiteLicenseForm manager = new SiteLicenseForm(new RegistratorService());
            manager.ShowDialog();
        }
    }
}
