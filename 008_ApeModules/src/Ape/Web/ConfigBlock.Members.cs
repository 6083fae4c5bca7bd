using System.IO;

namespace Ape.Web
{
	internal partial class ConfigBlock
	{
		/// <summary>
		/// Maps a file path given in a directive to a full path: a relative one is taken from
		/// BasePath.
		/// </summary>
		public string Resolve(string path)
		{
			if (Path.IsPathRooted(path)) return path;
			return Path.Combine(BasePath, path);
		}
	}
}
