/*
 * Hosts a rich editor inside an IIS Manager module page and ties it to the current configuration
 * path. On each activation the page ensures the editor exists, adds a tab whose content comes from
 * the snap-in proxy, and labels it from the connection's path type and path parts. The editor
 * talks to a local SnapinService when the connection is local and to the cached proxy otherwise. A
 * Move handler on the page's fourth ancestor keeps the editor's autocomplete form in step with the
 * host window. Leaving the page is vetoed when the editor will not close. FontTable caches
 * style-code strings per Font.
 */
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;
using App.Popup;
using Microsoft.Web.Administration;
using Microsoft.Web.Management.Client;
using Microsoft.Web.Management.Client.Win32;
using Microsoft.Web.Management.Server;
using Microsoft.Win32;

// ncrunch: no coverage start

namespace Pages {
    internal class ApePage : ModulePage {
        public ApePage() {
        }

        /// <summary>
        /// Created once by InitializeEditor and then reused on every later activation; it stays
        /// null if construction threw.
        /// </summary>
        private Talvotra.Ape.Editor.RichEditor.EditorControl editor;

        private Talvotra.Ape.Editor.Snapin.SnapinServiceProxy proxy;

        /// <summary>
        /// Created lazily on first access and cached in proxy, so every later call shares one proxy
        /// instance.
        /// </summary>
        private Talvotra.Ape.Editor.Snapin.SnapinServiceProxy SnapinProxy {
            get {
                if (proxy == null) {
                    proxy = (global::Talvotra.Ape.Editor.Snapin.SnapinServiceProxy)(this.CreateProxy(typeof(global::Talvotra.Ape.Editor.Snapin.SnapinServiceProxy)));
                }
                return proxy;
            }
        }
        
        protected override void OnActivated(bool init) {
            base.OnActivated(init);
            // The Move subscription goes on the fourth ancestor, and only on the first activation,
            // so repeated activations do not stack handlers; each level is null-checked because
            // the page may not yet be fully parented.
            if ((init && ((this.Parent != null) && ((this.Parent.Parent != null) && ((this.Parent.Parent.Parent != null) && (this.Parent.Parent.Parent.Parent != null)))))) {
                this.Parent.Parent.Parent.Parent.Move += new System.EventHandler(this.OnHostMove);
            }
            try {
                this.InitializeEditor();
            }
            catch (System.Exception ex) {
                // A failure while building the editor or adding its tab is shown to the user, and
                // activation then goes on.
                System.Windows.Forms.MessageBox.Show(ex.Message, (string)StringTable.ReadSegment16432Len44(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
            // The control is added only on the first activation; later activations reuse the
            // control that is already in Controls.
            if (init) {
                this.Controls.Add(editor);
            }
        }

        private bool isFirstMove = true;

        /// <summary>
        /// The flag is cleared only after MoveAutocomplete has checked it, so the first Move event
        /// does nothing and the second and later events reposition the form.
        /// </summary>
        void OnHostMove(object sender, System.EventArgs e) {
            MoveAutocomplete();
            isFirstMove = false;
        }
        
        private void InitializeEditor() {
            if (editor == null) {
                global::Talvotra.Ape.Editor.Snapin.ISnapinService service;
                // A local connection gets an in-process service that is told the path type; a
                // remote connection uses the proxy as the service.
                if (this.Connection.IsLocalConnection) {
                    service = new global::Talvotra.Ape.Editor.Snapin.SnapinService();
                    ((global::Talvotra.Ape.Editor.Snapin.SnapinService)(service)).PathType = this.Connection.ConfigurationPath.PathType;
                }
                else {
                    service = this.SnapinProxy;
                }
                editor = new global::Talvotra.Ape.Editor.RichEditor.EditorControl(this.ClientSize, service);
            }
            // This runs on every activation, not only the first, and the tab content is always
            // fetched through the proxy whatever the connection type, using the path type, site,
            // application and folder.
            editor.AddTab(SnapinProxy.CallServiceMethod(this.Connection.ConfigurationPath.PathType.ToString(), this.Connection.ConfigurationPath.SiteName, this.Connection.ConfigurationPath.ApplicationPath, this.Connection.ConfigurationPath.FolderPath), this.GetTabDescription());
            editor.BackColor = System.Drawing.Color.White;
            editor.Dock = System.Windows.Forms.DockStyle.Fill;
        }
        /// <summary>
        /// Lowercases the path type name and matches it against fixed strings, formatting the site,
        /// application and folder into a label; any path type that matches no branch gets the
        /// fallback text.
        /// </summary>
        private string GetTabDescription() {
            string pathType = this.Connection.ConfigurationPath.PathType.ToString().ToLowerInvariant();
            if ((pathType != null)) {
                if ((pathType == (string)StringTable.ReadSegment3358Len12())) {
                    return (string)StringTable.ReadSegment16024Len26();
                } else if ((pathType == (string)StringTable.ReadSegment740Len8())) {
                    return string.Format((string)StringTable.ReadSegment15362Len10(), this.Connection.ConfigurationPath.SiteName);
                } else if ((pathType == (string)StringTable.ReadSegment16410Len22())) {
                    return string.Format((string)StringTable.ReadSegment15362Len16(), this.Connection.ConfigurationPath.SiteName, this.Connection.ConfigurationPath.ApplicationPath);
                } else if ((pathType == (string)StringTable.ReadSegment24056Len12()) || (pathType == (string)StringTable.ReadSegment1994Len8())) {
                    // Here two path types share one format, and an application path equal to the
                    // fixed two-character value is passed as an empty string.
                    return string.Format((string)StringTable.ReadSegment15362Len24(), this.Connection.ConfigurationPath.SiteName, this.Connection.ConfigurationPath.ApplicationPath == (string)StringTable.ReadSegment2228Len2() ? string.Empty : this.Connection.ConfigurationPath.ApplicationPath, this.Connection.ConfigurationPath.FolderPath);
                }
            }
            return (string)StringTable.ReadSegment3336Len2();
        }
        
        /// <summary>
        /// Deactivation is cancelled when the editor refuses to close, so the user stays on the
        /// page; with no editor, it always proceeds.
        /// </summary>
        protected override void OnDeactivating(System.ComponentModel.CancelEventArgs e) {
            base.OnDeactivating(e);
            if (((editor != null)
                        && !editor.TryClose(true))) {
                e.Cancel = true;
            }
        }
        private void MoveAutocomplete() {
            if (isFirstMove != true) {
                editor.MoveAutocompleteForm();
            }
        }
    }
}
namespace App.Popup {
    using System;
    using System.Drawing;
    using System.Text;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using Microsoft.Web.Administration;
    
    internal class FontIndex : Dictionary<string, int> {
        public FontIndex() {
        }
    }
    
    /// <summary>
    /// Maps each Font to the string of style codes built from its flags, caching each result until
    /// Clear is called.
    /// </summary>
    internal class FontTable {
        public void Clear() {
            fontCodes.Clear();
        }

        /// <summary>
        /// Returns the cached string when there is one; otherwise BuildFontCodes computes it and
        /// also stores it.
        /// </summary>
        public string GetFontCodes(Font font) {
            string codes = null;
            if ((fontCodes.TryGetValue(font, out codes) != true)) {
                codes = BuildFontCodes(font);
            }
            return codes;
        }

        private readonly Dictionary<Font, string> fontCodes = new Dictionary<Font, string>();

        /// <summary>
        /// Codes are appended in a fixed order: bold, italic, underline, strikeout. A bold,
        /// underlined font therefore gives the bold code followed by the underline code, and a
        /// regular font gives an empty string.
        /// </summary>
        private string BuildFontCodes(System.Drawing.Font font) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            if (font.Bold) {
                builder.Append((string)StringTable.ReadSegment7546Len4());
            }
            if (font.Italic) {
                builder.Append((string)StringTable.ReadSegment15148Len4());
            }
            if (font.Underline) {
                builder.Append((string)StringTable.ReadSegment15064Len6());
            }
            if (font.Strikeout) {
                builder.Append((string)StringTable.ReadSegment14936Len14());
            }
            string codes = builder.ToString();
            // Stores the result whether or not the font is already a key, overwriting any existing
            // entry.
            if ((fontCodes.ContainsKey(font) != true)) {
                fontCodes.Add(font, codes);
            }
            else {
                fontCodes[font] = codes;
            }
            return codes;
        }
        
        public FontTable() {
        }
    }
}

// ncrunch: no coverage end
