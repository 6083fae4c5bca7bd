namespace Talvotra.Ape.Editor.Properties
{
    /// <summary>Texts of the upgrade dialog (plain resource; the product's text and address are not in the repo).</summary>
    internal static class Resources
    {
        internal static string Upgrade_Label
        {
            get { return "The free edition allows up to 3 sites. Please upgrade to use more."; }
        }

        internal static string Talvotra_Website
        {
            get { return ""; }
        }
    }
}
