using System.Drawing;

namespace Talvotra.Manager.Webconfig
{
    /// <summary>
    /// The plug-in's menu images; the originals are not in the repository, so these are blank.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap check { get { return new Bitmap(16, 16); } }
        internal static Bitmap icon_reload { get { return new Bitmap(16, 16); } }
        internal static Bitmap icon_info { get { return new Bitmap(16, 16); } }
        internal static Bitmap icon_question { get { return new Bitmap(16, 16); } }
    }
}
