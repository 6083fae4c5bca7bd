/*
 * Lays out a menu above a tab control of editor tabs and sends keyboard commands to the selected
 * tab or to ActiveCodeBox, the text box of the last activated tab. ActivateTab moves that field
 * and its key handler to a new tab, and closing clears it once no page is left. Commands that work
 * on files on disk (open, save as, external tool) run only when fswork.IsLocal. Debugger tabs are
 * plain pages, added and selected or removed beside the editor tabs.
 */
namespace Talvotra.Ape.Editor.RichEditor {
	using System;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;
	using Talvotra.Ape.Editor.Controls;

	/// <summary>
	/// The other half of EditorControl: layout, tab activation, the command dispatcher behind the
	/// menus and shortcuts, closing, and the debugger tab.
	/// </summary>
	public partial class EditorControl {

		void InitializeControl(Size clientSize) {
			tabs = new TabControl();
			menu = new MenuStrip();
			SuspendLayout();
			Size = clientSize;
			InitializeComponent();
			menu.Dock = DockStyle.Top;
			tabs.Dock = DockStyle.Fill;
			// Both handlers run on every selection, tabs_Selected first, in the order they were
			// added.
			tabs.Selected += new TabControlEventHandler(tabs_Selected);
			tabs.Selected += new TabControlEventHandler(tabs_Selected_);
			// The Fill control is added before the Top menu because WinForms docks from the end of
			// Controls. The menu takes its strip first and the tabs fill the rest.
			Controls.Add(tabs);
			Controls.Add(menu);
			ResumeLayout(false);
		}

		void ActivateTab(EditorTab tab) {
			ActiveCodeBox = tab.TextBox;
			// Removing first keeps the handler attached only once when the same box is activated
			// again; removing one that is not attached does nothing.
			ActiveCodeBox.KeyDown -= new KeyEventHandler(Editor_KeyDown);
			ActiveCodeBox.KeyDown += new KeyEventHandler(Editor_KeyDown);
			// Both menu check marks are reloaded from the newly active tab, so they show its
			// settings rather than the previous tab's.
			autosaveOnCompileMenu.Checked = tab.makeFileHidden;
			highlightMenuItem.Checked = ActiveCodeBox.EnableHighlighting;
		}

		void HandleEditorKeyDown(object sender, KeyEventArgs e) {
			EditorTab tab = tabs.SelectedTab as EditorTab;
			bool handled = true;
			// KeyData holds the key with all its modifiers, so each case needs the exact
			// combination: Ctrl+Shift+N does not match Ctrl+N.
			switch (e.KeyData) {
				case Keys.Control | Keys.N:
					AddTab(null, null);
					break;
				case Keys.Control | Keys.O:
					if (fswork.IsLocal) {
						using (OpenFileDialog dialog = new OpenFileDialog()) {
							string dir = SelectedTabDirectory();
							if (dir != null) dialog.InitialDirectory = dir;
							if (dialog.ShowDialog() == DialogResult.OK) AddTab(dialog.FileName, null);
						}
					}
					break;
				case Keys.Control | Keys.Shift | Keys.O:
					if (tab != null) {
						string path = tab.CheckSelectedFilename(true);
						if (path != null) {
							// A selected name with no file on disk is first handed to
							// OpenVirtualDir, and a tab is added for it either way.
							if (!File.Exists(path)) OpenVirtualDir(tab, path);
							AddTab(path, null);
						}
					}
					break;
				case Keys.Control | Keys.R:
					if (tab != null) tab.Reload();
					break;
				case Keys.Control | Keys.S:
					if (tab != null) tab.saveToFile(false);
					break;
				case Keys.Control | Keys.Shift | Keys.S:
					if (tab != null && fswork.IsLocal) tab.saveToFile(true);
					break;
				case Keys.Control | Keys.W:
					if (tab != null) TryCloseTab(tab, false);
					break;
				case Keys.Control | Keys.Shift | Keys.Delete:
					// Sticked tabs survive, so a new empty tab appears only when closing left no
					// page at all.
					if (TryCloseTabs(false) && tabs.TabPages.Count == 0) AddTab(null, null);
					break;
				case Keys.Control | Keys.Shift | Keys.L:
					if (tab != null) {
						string log = tab.GetSelectedLogFilename();
						if (log != null) DeleteFile(log);
					}
					break;
				case Keys.Control | Keys.Z:
					if (ActiveCodeBox != null) ActiveCodeBox.Undo();
					break;
				case Keys.Control | Keys.Y:
					if (ActiveCodeBox != null) ActiveCodeBox.Redo();
					break;
				case Keys.Control | Keys.Shift | Keys.OemQuestion:
					if (ActiveCodeBox != null) ActiveCodeBox.CommentSelection();
					break;
				case Keys.Control | Keys.Shift | Keys.OemPipe:
					if (ActiveCodeBox != null) ActiveCodeBox.UncommentSelection();
					break;
				case Keys.Control | Keys.F:
					if (tab != null) tab.showFindPanel();
					break;
				case Keys.F3:
					if (tab != null) tab.doFindNext();
					break;
				case Keys.Shift | Keys.F3:
					if (tab != null) tab.doFindPrev();
					break;
				case Keys.Control | Keys.H:
					if (tab != null) tab.showReplacePanel();
					break;
				case Keys.Control | Keys.G:
					if (tab != null) tab.showGotoPanel();
					break;
				case Keys.Escape:
					if (tab != null) tab.EscapeKey();
					break;
				case Keys.F4:
					if (tab != null && fswork.IsLocal && tab.Filename != null) RunExternalTool(tab.Filename);
					break;
				case Keys.F9:
					AttachCompileMenuItem();
					break;
				case Keys.Control | Keys.Shift | Keys.P:
					if (ActiveCodeBox != null) {
						using (PasswdForm form = new PasswdForm(ActiveCodeBox)) {
							if (form.ShowDialog() == DialogResult.OK) ActiveCodeBox.SelectedText = form.PasswdLine;
						}
					}
					break;
				default:
					// Unlisted keys stay unhandled and reach the text box. Listed ones are
					// swallowed even when their action was skipped, such as Ctrl+S with no tab.
					handled = false;
					break;
			}
			if (handled) e.Handled = true;
		}

		/// <summary>
		/// Closes every editor tab, asking about unsaved text; off app exit a sticked tab stays.
		/// Returns false as soon as one tab refuses.
		/// </summary>
		bool TryCloseTabs(bool onAppExit) {
			// Walks from the last page because RemoveAt shifts the indices of later pages.
			for (int i = tabs.TabPages.Count - 1; i >= 0; i--) {
				IBaseEditorTab tab = tabs.TabPages[i] as IBaseEditorTab;
				if (tab == null || (!onAppExit && tab.IsSticked)) continue;
				// Tabs closed before a refusal stay closed; the caller only learns that not all of
				// them were.
				if (!tab.TryClose(false)) return false;
				// The page is taken before RemoveAt so it can still be disposed after it leaves
				// the collection.
				TabPage closed = tabs.TabPages[i];
				tabs.Focus();
				tabs.TabPages.RemoveAt(i);
				closed.Dispose();
			}
			if (tabs.TabPages.Count == 0) {
				activeTab = null;
				ActiveCodeBox = null;
			}
			return true;
		}

		void ShowActiveTabToolTip(string tip, Color color, int timeInterval) {
			if (ActiveCodeBox != null) ActiveCodeBox.ShowToolTip(tip, color, timeInterval);
		}

		void ToggleHighlighting(object sender, EventArgs e) {
			if (ActiveCodeBox != null) {
				ActiveCodeBox.EnableHighlighting = !ActiveCodeBox.EnableHighlighting;
				highlightMenuItem.Checked = ActiveCodeBox.EnableHighlighting;
			}
		}

		public void ShowInfoPanel(EInfoType infoType, string message) {
			EditorTab tab = tabs.SelectedTab as EditorTab;
			// When no page is selected, or the selected page is not an EditorTab, the message is
			// dropped.
			if (tab != null) tab.showInfoPanel(message, infoType);
		}

		internal DebuggerTab OpenDebuggerTab(string url, EditorTab parentTab) {
			DebuggerTab tab = new DebuggerTab(url, parentTab);
			tabs.TabPages.Add(tab);
			// Selecting the new page raises Selected, so both selection handlers run for it.
			tabs.SelectTab(tab);
			return tab;
		}

		internal void CloseDebuggerTab() {
			for (int i = tabs.TabPages.Count - 1; i >= 0; i--) {
				if (tabs.TabPages[i] is DebuggerTab) tabs.TabPages.RemoveAt(i);
			}
		}

		internal void ApeDebuggerStarted(DebuggerTab tab) {
			ShowAutocompleteMenu();
		}

		internal void ApeDebuggerStopped() {
			HideAutocompleteMenu();
		}
	}
}
