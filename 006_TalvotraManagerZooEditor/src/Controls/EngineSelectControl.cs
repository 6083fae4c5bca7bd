/*
 * Lists engines in a list view and preselects the one whose name matches the given name. After the
 * parent dialog closes, the caller reads the chosen engine back with GetSelectedEngine.
 * Double-clicking a row closes that dialog with OK.
 */
using System;
using System.Windows.Forms;
using Talvotra.Zoo.Helper;
using Talvotra.Manager.ZooEditor.Properties;

namespace Talvotra.Manager.ZooEditor.Controls
{
	public partial class EngineSelectControl : UserControl
	{
		#region Ctor
		public EngineSelectControl()
		{
			InitializeComponent();
		}
		#endregion

		#region Public Methods
		public void Init(ZooEngine[] engines, string selectedEngineName)
		{
			listViewEngines.Items.Clear();
			foreach (ZooEngine engine in engines)
			{
				ZooEngineItem2 item = new ZooEngineItem2(engine);
				listViewEngines.Items.Add(item);
				// The name match ignores case, so "Python" preselects an engine named "python".
				if (String.Equals(selectedEngineName, engine.name, StringComparison.OrdinalIgnoreCase))
				{
					item.Selected = true;
				}
			}
		}
		public ZooEngine GetSelectedEngine()
		{
			ListView.SelectedListViewItemCollection selectedItems = listViewEngines.SelectedItems;
			// Returns null when no row is selected, so callers must handle that case.
			if (selectedItems.Count == 1)
			{
				return ((ZooEngineItem2)selectedItems[0]).Engine;
			}
			return null;
		} 
		#endregion

		#region Implementation

		private void listViewEngines_DoubleClick(object sender, EventArgs e)
		{
			ParentForm.DialogResult = DialogResult.OK;
		}

		#endregion
	}
}
