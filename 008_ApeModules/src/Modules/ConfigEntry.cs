/*
 * Holds a configuration path together with a mark flag; an entry starts unmarked, and only Mark or
 * the IsMarked setter change the flag.
 */
using System.Runtime.CompilerServices;

using System.IO;
using System.Web;

namespace Modules {
	internal sealed class ConfigEntry {
		public ConfigEntry()
		{
		}

		public ConfigEntry(string path)
		{
			this.path = path;
		}

		private string path;

		public string Path
		{
			get
			{
				return this.path;
			}
			set
			{
				this.path = value;
			}
		}

		private bool isMarked = false;

		public bool IsMarked
		{
			get
			{
				return this.isMarked;
			}
			set
			{
				this.isMarked = value;
			}
		}

		/// <summary>
		/// Mark only sets the flag; clearing it again takes IsMarked = false.
		/// </summary>
		public void Mark()
		{
			this.isMarked = true;
		}
	}
}
