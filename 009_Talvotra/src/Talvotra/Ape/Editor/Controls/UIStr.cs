/*
 * Maps fixed keys to the English texts of the site registration dialog. The numbered braces are
 * composite-format slots for string.Format, and the short "S", "Are" and "Is" entries are word
 * pieces for filling them.
 */
using System.Collections.Generic;

namespace Talvotra.Ape.Editor.Controls
{
    /// <summary>Texts of the site registration dialog (plain resource), looked up by key.</summary>
    internal static class UIStr
    {
        private static readonly Dictionary<string, string> texts = new Dictionary<string, string>
        {
            { "S", "s" },
            { "Are", "are" },
            { "Is", "is" },
            { "SiteRegistration_Title", "Register {0} site{1}" },
            { "SiteRegistration_NotEnoughSlots", "You are registering {0} site{1}, but this licence has {2} slot{3} left ({4} site{5} {6} already registered)." },
            { "SiteRegistration_Licensed", "This licence covers {0} site{1}; {2} site{3} checked." },
            { "SiteRegistration_NeedSite", "Sites are registered with a site licence only." },
        };

        public static string Get(string key)
        {
            // The indexer throws KeyNotFoundException for an unknown key, and the default comparer
            // is case-sensitive, so "s" does not find "S".
            return texts[key];
        }
    }
}
