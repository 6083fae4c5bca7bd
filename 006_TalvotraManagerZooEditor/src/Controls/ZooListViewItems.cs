using System.Drawing;
using System.Windows.Forms;
using Talvotra.Zoo.Helper;

namespace Talvotra.Manager.ZooEditor.Controls
{
	/// <summary>
	/// A row of the application list: name, engine and path patterns.
	/// </summary>
	public class ZooAppListViewItem : ListViewItem
	{
		private ZooApp _app;

		public ZooAppListViewItem(ZooApp app)
		{
			App = app;
		}

		public ZooApp App
		{
			get { return _app; }
			set
			{
				_app = value;
				UpdateItem();
			}
		}

		public void UpdateItem()
		{
			SubItems.Clear();
			Text = _app.Name;
			SubItems.Add(_app.EngineName);
			SubItems.Add(_app.PathAsString());
			ForeColor = SystemColors.WindowText;
		}

		/// <summary>
		/// Greys the row out: the application's handlers are off here.
		/// </summary>
		public void ShowAppDisabled()
		{
			UpdateItem();
			ForeColor = SystemColors.GrayText;
		}
	}

	/// <summary>
	/// A row of an application's environment: name, value and where it comes from.
	/// </summary>
	public class ZooEnvListViewItem : ListViewItem
	{
		private ZooEnv _env;

		public ZooEnvListViewItem(ZooEnv env)
		{
			Env = env;
		}

		public ZooEnv Env
		{
			get { return _env; }
			set
			{
				_env = value;
				SubItems.Clear();
				Text = _env.Name;
				SubItems.Add(_env.Value);
				SubItems.Add(_env.InheritedFrom);
			}
		}
	}
}
