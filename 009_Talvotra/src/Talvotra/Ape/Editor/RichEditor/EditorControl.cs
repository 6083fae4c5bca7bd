/*
 * An editor user control. It builds a File, Edit, View and Help menu bar, keeps a tab control of
 * EditorTab pages and tracks the active tab and its code box. Most menu clicks are turned into
 * synthetic KeyEventArgs and sent through EditorKeyDown to HandleEditorKeyDown, so menu items and
 * keyboard shortcuts share one path. Menu item enabled states are refreshed each time a top-level
 * menu paints. Tabs are opened with duplicate detection and closed through the tab's own consent,
 * and an empty tab is added back when the last one goes. File access and licensing come either
 * from local implementations or from the snapin service passed to the constructor. Static helpers
 * find the install root from the registry or the assembly location to launch the help file and an
 * external tool.
 */
using App.Popup;
using AboutUI;
using KeyRegistration;
using Common;

namespace Talvotra.Ape.Editor.RichEditor {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;
	using System.Runtime.CompilerServices;

	using System.Windows.Forms;
	using System.Diagnostics;
	using System.Drawing;
	using System.ComponentModel;
	using Microsoft.Win32;

	using Talvotra.Ape.Editor.Snapin;
	using Talvotra.Ape.Editor.Controls;
	using Talvotra.Ape.Editor.Zoo;


	public partial class EditorControl : UserControl, IMovingAutocompleteForm {
		public static readonly string VERSION_LINE = StringResources.VersionLine;
		/// <summary>
		/// Registry key path and value name read by GetRootPathFromRegistry; the two file names
		/// below are joined to the root directory by RunExternalTool and ShowHelp.
		/// </summary>
		static readonly string rootRegKeyPath = StringResources.RootRegKeyPath;
		static readonly string rootRegVar = StringResources.RootRegVar;
		static readonly string toolFileName = StringResources.ToolFileName;
		static readonly string helpFileName = StringResources.HelpFileName;

		/// <summary>
		/// A registry value wins. Otherwise the fallback takes the directory of the executing
		/// assembly's CodeBase, which is a URI, and drops its first six characters, the scheme
		/// prefix left in front, to get a plain directory path.
		/// </summary>
		public static string GetApeRootDir() {
			string res = "";

			if (GetRootPathFromRegistry(ref res)) return res;

			string pathExe = Assembly.GetExecutingAssembly().GetName().CodeBase;
			res = Path.GetDirectoryName(pathExe);
			res = res.Remove(0, 6);

			return res;
		}


		/// <summary>
		/// Registry.GetValue gives the supplied plain object when the value is absent and null when
		/// the key is absent; both fail the string cast and return false. Any exception is also
		/// swallowed as false, with path left untouched. A trailing backslash is trimmed, so
		/// "C:\Ape\" becomes "C:\Ape".
		/// </summary>
		public static bool GetRootPathFromRegistry(ref string path) {
			try {
				string s = Registry.GetValue(rootRegKeyPath, rootRegVar, new Object()) as string;

				if (s != null) {
					path = s.EndsWith(@"\") ? s.Substring(0, s.Length - 1) : s;

					return true;
				}
			} catch (Exception) { }

			return false;
		}




		TabControl tabs;
		MenuStrip menu;
		ToolStripMenuItem fileMenu;
		ToolStripMenuItem newFileMenu;
		ToolStripMenuItem loadFileMenu;
		ToolStripMenuItem reloadFileMenu;
		ToolStripMenuItem loadSelectedPathFileMenu;
		ToolStripSeparator fileSeparator1;
		ToolStripMenuItem saveFileMenu;
		ToolStripMenuItem saveAsFileMenu;
		ToolStripMenuItem autosaveOnCompileMenu;
		ToolStripSeparator fileSeparator2;
		ToolStripMenuItem closeFileMenu;
		ToolStripMenuItem closeAllFileMenu;
		ToolStripMenuItem clearAllFileMenu;
		ToolStripMenuItem editMenu;
		ToolStripMenuItem undoEditMenu;
		ToolStripMenuItem redoEditMenu;
		ToolStripMenuItem cutEditMenu;
		ToolStripMenuItem copyEditMenu;
		ToolStripMenuItem pasteEditMenu;
		ToolStripSeparator editSeparator1;
		ToolStripMenuItem selectAllEditMenu;
		ToolStripSeparator editSeparator2;
		ToolStripMenuItem findEditMenu;
		ToolStripMenuItem findNextEditMenu;
		ToolStripMenuItem findReplaceEditMenu;
		ToolStripMenuItem goToLineEditMenu;
		ToolStripMenuItem viewMenu;
		ToolStripMenuItem highlightMenuItem;
		ToolStripSeparator viewSeparator1;
		ToolStripMenuItem commentMenuItem;
		ToolStripMenuItem uncommentMenuItem;
		ToolStripSeparator viewSeparator2;
		ToolStripMenuItem checkSyntaxMenuItem;
		ToolStripMenuItem licensesItem;
		ToolStripSeparator viewSeparator4;
		ToolStripMenuItem compileMenuItem;
		ToolStripMenuItem helpMenu;
		ToolStripMenuItem helpMenuItem;
		ToolStripMenuItem licenseManagerItem;
		ToolStripSeparator helpSeparator;
		ToolStripMenuItem downloadMenuItem;
		ToolStripMenuItem aboutMenuItem;
		/// <summary>
		/// These four services are fixed in the constructor and never reassigned.
		/// </summary>
		readonly IFileSystemWorker fswork;
		readonly IRegistratorService regservice;
		readonly Zoo.IZooEngineWorker zooworker;
		readonly ISnapinService snapinService;
		/// <summary>
		/// Set by tabs_Selected and AddTab; it stays null while the selected page is not an
		/// EditorTab, and the paint handlers then skip their refresh.
		/// </summary>
		EditorTab activeTab;
		/// <summary>
		/// Subscriber list built by the OnEditorTabSelected accessors through Delegate.Combine and
		/// Delegate.Remove.
		/// </summary>
		EditorControl.EditorTabSelectedHandler tabSelectedHandlers;
		/// <summary>
		/// One-way latch: once MoveAutocompleteForm hits a NullReferenceException, every later call
		/// does nothing.
		/// </summary>
		bool isZooAutocompleteFormDisposed = false;

		public TabControl Tabs {
			get { return tabs; }
			set { tabs = value; }
		}

		/// <summary>
		/// Target text box of the Edit, comment and paint handlers; several of them cast it to
		/// TextBoxBase for clipboard and selection calls.
		/// </summary>
		EditorTextBox ActiveCodeBox { get; set; }


		public EditorControl(Size clientSize)
			: this(clientSize, null) {
		}

		/// <summary>
		/// With no service given, a SnapinService with the Server path type is created.
		/// </summary>
		public EditorControl(Size clientSize, ISnapinService snapinService) {
			if (snapinService == null) {
				this.snapinService = new SnapinService();
				((SnapinService)this.snapinService).PathType = Microsoft.Web.Management.Server.ConfigurationPathType.Server;
			}
			else
				this.snapinService = snapinService;

			// The local implementations are used only when no service was passed; a passed service
			// must also implement IFileSystemWorker and IRegistratorService, or these casts throw.
			this.fswork = snapinService == null ? new LocalFileSystemWorker() : (IFileSystemWorker)snapinService;
			this.regservice = snapinService == null ? new RegistratorService() : (IRegistratorService)snapinService;
			this.zooworker = this.snapinService == null ? new PythonInstallationLocator() : (Zoo.IZooEngineWorker)this.snapinService;

			InitializeControl(clientSize);
		}

		/// <summary>
		/// Creates only the menu items, so menu must already exist when this runs.
		/// ShortcutKeyDisplayString only shows text, so the keys are handled elsewhere. Highlight
		/// and autosave start checked, and the help menu reuses editMenu_Paint. When the file
		/// worker is not local, New, Load, Save As, Close All and Check Syntax are disabled for
		/// good.
		/// </summary>
		void InitializeComponent() {
			// MENU
			fileMenu = new ToolStripMenuItem();
			newFileMenu = new ToolStripMenuItem();
			loadFileMenu = new ToolStripMenuItem();
			reloadFileMenu = new ToolStripMenuItem();
			loadSelectedPathFileMenu = new ToolStripMenuItem();
			fileSeparator1 = new ToolStripSeparator();
			saveFileMenu = new ToolStripMenuItem();
			saveAsFileMenu = new ToolStripMenuItem();
			autosaveOnCompileMenu = new ToolStripMenuItem();
			fileSeparator2 = new ToolStripSeparator();
			closeFileMenu = new ToolStripMenuItem();
			closeAllFileMenu = new ToolStripMenuItem();
			clearAllFileMenu = new ToolStripMenuItem();
			editMenu = new ToolStripMenuItem();
			undoEditMenu = new ToolStripMenuItem();
			redoEditMenu = new ToolStripMenuItem();
			cutEditMenu = new ToolStripMenuItem();
			copyEditMenu = new ToolStripMenuItem();
			pasteEditMenu = new ToolStripMenuItem();
			editSeparator1 = new ToolStripSeparator();
			selectAllEditMenu = new ToolStripMenuItem();
			editSeparator2 = new ToolStripSeparator();
			findEditMenu = new ToolStripMenuItem();
			findNextEditMenu = new ToolStripMenuItem();
			findReplaceEditMenu = new ToolStripMenuItem();
			goToLineEditMenu = new ToolStripMenuItem();
			viewMenu = new ToolStripMenuItem();
			highlightMenuItem = new ToolStripMenuItem();
			viewSeparator1 = new ToolStripSeparator();
			commentMenuItem = new ToolStripMenuItem();
			uncommentMenuItem = new ToolStripMenuItem();
			viewSeparator2 = new ToolStripSeparator();
			checkSyntaxMenuItem = new ToolStripMenuItem();
			licensesItem = new ToolStripMenuItem();
			viewSeparator4 = new ToolStripSeparator();
			compileMenuItem = new ToolStripMenuItem();
			helpMenu = new ToolStripMenuItem();
			helpSeparator = new ToolStripSeparator();
			helpMenuItem = new ToolStripMenuItem();
			licenseManagerItem = new ToolStripMenuItem();
			downloadMenuItem = new ToolStripMenuItem();
			aboutMenuItem = new ToolStripMenuItem();

			this.menu.Items.AddRange(new ToolStripItem[] {
					this.fileMenu,
					this.editMenu,
					this.viewMenu,
					this.helpMenu});
			this.menu.Location = new System.Drawing.Point(0, 0);
			this.menu.Name = StringResources.EditorMenu;
			this.menu.Size = new System.Drawing.Size(200, 30);
			this.menu.Stretch = false;
			this.menu.TabIndex = 0;
			this.menu.Padding = Padding.Empty;
			this.menu.BackColor = System.Drawing.SystemColors.Control;
			// 
			// Menu - File
			// 
			this.fileMenu.Name = StringResources.FileMenu;
			this.fileMenu.Text = StringResources.File;
			this.fileMenu.Padding = Padding.Empty;
			this.fileMenu.Paint += fileMenu_Paint;
			this.fileMenu.DropDownItems.AddRange(new ToolStripItem[] {
					this.newFileMenu,
					this.loadFileMenu,
					this.loadSelectedPathFileMenu,
					this.reloadFileMenu,
					this.fileSeparator1,
					this.saveFileMenu,
					this.saveAsFileMenu,
					this.autosaveOnCompileMenu,
					this.fileSeparator2,
					this.closeFileMenu,
					this.closeAllFileMenu,
					this.clearAllFileMenu});

			this.newFileMenu.Name = StringResources.NewFileMenu;
			this.newFileMenu.ShortcutKeyDisplayString = StringResources.N_Ctrl;
			this.newFileMenu.Text = StringResources.New;
			this.newFileMenu.Click += new EventHandler(newFileMenu_Click);
			this.newFileMenu.Image = Resources.document_new;

			this.loadFileMenu.Name = StringResources.LoadFileMenu;
			this.loadFileMenu.ShortcutKeyDisplayString = StringResources.O_Ctrl;
			this.loadFileMenu.Text = StringResources.Load;
			this.loadFileMenu.Click += new EventHandler(loadFileMenu_Click);
			this.loadFileMenu.Image = Resources.document_open;

			this.reloadFileMenu.Name = StringResources.ReloadFileMenu;
			this.reloadFileMenu.ShortcutKeyDisplayString = StringResources.R_Ctrl;
			this.reloadFileMenu.Text = StringResources.Reload;
			this.reloadFileMenu.Click += new EventHandler(reloadFileMenu_Click);
			this.reloadFileMenu.Image = Resources.reload;

			this.loadSelectedPathFileMenu.Name = StringResources.LoadFileMenu;
			this.loadSelectedPathFileMenu.ShortcutKeyDisplayString = StringResources.O_ShiftCtrl;
			this.loadSelectedPathFileMenu.Text = StringResources.LoadSelectedPath;
			this.loadSelectedPathFileMenu.Click += new EventHandler(loadSelectedPathFileMenu_Click);
			this.loadSelectedPathFileMenu.Image = Resources.document_open_selected;

			this.saveFileMenu.Name = StringResources.SaveMenu;
			this.saveFileMenu.ShortcutKeyDisplayString = StringResources.S_Ctrl;
			this.saveFileMenu.Text = StringResources.Save;
			this.saveFileMenu.Click += new EventHandler(saveMenuItem_Click);
			this.saveFileMenu.Image = Resources.document_save;

			this.saveAsFileMenu.Name = StringResources.SaveAsFileMenu;
			this.saveAsFileMenu.ShortcutKeyDisplayString = StringResources.S_ShiftCtrl;
			this.saveAsFileMenu.Text = StringResources.SaveAs;
			this.saveAsFileMenu.Click += new EventHandler(saveAsFileMenu_Click);
			this.saveAsFileMenu.Image = Resources.document_save_as;

			this.autosaveOnCompileMenu.Name = StringResources.AutosaveOnCompileFileMenu;
			this.autosaveOnCompileMenu.Text = StringResources.AutosaveOnCompile;
			this.autosaveOnCompileMenu.Checked = true;
			this.autosaveOnCompileMenu.CheckState = CheckState.Checked;
			this.autosaveOnCompileMenu.Click += new EventHandler(autosaveOnCompileMenu_Click);

			this.closeFileMenu.Name = StringResources.CloseFileMenu;
			this.closeFileMenu.ShortcutKeyDisplayString = StringResources.W_Ctrl;
			this.closeFileMenu.Text = StringResources.Close;
			this.closeFileMenu.Click += new EventHandler(closeFileMenu_Click);
			this.closeFileMenu.Image = Resources.process_stop;

			this.closeAllFileMenu.Name = StringResources.CloseAllFileMenu;
			this.closeAllFileMenu.ShortcutKeyDisplayString = StringResources.Delete_ShiftCtrl;
			this.closeAllFileMenu.Text = StringResources.CloseAll;
			this.closeAllFileMenu.Click += new EventHandler(closeAllFileMenu_Click);
			this.closeAllFileMenu.Image = Resources.user_trash;

			this.clearAllFileMenu.ShortcutKeyDisplayString = StringResources.P_ShiftCtrl;
			this.clearAllFileMenu.Text = StringResources.ClearAll;
			this.clearAllFileMenu.Click += new EventHandler(clearAllFileMenu_Click);
			this.clearAllFileMenu.Image = Resources.broom;

			this.fileSeparator1.Name = StringResources.Separator;
			this.fileSeparator1.Size = new System.Drawing.Size(230, 6);

			this.fileSeparator2.Name = StringResources.Separator;
			this.fileSeparator2.Size = new System.Drawing.Size(230, 6);

			// 
			// Menu - Edit
			// 
			this.editMenu.Name = StringResources.EditMenu;
			this.editMenu.Text = StringResources.Edit;
			this.editMenu.Padding = Padding.Empty;
			this.editMenu.Paint += editMenu_Paint;
			this.editMenu.DropDownItems.AddRange(new ToolStripItem[] {
					this.undoEditMenu,
					this.redoEditMenu,
					this.cutEditMenu,
					this.copyEditMenu,
					this.pasteEditMenu,
					this.editSeparator1,
					this.selectAllEditMenu,
					this.editSeparator2,
					this.findEditMenu,
					this.findNextEditMenu,
					this.findReplaceEditMenu,
					this.goToLineEditMenu});

			this.undoEditMenu.Name = StringResources.UndoEditMenu;
			this.undoEditMenu.ShortcutKeyDisplayString = StringResources.Z_Ctrl;
			this.undoEditMenu.Text = StringResources.Undo;
			this.undoEditMenu.Click += new EventHandler(undoEditMenu_Click);
			this.undoEditMenu.Image = Resources.edit_undo;

			this.redoEditMenu.Name = StringResources.RedoEditMenu;
			this.redoEditMenu.ShortcutKeyDisplayString = StringResources.Y_Ctrl;
			this.redoEditMenu.Text = StringResources.Redo;
			this.redoEditMenu.Click += new EventHandler(redoEditMenu_Click);
			this.redoEditMenu.Image = Resources.edit_redo;

			this.cutEditMenu.Name = StringResources.CutEditMenu;
			this.cutEditMenu.ShortcutKeyDisplayString = StringResources.X_Ctrl;
			this.cutEditMenu.Text = StringResources.Cut;
			this.cutEditMenu.Click += new EventHandler(cutEditMenu_Click);
			this.cutEditMenu.Image = Resources.edit_cut;

			this.copyEditMenu.Name = StringResources.CopyEditMenu;
			this.copyEditMenu.ShortcutKeyDisplayString = StringResources.C_Ctrl;
			this.copyEditMenu.Text = StringResources.Copy;
			this.copyEditMenu.Click += new EventHandler(copyEditMenu_Click);
			this.copyEditMenu.Image = Resources.edit_copy;

			this.pasteEditMenu.Name = StringResources.PasteEditMenu;
			this.pasteEditMenu.ShortcutKeyDisplayString = StringResources.V_Ctrl;
			this.pasteEditMenu.Text = StringResources.Paste;
			this.pasteEditMenu.Click += new EventHandler(pasteEditMenu_Click);
			this.pasteEditMenu.Image = Resources.edit_paste;

			this.editSeparator1.Name = StringResources.Separator;

			this.selectAllEditMenu.Name = StringResources.SelectAllEditMenu;
			this.selectAllEditMenu.ShortcutKeyDisplayString = StringResources.L_ShiftCtrl;
			this.selectAllEditMenu.Text = StringResources.SelectAll;
			this.selectAllEditMenu.Click += new EventHandler(selectAllEditMenu_Click);
			this.selectAllEditMenu.Image = Resources.edit_select_all;

			this.editSeparator2.Name = StringResources.Separator;

			this.findEditMenu.Name = StringResources.FindEditMenu;
			this.findEditMenu.ShortcutKeyDisplayString = StringResources.F_Ctrl;
			this.findEditMenu.Text = StringResources.Find;
			this.findEditMenu.Click += new EventHandler(findEditMenu_Click);
			this.findEditMenu.Image = Resources.edit_find;

			this.findNextEditMenu.Name = StringResources.FindNextEditMenu;
			this.findNextEditMenu.ShortcutKeyDisplayString = StringResources.F3;
			this.findNextEditMenu.Text = StringResources.FindNext;
			this.findNextEditMenu.Click += new EventHandler(findNextEditMenu_Click);

			this.findReplaceEditMenu.Name = StringResources.ReplaceEditMenu;
			this.findReplaceEditMenu.ShortcutKeyDisplayString = StringResources.H_Ctrl;
			this.findReplaceEditMenu.Text = StringResources.Replace;
			this.findReplaceEditMenu.Click += new EventHandler(findReplaceEditMenu_Click);
			this.findReplaceEditMenu.Image = Resources.edit_find_replace;

			this.goToLineEditMenu.Name = StringResources.GoToLineEditMenu;
			this.goToLineEditMenu.ShortcutKeyDisplayString = StringResources.G_Ctrl;
			this.goToLineEditMenu.Text = StringResources.GoToLine;
			this.goToLineEditMenu.Click += new EventHandler(goToLineEditMenu_Click);
			this.goToLineEditMenu.Image = Resources.go_jump;

			// 
			// Menu - View
			// 
			this.viewMenu.Name = StringResources.ViewMenu;
			this.viewMenu.Text = StringResources.View;
			this.viewMenu.Padding = Padding.Empty;
			this.viewMenu.Paint += viewMenu_Paint;
			this.viewMenu.DropDownItems.AddRange(new ToolStripItem[] {
					this.highlightMenuItem,
					this.viewSeparator1,
					this.commentMenuItem,
					this.uncommentMenuItem,
					viewSeparator2,
					checkSyntaxMenuItem,
					licensesItem,
					viewSeparator4,
					compileMenuItem});

			this.highlightMenuItem.Name = StringResources.HighlightViewMenu;
			this.highlightMenuItem.ShortcutKeyDisplayString = StringResources.P_ShiftCtrl;
			this.highlightMenuItem.Text = StringResources.Highlight;
			this.highlightMenuItem.Checked = true;
			this.highlightMenuItem.CheckState = CheckState.Checked;
			this.highlightMenuItem.Click += new EventHandler(highlightMenuItem_Click);
			this.highlightMenuItem.CheckStateChanged += new EventHandler(highlightMenuItem_CheckStateChanged);

			this.commentMenuItem.Name = StringResources.CommentViewMenu;
			this.commentMenuItem.ShortcutKeyDisplayString = StringResources.Slash_ShiftCtrl;
			this.commentMenuItem.Text = StringResources.Comment;
			this.commentMenuItem.Click += new EventHandler(commentMenuItem_Click);
			this.commentMenuItem.Image = Resources.comment;

			this.uncommentMenuItem.Name = StringResources.UncommentViewMenu;
			this.uncommentMenuItem.ShortcutKeyDisplayString = StringResources.Backslash_ShiftCtrl;
			this.uncommentMenuItem.Text = StringResources.Uncomment;
			this.uncommentMenuItem.Click += new EventHandler(uncommentMenuItem_Click);
			this.uncommentMenuItem.Image = Resources.uncomment;

			this.checkSyntaxMenuItem.Name = StringResources.CheckSyntaxViewMenu;
			this.checkSyntaxMenuItem.ShortcutKeyDisplayString = StringResources.F4;
			this.checkSyntaxMenuItem.Text = StringResources.CheckSyntax;
			this.checkSyntaxMenuItem.Click += new EventHandler(checkSyntaxMenuItem_Click);
			this.checkSyntaxMenuItem.Image = Resources.rewriterule_tester;

			this.licensesItem.Name = StringResources.LicensesItem;
			this.licensesItem.ShortcutKeyDisplayString = StringResources.LicensesShortcut;
			this.licensesItem.Text = StringResources.Licenses;
			this.licensesItem.Click += new EventHandler(licenseItem_Click);
			this.licensesItem.Image = Resources.key__plus;

			this.compileMenuItem.ShortcutKeyDisplayString = StringResources.F9;
			this.compileMenuItem.Text = StringResources.Compile;
			this.compileMenuItem.Click += new EventHandler(compileMenuItem_Click);

			// 
			// Menu - Help
			// 
			this.helpMenu.Text = StringResources.Help;
			this.helpMenu.Padding = Padding.Empty;
			this.helpMenu.Paint += editMenu_Paint;
			this.helpMenu.DropDownItems.AddRange(new ToolStripItem[] {
					this.helpMenuItem,
					this.helpSeparator,
					this.licenseManagerItem,
					this.downloadMenuItem,
					this.aboutMenuItem});

			this.helpMenuItem.Text = StringResources.HelpContents;
			this.helpMenuItem.Click += new EventHandler(helpMenuItem_Click);

			this.licenseManagerItem.Name = StringResources.LicenseManagerItem;
			this.licenseManagerItem.Text = StringResources.LicenseManager;
			this.licenseManagerItem.Click += new EventHandler(launchLicensesItem_Click);

			this.downloadMenuItem.Name = StringResources.DownloadMenuItem;
			this.downloadMenuItem.Text = StringResources.Download;
			this.downloadMenuItem.Click += new EventHandler(downloadMenuItem_Click);

			this.aboutMenuItem.Name = StringResources.AboutMenuItem;
			this.aboutMenuItem.Text = StringResources.About;
			this.aboutMenuItem.Click += new EventHandler(aboutMenuItem_Click);

			if (!fswork.IsLocal) {
				newFileMenu.Enabled = false;
				loadFileMenu.Enabled = false;
				saveAsFileMenu.Enabled = false;
				closeAllFileMenu.Enabled = false;
				checkSyntaxMenuItem.Enabled = false;
			}
		}

		/// <summary>
		/// Runs on every repaint of the File menu. Load Selected Path needs a filename recognised
		/// under the cursor, and Clear All needs a selected log filename. With no active tab only
		/// Load Selected Path is changed; the other items keep their last state.
		/// </summary>
		void fileMenu_Paint(object sender, PaintEventArgs p) {

			if (activeTab != null) {

				loadSelectedPathFileMenu.Enabled = activeTab.CheckSelectedFilename(false) != null;
				// The Save entry is enabled while the active box has unsaved changes.
				saveFileMenu.Enabled = !ActiveCodeBox.IsTextSaved;
				clearAllFileMenu.Enabled = activeTab.GetSelectedLogFilename() != null;
			}
			else {
				loadSelectedPathFileMenu.Enabled = false;
			}
		}

		/// <summary>
		/// Also attached to the Help menu. Cut and Copy need a non-empty selection, Paste needs
		/// text on the clipboard, and Select All needs any text. With no active tab nothing is
		/// changed.
		/// </summary>
		void editMenu_Paint(object sender, PaintEventArgs p) {
			if (activeTab != null) {
				undoEditMenu.Enabled = ActiveCodeBox.CanUndo;
				redoEditMenu.Enabled = ActiveCodeBox.CanRedo;
				cutEditMenu.Enabled = ((ActiveCodeBox as TextBoxBase).SelectedText.Length > 0);
				copyEditMenu.Enabled = ((ActiveCodeBox as TextBoxBase).SelectedText.Length > 0);
				pasteEditMenu.Enabled = Clipboard.ContainsText();
				selectAllEditMenu.Enabled = ((ActiveCodeBox as TextBoxBase).TextLength > 0);
			}
		}

		/// <summary>
		/// Check Syntax follows the current line only when that line is non-empty. For example, "
		/// " + FormBarTitle + "..." enables it because the line is trimmed and compared ignoring
		/// case, while an empty line leaves the previous state.
		/// </summary>
		void viewMenu_Paint(object sender, PaintEventArgs p) {
			if (fswork.IsLocal && ActiveCodeBox != null) {
				string lineText = ActiveCodeBox.GetCurrentLineText();
				if (!string.IsNullOrEmpty(lineText))
					checkSyntaxMenuItem.Enabled = lineText.Trim().StartsWith(StringResources.FormBarTitle, StringComparison.OrdinalIgnoreCase);
			}
			// Compile is offered only for an HtaccessEditorTextBox that is not also an
			// HttpdConfEditorTextBox.
			compileMenuItem.Enabled = ActiveCodeBox != null && (ActiveCodeBox is HtaccessEditorTextBox && !(ActiveCodeBox is HttpdConfEditorTextBox));
		}



		/// <summary>
		/// This and the other forwarding handlers build the same key combination the keyboard would
		/// send, so both routes end in HandleEditorKeyDown.
		/// </summary>
		void newFileMenu_Click(object sender, EventArgs a) {
			EditorKeyDown(new KeyEventArgs(Keys.Control | Keys.N));
		}

		void loadFileMenu_Click(object sender, EventArgs a) {
			EditorKeyDown(new KeyEventArgs(Keys.Control | Keys.O));
		}

		void loadSelectedPathFileMenu_Click(object sender, EventArgs a) {
			EditorKeyDown(new KeyEventArgs(Keys.Shift | Keys.Control | Keys.O));
		}

		void reloadFileMenu_Click(object sender, EventArgs a) {
			EditorKeyDown(new KeyEventArgs(Keys.Control | Keys.R));
		}

		void saveMenuItem_Click(object sender, EventArgs a) {
			EditorKeyDown(new KeyEventArgs(Keys.Control | Keys.S));
		}

		void saveAsFileMenu_Click(object sender, EventArgs a) {
			EditorKeyDown(new KeyEventArgs(Keys.Shift | Keys.Control | Keys.S));
		}

		/// <summary>
		/// Flips the check state and copies it into the current tab only; tabs opened later are not
		/// touched here.
		/// </summary>
		void autosaveOnCompileMenu_Click(object sender, EventArgs a) {
			autosaveOnCompileMenu.CheckState = autosaveOnCompileMenu.CheckState != CheckState.Unchecked ? CheckState.Unchecked : CheckState.Checked;
			if (activeTab != null) {
				activeTab.makeFileHidden = (CheckState.Checked == autosaveOnCompileMenu.CheckState);
			}
		}

		void closeFileMenu_Click(object sender, EventArgs a) {
			EditorKeyDown(new KeyEventArgs(Keys.Control | Keys.W));
		}

		void clearAllFileMenu_Click(object sender, EventArgs a) {
			EditorKeyDown(new KeyEventArgs(Keys.Shift | Keys.Control | Keys.L));
		}

		void closeAllFileMenu_Click(object sender, EventArgs a) {
			EditorKeyDown(new KeyEventArgs(Keys.Control | Keys.Shift | Keys.Delete));
		}

		/// <summary>
		/// Undo, redo and the clipboard commands act on the code box directly rather than going
		/// through the key path.
		/// </summary>
		void undoEditMenu_Click(object a, EventArgs p) {
			ActiveCodeBox.Undo();
		}

		void redoEditMenu_Click(object a, EventArgs p) {
			ActiveCodeBox.Redo();
		}

		void cutEditMenu_Click(object a, EventArgs p) {
			(ActiveCodeBox as TextBoxBase).Cut();
		}

		void copyEditMenu_Click(object a, EventArgs p) {
			(ActiveCodeBox as TextBoxBase).Copy();
		}

		void pasteEditMenu_Click(object a, EventArgs p) {
			(ActiveCodeBox as TextBoxBase).Paste();
		}

		void selectAllEditMenu_Click(object a, EventArgs p) {
			(ActiveCodeBox as TextBoxBase).SelectAll();
		}

		void findEditMenu_Click(object a, EventArgs p) {
			EditorKeyDown(new KeyEventArgs(Keys.Control | Keys.F));
		}

		void findNextEditMenu_Click(object a, EventArgs p) {
			EditorKeyDown(new KeyEventArgs(Keys.F3));
		}

		void findReplaceEditMenu_Click(object a, EventArgs p) {
			EditorKeyDown(new KeyEventArgs(Keys.Control | Keys.H));
		}

		void goToLineEditMenu_Click(object a, EventArgs p) {
			EditorKeyDown(new KeyEventArgs(Keys.Control | Keys.G));
		}

		/// <summary>
		/// Public so it can be wired outside this class; it only forwards to ToggleHighlighting.
		/// </summary>
		public void highlightMenuItem_Click(Object sender, EventArgs e) {
			ToggleHighlighting(sender, e);
		}

		void highlightMenuItem_CheckStateChanged(Object sender, EventArgs e) {
		}


		void commentMenuItem_Click(Object sender, EventArgs e) {
			ActiveCodeBox.CommentSelection();
		}

		void uncommentMenuItem_Click(Object sender, EventArgs e) {
			ActiveCodeBox.UncommentSelection();
		}

		void checkSyntaxMenuItem_Click(Object sender, EventArgs e) {
			EditorKeyDown(new KeyEventArgs(Keys.F4));
		}

		void licenseItem_Click(Object sender, EventArgs e) {
			EditorKeyDown(new KeyEventArgs(Keys.Shift | Keys.Control | Keys.P));
		}

		void compileMenuItem_Click(Object sender, EventArgs e) {
			EditorKeyDown(new KeyEventArgs(Keys.F9));
		}

		void helpMenuItem_Click(Object sender, EventArgs e) {
			ShowHelp();
		}

		void launchLicensesItem_Click(Object sender, EventArgs e) {
			// The license manager works only at the Server configuration path type; any other type
			// gets a warning and returns.
			if (snapinService.GetPathType() != (int)Microsoft.Web.Management.Server.ConfigurationPathType.Server) {
				MessageBox.Show(StringResources.NoLicensesForConfigurationMessage, StringResources.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			try {
				SiteLicenseForm manager = new SiteLicenseForm(regservice);
				manager.ShowDialog();
			}
			catch (Exception ex) {
				// Failures while building or showing the license form are reported here rather
				// than propagated.
				MessageBox.Show(ex.Message, StringResources.FailedToOpenLicenceManagerTile, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		void downloadMenuItem_Click(Object sender, EventArgs e) {
			FormCheckUpdates dialog = new FormCheckUpdates();
			dialog.ShowDialog();
		}

		void aboutMenuItem_Click(Object sender, EventArgs e) {
			FormAbout about = new FormAbout(regservice);
			about.ShowDialog();
		}

		/// <summary>
		/// A Selected action that lands on a non-EditorTab page, such as a zoo tab, leaves
		/// activeTab null without activating anything; every other action clears it.
		/// </summary>
		void tabs_Selected(object sender, TabControlEventArgs p) {
			if (TabControlAction.Selected == p.Action) {
				activeTab = p.TabPage as EditorTab;
				if (activeTab != null) {
					ActivateTab(activeTab);
					return;
				}
			}
			else {
				activeTab = null;
			}
		}

		//
		// Current shortcut
		//	
		void EditorKeyDown(KeyEventArgs e) {
			// Passes the control itself as the sender, so handlers cannot tell a menu click from a
			// real key press.
			Editor_KeyDown(this, e);
		}

		public void Editor_KeyDown(Object sender, KeyEventArgs e) {
			HandleEditorKeyDown(sender, e);
		}

		/// <summary>
		/// Starts the help file by its path alone, letting its file association open it. A missing
		/// file or any exception ends silently.
		/// </summary>
		static void ShowHelp() {
			try {
				string path = GetApeRootDir();
				path = Path.Combine(path, helpFileName);
				if (File.Exists(path)) {
					Process process = new Process();
					process.StartInfo.FileName = path;
					process.Start();
				}
			}
			catch (Exception) {
			}
		}

		static void RunExternalTool(string filename) {
			try {
				string path = GetApeRootDir();
				path = Path.Combine(path, toolFileName);
				if (File.Exists(path)) {
					Process process = new Process();
					process.StartInfo.FileName = path;
					// The file name is wrapped in quotes so a path with spaces reaches the tool as
					// one argument.
					process.StartInfo.Arguments = StringResources.Quote + filename + StringResources.Quote;
					process.Start();
				}
			}
			catch (Exception) {
				// A missing tool is skipped silently; only exceptions raise this message.
				MessageBox.Show(StringResources.FailedToRunTool, StringResources.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Returns null when no tab is selected, the page is not an EditorTab, or the tab has no
		/// filename yet.
		/// </summary>
		string SelectedTabDirectory() {
			if (tabs.SelectedTab != null) {
				EditorTab selectedEditor = tabs.SelectedTab as EditorTab;

				if (selectedEditor != null && !String.IsNullOrEmpty(selectedEditor.Filename)) {
					return Path.GetDirectoryName(selectedEditor.Filename);
				}
			}
			return null;
		}

		public void AddTabs(ICollection<string> filenames) {

			// An empty collection still opens one blank tab, so the control never starts with no
			// pages.
			if (filenames.Count > 0) {
				foreach (string filename in filenames) {
					AddTab(filename, null);
				}
			}
			else {
				AddTab(null, null);
			}
		}

		public void AddTab(string filename, string virtualPath) {
			AddTab(filename, virtualPath, true, null);
		}

		public void AddTab(string filename, string virtualPath, List<string> bindings) {
			AddTab(filename, virtualPath, true, bindings);
		}

		/// <summary>
		/// Reuses an open tab for the same file and returns it instead of creating a copy. With
		/// setActive false a new tab is added without switching to it.
		/// </summary>
		public IGotoLiner AddTab(string filename, string virtualPath, bool setActive, List<string> bindings) {
			string tabName = null;
			EditorTab editor;

			int index = IsTabAlreadyOpen(filename);
			if (index < 0) {
				editor = new EditorTab(this, filename, virtualPath, fswork, bindings);
				tabs.TabPages.Add(editor);

				if (setActive) {
					if (editor != tabs.SelectedTab) {
						// The new page was appended, so it sits at the last index.
						tabs.SelectedIndex = tabs.TabPages.Count - 1;
					}
					// Adding the first page selects it without raising Selected, and so does
					// selecting a page before the window has a handle, so the tab is activated
					// here directly.
					if (editor != activeTab) {
						activeTab = editor;
						ActivateTab(editor);
					}
				}

				if (!string.IsNullOrEmpty(tabName)) editor.InitialDir = tabName;

			}
			else {
				// For an already open file, virtualPath and bindings are ignored; SelectTab leaves
				// activation to the Selected event.
				editor = (EditorTab)tabs.TabPages[index];
				if (setActive) {
					tabs.SelectTab(index);
				}
			}
			return editor;
		}


		/// <summary>
		/// Zoo tabs are not checked for duplicates and carry no filename, so IsTabAlreadyOpen never
		/// matches them.
		/// </summary>
		public void addZooTab(string physPath, string virtualPath, bool setActive) {
			PythonTabPage2 zooTab = new PythonTabPage2(zooworker);
			tabs.TabPages.Add(zooTab);
			if (setActive) {
				tabs.SelectTab(zooTab);
			}
		}

		/// <summary>
		/// Matches the full filename with a case-insensitive ordinal compare. Untitled tabs and
		/// non-EditorTab pages are never matched, and a null or empty name gives -1 at once.
		/// </summary>
		int IsTabAlreadyOpen(string filename) {
			if (!String.IsNullOrEmpty(filename)) {
				for (int tci = 0; tci < tabs.TabCount; tci++) {
					EditorTab EditorTabPage = tabs.TabPages[tci] as EditorTab;
					if (EditorTabPage != null &&
						!String.IsNullOrEmpty(EditorTabPage.Filename) &&
						EditorTabPage.Filename.Equals(filename, StringComparison.OrdinalIgnoreCase)) {
						return tci;
					}
				}
			}

			return -1;
		}

		bool TryCloseTab(EditorTab EditorTabPage, bool onAppExit) {
			// The tab decides whether it may close; the page is removed only when it agrees.
			if (EditorTabPage.TryClose(onAppExit)) {
				CloseTabPage(EditorTabPage);

				return true;
			}
			return false;
		}

		void CloseTabPage(TabPage tabPage) {
			// Mono's TabControl moves the focus off a removed page through its stale selected
			// index, so the focus is taken to the tab control first; and when pages follow the
			// removed one it shows none of them, so the next page is selected first.
			tabs.Focus();
			// Example: with three tabs and index 1 selected, index 2 is selected before page 1
			// goes. When the last page is selected, nothing moves.
			if (tabs.SelectedIndex < tabs.TabCount - 1) tabs.SelectedIndex++;
			tabs.TabPages.Remove(tabPage);
			// Removing a page from the collection does not dispose it, so it is disposed here.
			tabPage.Dispose();
			// Keeps at least one tab open by adding a blank one.
			if (tabs.TabPages.Count == 0) {
				AddTab(null, null);
			}
		}

		static void DeleteFile(string filename) {
			try {
				File.Delete(filename);
			}
			catch (Exception E) {
				// Errors are shown to the user instead of thrown, so callers continue either way.
				MessageBox.Show(String.Format(StringResources.CanNotDeleteFile, filename, E.Message), StringResources.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		public bool TryClose(bool onAppExit) {
			return TryCloseTabs(onAppExit);
		}

		public event EditorTabSelectedHandler OnEditorTabSelected {
			// The accessors are synchronized on the instance, so concurrent subscribe and
			// unsubscribe calls do not lose each other's changes.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { tabSelectedHandlers = (EditorControl.EditorTabSelectedHandler)Delegate.Combine(tabSelectedHandlers, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { tabSelectedHandlers = (EditorControl.EditorTabSelectedHandler)Delegate.Remove(tabSelectedHandlers, value); }
		}

		void tabs_Selected_(object sender, TabControlEventArgs p) {
			EditorTab tab = p.TabPage as EditorTab;

			// Only EditorTabs with a filename raise the event; untitled and zoo tabs are skipped.
			if (tab != null && !String.IsNullOrEmpty(tab.Filename) && tabSelectedHandlers != null) {
				tabSelectedHandlers(this, tab.Filename);
			}
		}

		public void ShowToolTip(string tip, Color color, int timeInterval) {
			ShowActiveTabToolTip(tip, color, timeInterval);
		}

		public void HideLicenseManagerMenuItem() {
			licenseManagerItem.Enabled = false;
		}


		void OpenVirtualDir(EditorTab EditorTabPage, string filename) {
			try {
				// Creates the file or truncates it to empty; on failure the error is shown and no
				// info panel appears.
				using (StreamWriter writer = new StreamWriter(filename)) { writer.Write(""); }
			}
			catch (Exception Err) {
				MessageBox.Show(Err.Message, StringResources.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			EditorTabPage.showInfoPanel(String.Format(StringResources.NeedNotSaveTitle, filename), EInfoType.INFO);
		}

		void AttachCompileMenuItem() {
			EditorTab selectedTab = tabs.SelectedTab as EditorTab;

			if (selectedTab != null) {
				// Non-EditorTab pages get no compile item.
				selectedTab.AttachMenuItem(compileMenuItem);
			}
		}

		internal void ShowAutocompleteMenu() {
			// A non-null Tag marks autocomplete mode, and HideAutocompleteMenu clears it and
			// restores the Compile caption.
			compileMenuItem.Tag = new object();
			compileMenuItem.Text = StringResources.AutocompleteMenu;
		}

		internal void HideAutocompleteMenu() {
			compileMenuItem.Tag = null;
			compileMenuItem.Text = StringResources.Compile;
		}

		public void MoveAutocompleteForm() {
			if (!isZooAutocompleteFormDisposed) {

				try {

					(Tabs.SelectedTab as EditorTab).MoveAutocompleteForm();

				}
				catch (NullReferenceException) {

					// Any null along the chain, including no selected tab or a non-EditorTab page,
					// sets the latch permanently.
					isZooAutocompleteFormDisposed = true;
				}

			}
		}

		/// <summary>
		/// Signature of OnEditorTabSelected subscribers, which receive the selected tab's filename.
		/// </summary>
		public delegate void EditorTabSelectedHandler(object sender, string filename);
	}
}
