using System.Drawing;

namespace Talvotra.Manager.ZooEditor.Properties
{
	/// <summary>
	/// The plug-in's images and texts; the original images are not in the repository, so these
	/// are blank.
	/// </summary>
	internal static class Resources
	{
		internal static Bitmap check { get { return new Bitmap(16, 16); } }
		internal static Bitmap del { get { return new Bitmap(16, 16); } }
		internal static Bitmap pen { get { return new Bitmap(16, 16); } }
		internal static Bitmap plus { get { return new Bitmap(16, 16); } }
		internal static Bitmap cog { get { return new Bitmap(16, 16); } }
		internal static Bitmap console { get { return new Bitmap(16, 16); } }
		internal static Bitmap turnonoff { get { return new Bitmap(16, 16); } }

		internal static Icon zoo { get { return Icon.FromHandle(new Bitmap(16, 16).GetHicon()); } }

		internal static string export_app_envs_text
		{
			get { return "The application's environment variables will be saved as a command script. Run it in a command prompt to work with the application's environment."; }
		}

		/// <summary>
		/// {0} takes the set lines.
		/// </summary>
		internal static string set_envs_cmd
		{
			get { return "@echo off\r\nrem Environment of a Talvotra Zoo application\r\n{0}"; }
		}
	}
}
