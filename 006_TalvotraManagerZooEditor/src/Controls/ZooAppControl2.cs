/*
 * Edits one ZooApp in a dialog. Init copies the app's name, path, engine, environment variables
 * and IDE command into the controls. GetZooApp writes the path and the valid rows back into that
 * same app object and returns it. Changing the engine or the IDE text first writes the rows back
 * into the app, lets the app recompute its variables, and then reloads the list. Apply checks the
 * engine and path, then closes the parent form with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Talvotra.Zoo.Helper;
using Talvotra.Manager.ZooEditor.Forms;

namespace Talvotra.Manager.ZooEditor.Controls
{
	public partial class ZooAppControl2 : UserControl
	{
		public ZooAppControl2()
		{
			InitializeComponent();

			labelName.Font = new Font(labelName.Font, FontStyle.Bold);
		}


		/// <summary>
		/// Must run before the control is used, since every handler reads _app and _serverApi. An
		/// empty path is shown as "*".
		/// </summary>
		public void Init(IServerAPI serverApi, string path, ZooApp app)
		{
			_serverApi = serverApi;
			_path = path;
			_app = app;

			labelName.Text = app.Name;
			textBoxPath.Text = app.PathAsString();
			if (string.IsNullOrEmpty(textBoxPath.Text)) {
				textBoxPath.Text = "*";
			}
			SetEngineButtonText();
			ShowEnvs(_app.Envs);
			UpdateEnvButtons();

			// Assigning a different text here raises ideCmd_TextChanged, which already writes the
			// rows back and reloads the list during Init.
			ideCmd.Text = _app.GetIde();
		}

		/// <summary>
		/// Changes and returns the same _app instance rather than a copy. Rows that are not
		/// ZooEnvListViewItem, have a null Env or fail IsValid are dropped, so Envs can end up
		/// shorter than the list.
		/// </summary>
		public ZooApp GetZooApp()
		{
			_app.SetPath(textBoxPath.Text);
			var envsList = new List<ZooEnv>();
			foreach (var item in listViewEnvs.Items) {
				var zli = item as ZooEnvListViewItem;
				if (zli != null) {
					var env = zli.Env;
					if (env != null && env.IsValid()) {
						envsList.Add(env);
					}
				}
			}
			_app.Envs = envsList.ToArray();
			return _app;
		}

		/// <summary>
		/// Reports only the first failure, with one message box. The engine is checked on the app,
		/// and the path on the text box.
		/// </summary>
		private bool AppIsValid()
		{
			if (String.IsNullOrEmpty(_app.EngineName)) {
				MessageBox.Show(
					"Please select application engine",
					"Empty engine",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error
				);
				return false;
			}
			if (String.IsNullOrEmpty(textBoxPath.Text)) {
				MessageBox.Show(
					"Please set application path (usually '*')",
					"Empty path",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error
				);
				return false;
			}
			return true;
		}

		private void buttonRename_Click(object sender, EventArgs e)
		{
			string name = EditCommandForm.Show("New application name", "Rename application", _app.Name);
			if (!String.IsNullOrEmpty(name)) {
				_app.Name = name;
				labelName.Text = name;
			}
		}


		/////////////////////////////////////////////////////////////////////
		/// Engines selection
		///
		private void SetEngineButtonText()
		{
			if (String.IsNullOrEmpty(_app.EngineName)) {
				buttonSelectEngine.Text = "Select enegine";
			} else {
				buttonSelectEngine.Text = _app.EngineName;
			}
		}

		private void buttonSelectEngine_Click(object sender, EventArgs e)
		{
			var esc = new EngineSelectControl();
			esc.Dock = DockStyle.Fill;
			// The engines offered come from the server for the path given to Init.
			esc.Init(_serverApi.GetEnabledEnginesForPath(_path), _app.EngineName);
			var form = new Form();
			form.ShowInTaskbar = false;
			form.Font = this.Font;
			form.Text = "Select Zoo Engine";
			form.MinimumSize = new Size(450, 650);
			form.CancelButton = esc.buttonCancel;
			form.AcceptButton = esc.buttonOk;
			form.StartPosition = FormStartPosition.CenterParent;
			form.Controls.Add(esc);
			form.Icon = Properties.Resources.zoo;
			// Only OK with a non-null selection changes the engine; Cancel or no selection leaves
			// the app as it was.
			var result = form.ShowDialog();
			if (result == DialogResult.OK) {
				var engine = esc.GetSelectedEngine();
				if (engine != null) {
					UpdateEngine(engine);
				}
			}
		}

		private void UpdateEngine(ZooEngine engine)
		{
			// The display name is shown, but the internal name is stored.
			buttonSelectEngine.Text = engine.displayName;
			_app.EngineName = engine.name;
			_app.Engine = engine;
			// The rows typed so far are written back first, so the rebuilt list keeps them.
			GetZooApp();
			_app.UpdateEnvsWithEngineEnvs();
			ShowEnvs(_app.Envs);
		}


		/////////////////////////////////////////////////////////////////////
		/// Environment variables
		///

		private void ShowEnvs(ZooEnv[] envs)
		{
			listViewEnvs.Items.Clear();
			foreach (var env in envs) {
				listViewEnvs.Items.Add(new ZooEnvListViewItem(env));
			}
		}

		private void listViewEnvs_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateEnvButtons();
		}

		/// <summary>
		/// New is enabled on every call, while Edit and Delete follow the selection. The designer
		/// starts all three disabled, so New becomes usable only once Init has run.
		/// </summary>
		private void UpdateEnvButtons()
		{
			var env = GetSelectedEnv();
			if (env != null) {
				buttonEnvEdit.Enabled = true;
				buttonEnvDelete.Enabled = true;
			} else {
				buttonEnvEdit.Enabled = false;
				buttonEnvDelete.Enabled = false;
			}
			buttonEnvNew.Enabled = true;
		}

		private ZooEnvListViewItem GetSelectedListViewItem()
		{
			if (listViewEnvs.SelectedItems.Count > 0) {
				// MultiSelect is false, so at most one item is selected; an item of another type
				// yields null.
				return listViewEnvs.SelectedItems[0] as ZooEnvListViewItem;
			}
			return null;
		}

		private ZooEnv GetSelectedEnv()
		{
			var item = GetSelectedListViewItem();
			if (item != null) {
				return item.Env;
			}
			return null;
		}

		private void buttonEnvEdit_Click(object sender, EventArgs e)
		{
			var item = GetSelectedListViewItem();
			if (item != null) {
				var env = KeyValueForm.Show("Edit environment variable", item.Env);
				if (env != null) {
					item.Env = env;
				}
			}
		}

		private void buttonEnvNew_Click(object sender, EventArgs e)
		{
			var env = KeyValueForm.Show("New environment variable", null);
			if (env != null) {
				listViewEnvs.Items.Add(new ZooEnvListViewItem(env));
			}
		}

		private void buttonEnvDelete_Click(object sender, EventArgs e)
		{
			var item = GetSelectedListViewItem();
			if (item != null) {
				listViewEnvs.Items.Remove(item);
			}
		}

		/// <summary>
		/// Does not call GetZooApp, so the caller should read the result after the dialog returns
		/// OK.
		/// </summary>
		private void buttonSave_Click(object sender, EventArgs e)
		{
			if (AppIsValid()) {
				CloseParentDialogForm();
			}
		}

		private void CloseParentDialogForm()
		{
			// Closes only when the control sits directly in a Form; inside any other container
			// nothing happens.
			var form = Parent as Form;
			if (form != null) {
				form.DialogResult = System.Windows.Forms.DialogResult.OK;
			}
		}

		private void btnSelectFile_Click(object sender, EventArgs e)
		{
			var file = EditCommandForm.ChoiseFile();
			if (!String.IsNullOrEmpty(file)) {
				ideCmd.Text = file;
			}
		}

		/// <summary>
		/// Runs on every keystroke, each time rebuilding the whole list.
		/// </summary>
		private void ideCmd_TextChanged(object sender, EventArgs e)
		{
			// The rows typed so far are written back first, so the reloaded list keeps them.
			GetZooApp();
			_app.SetIde(ideCmd.Text);
			ShowEnvs(_app.Envs);
		}


	}
}
