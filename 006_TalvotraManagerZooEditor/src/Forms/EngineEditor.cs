/*
 * A resizable dialog showing an engine's settings in a property grid bound to the object built at
 * construction, which GetEngine returns, with Ok and Cancel below.
 */
using System.Drawing;
using System.Windows.Forms;
using Talvotra.Zoo.Helper;

namespace Talvotra.Manager.ZooEditor.Forms
{
	/// <summary>
	/// Edits a copy of an engine's settings; GetEngine returns the copy.
	/// </summary>
	public class EngineEditor : Form
	{
		private readonly ZooEngine _engine;
		private readonly PropertyGrid propertyGrid = new PropertyGrid();

		public EngineEditor(ZooEngine engine)
		{
			// The grid edits this new object, not the argument, so the caller's engine only
			// changes if it takes GetEngine's result after Ok.
			_engine = new ZooEngine(engine);

			Font = SystemFonts.MessageBoxFont;
			Text = "Engine " + engine.name;
			ClientSize = new Size(450, 500);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;

			propertyGrid.Dock = DockStyle.Fill;
			propertyGrid.ToolbarVisible = false;
			propertyGrid.SelectedObject = _engine;

			Panel panelButtons = new Panel { Dock = DockStyle.Bottom, Height = 40, Width = ClientSize.Width };
			Button buttonOk = new Button { Text = "Ok", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Top | AnchorStyles.Right };
			// Both buttons are anchored right; at the starting width of 450, Cancel ends at 440,
			// leaving a 10-pixel margin.
			buttonOk.SetBounds(290, 8, 70, 25);
			Button buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Top | AnchorStyles.Right };
			buttonCancel.SetBounds(370, 8, 70, 25);
			panelButtons.Controls.Add(buttonOk);
			panelButtons.Controls.Add(buttonCancel);

			// The grid is added before the bottom panel so that the panel docks first and the
			// filling grid takes only the space above it.
			Controls.Add(propertyGrid);
			Controls.Add(panelButtons);
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;
		}

		public ZooEngine GetEngine()
		{
			return _engine;
		}
	}
}
