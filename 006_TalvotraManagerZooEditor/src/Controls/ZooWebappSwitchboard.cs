/*
 * Shows each engine the server API returns as a checkbox row, ticked when it appears in the
 * server's enabled list for the stored path. On Save, it sends the names of the ticked rows back
 * for that path. Init must run first, because it stores the path and server API that both loading
 * and saving use.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Talvotra.Zoo.Helper;
using Talvotra.Manager.ZooEditor.Properties;

namespace Talvotra.Manager.ZooEditor.Controls
{
	public partial class ZooWebappSwitchboard : UserControl
	{
		#region Data Members
		private string _path;
		private IServerAPI _serverApi;
		#endregion

		#region Ctor
		public ZooWebappSwitchboard()
		{
			InitializeComponent();
		}
		#endregion

		#region Public Methods
		public void Init(string path, IServerAPI serverApi)
		{
			_path = path;
			_serverApi = serverApi;
			ShowSwitchboard();
		}
		public string[] GetEnabledEngines()
		{
			List<string> enabledEngines = new List<string>();

			// The as-cast skips any item that is not a switchboard item, so such items never add a
			// name.
			foreach (object item in listViewSwitchboard.Items)
			{
				SwicthboardViewItem swicthboardItem = item as SwicthboardViewItem;
				if (swicthboardItem != null)
				{
					if (swicthboardItem.Checked)
					{
						enabledEngines.Add(swicthboardItem.Engine.name);
					}
				}
			}
			return enabledEngines.ToArray();
		}
		#endregion

		#region Implementation
		private void ShowSwitchboard()
		{
			ZooEngine[] engines = _serverApi.GetEngines();
			ZooEngine[] enabledEngines = _serverApi.GetEnabledEnginesForPath(_path);

			// Clearing first drops the designer's placeholder row and any rows left by an earlier
			// Init.
			listViewSwitchboard.Items.Clear();
			foreach (ZooEngine engine in engines)
			{
				AddSwitchboardItem(engine, Util.IsEngineInArray(engine, enabledEngines));
			}
		}
		private void AddSwitchboardItem(ZooEngine engine, bool enabled)
		{
			listViewSwitchboard.Items.Add(new SwicthboardViewItem(engine, enabled));
		}
		private void listViewSwitchboard_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			SwicthboardViewItem swicthboardItem = e.Item as SwicthboardViewItem;
			if(swicthboardItem != null)
			{
				swicthboardItem.UpdateItem();
			}
		}
		private void buttonSave_Click(object sender, EventArgs e)
		{
			// If nothing is checked, an empty array is sent.
			_serverApi.SetEnabledEnginesForSite(_path, GetEnabledEngines());
		}
		#endregion
	}
}
