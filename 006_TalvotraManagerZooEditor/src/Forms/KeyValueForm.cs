/*
 * A fixed-size dialog with Name and Value boxes. The static Show fills the boxes from an existing
 * variable and runs the dialog modally. It builds a new variable from the boxes only when the user
 * confirms.
 */
using System.Drawing;
using System.Windows.Forms;
using Talvotra.Zoo.Helper;

namespace Talvotra.Manager.ZooEditor.Forms
{
	/// <summary>
	/// Asks for the name and value of an environment variable.
	/// </summary>
	public class KeyValueForm : Form
	{
		private readonly TextBox textBoxName = new TextBox();
		private readonly TextBox textBoxValue = new TextBox();

		/// <summary>
		/// The variable as entered, or null on Cancel. An edited variable becomes the
		/// application's own.
		/// </summary>
		public static ZooEnv Show(string title, ZooEnv env)
		{
			KeyValueForm dlg = new KeyValueForm();
			dlg.Text = title;
			// A null env leaves both boxes empty, for adding a new variable.
			if (env != null)
			{
				dlg.textBoxName.Text = env.Name;
				dlg.textBoxValue.Text = env.Value;
			}
			// Cancel, Escape or closing the window all give a result other than OK, so each
			// returns null.
			if (DialogResult.OK != dlg.ShowDialog())
				return null;
			// A new object is returned every time, so the env passed in stays unchanged; the text
			// is kept as typed, an empty name included.
			return new ZooEnv { Name = dlg.textBoxName.Text, Value = dlg.textBoxValue.Text };
		}

		public KeyValueForm()
		{
			Font = SystemFonts.MessageBoxFont;
			ClientSize = new Size(360, 110);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = MaximizeBox = false;

			Controls.Add(new Label { Text = "Name", Location = new Point(10, 12), AutoSize = true });
			textBoxName.Name = "textBoxName";
			// Labels sit at x 10 and the boxes at x 70 with width 280, ending 10 pixels short of
			// the 360-wide client area.
			textBoxName.SetBounds(70, 9, 280, 20);
			Controls.Add(textBoxName);
			Controls.Add(new Label { Text = "Value", Location = new Point(10, 42), AutoSize = true });
			textBoxValue.Name = "textBoxValue";
			textBoxValue.SetBounds(70, 39, 280, 20);
			Controls.Add(textBoxValue);

			Button buttonOk = new Button { Text = "Ok", DialogResult = DialogResult.OK };
			buttonOk.SetBounds(200, 75, 70, 25);
			Button buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			buttonCancel.SetBounds(280, 75, 70, 25);
			Controls.Add(buttonOk);
			Controls.Add(buttonCancel);
			// Enter confirms and Escape cancels.
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;
		}
	}
}
