using System.Drawing;
using System.Windows.Forms;
using Talvotra.Zoo.Helper;

namespace Talvotra.Manager.ZooEditor
{
	/// <summary>
	/// A row of the server's engine list: name, ID and status, checked when enabled.
	/// </summary>
	public class EngineListViewItem : ListViewItem
	{
		private ZooEngine _engine;

		public ZooEngine Engine
		{
			get { return _engine; }
			set
			{
				_engine = value;
				IsInUpdate = true;
				try
				{
					SubItems.Clear();
					Text = _engine.displayName;
					SubItems.Add(_engine.name);
					SubItems.Add(_engine.disabled ? "disabled" : "enabled");
					ForeColor = _engine.disabled ? SystemColors.GrayText : SystemColors.WindowText;
					Checked = !_engine.disabled;
				}
				finally
				{
					IsInUpdate = false;
				}
			}
		}

		/// <summary>
		/// True while Engine is being shown, so the check change it makes is not a user's.
		/// </summary>
		public bool IsInUpdate { get; private set; }
	}
}
