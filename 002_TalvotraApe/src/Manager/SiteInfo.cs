/*
 * Holds a site's display name and binding strings; CompareTo orders sites by ordinal name
 * comparison, so sorting is case-sensitive and a null name sorts first.
 */
using System;
using System.Collections.Generic;

namespace Talvotra.Ape.Manager
{
    public class SiteInfo : IComparable
    {
        public string SiteName { get; set; }
        public List<string> SiteBindings { get; set; }

        public int CompareTo(object obj)
        {
            // ReSharper disable PossibleNullReferenceException
            return String.CompareOrdinal(SiteName, ((SiteInfo) obj).SiteName);
            // ReSharper restore PossibleNullReferenceException
        }
    }
}
