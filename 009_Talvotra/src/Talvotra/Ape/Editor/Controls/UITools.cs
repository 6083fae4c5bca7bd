/*
 * Two small WinForms helpers: one picks a control's font, the other opens a URL through the shell.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Talvotra.Ape.Editor.Controls
{
	public class UITools
	{
		/// <summary>
		/// Uses Verdana 9 when installed, otherwise Microsoft Sans Serif 8; a null control is
		/// ignored.
		/// </summary>
		public static void SetGoodFont(Control control)
		{
			if (control == null) return;
			string fn = "Microsoft Sans Serif";
			int fs = 8;
			InstalledFontCollection ifc = new InstalledFontCollection();
			foreach (FontFamily f in ifc.Families)
			{
				if (f.Name.Equals("Verdana"))
				{
					fn = f.Name;
					fs = 9;
					break;
				}
			}
			control.Font = new Font(fn, fs);
		}

		/// <summary>
		/// Any start failure is swallowed.
		/// </summary>
		public static void gotoUrl(string url)
		{
			try
			{
				Process p = new Process();
				p.StartInfo.FileName = url;
				p.Start();
			}
			catch (Exception)
			{
			}
		}
	}
}
