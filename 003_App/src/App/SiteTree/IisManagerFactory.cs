using Talvotra.Ape.Editor.IIS;
using Talvotra.Ape.Manager;

namespace App.SiteTree
{
    /// <summary>
    /// IIS 6 goes through the IIS 6 metabase; IIS 7 and later (and IIS Express, whose
    /// configuration has the same form) through the IIS 7 configuration.
    /// </summary>
    internal static class IisManagerFactory
    {
        public static IisManager Create(EIISVersion version)
        {
            if (version == EIISVersion.IIS6)
                return new Iis6Manager();
            return new CombinedIisManager();
        }
    }
}
