namespace Talvotra.Ape.Editor.Properties
{
    /// <summary>Texts of the upgrade dialog (plain resource: the dialog's own label text and the developer's site of FormAbout).</summary>
    internal static class Resources
    {
        internal static string Upgrade_Label
        {
            get { return "Please accept our thanks and upgrade your copy"; }
        }

        internal static string Talvotra_Website
        {
            get { return "http://www.vendor.example/"; }
        }
    }
}
