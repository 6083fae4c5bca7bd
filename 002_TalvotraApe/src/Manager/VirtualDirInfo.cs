/*
 * Pairs a virtual path with its physical path; supplies ordinal ordering by virtual path and a
 * slash-aware join of virtual path segments.
 */
using System;

namespace Talvotra.Ape.Manager
{
    public class VirtualDirInfo : IComparable
    {
        public VirtualDirInfo(string virtualPath, string physicalPath)
        {
            PhysicalPath = physicalPath;
            // A null or empty virtual path becomes the root "/".
            VirtualPath = string.IsNullOrEmpty(virtualPath) ? "/" : virtualPath;
        }
        public string VirtualPath { get; set; }
        public string PhysicalPath { get; set; }
        public int CompareTo(object obj)
        {
            // ReSharper disable PossibleNullReferenceException
            return String.CompareOrdinal(VirtualPath, ((VirtualDirInfo) obj).VirtualPath);
            // ReSharper restore PossibleNullReferenceException
        }
        /// <summary>
        /// Parent must start with "/", otherwise ArgumentException. Combine("/", "App") gives
        /// "/App", Combine("/a/", "/b") gives "/a/b", and Combine("/", "") gives "/".
        /// </summary>
        public static string Combine(string parent, string child)
        {
            if (!parent.StartsWith("/"))
            {
                throw new ArgumentException("path should starts with '/': " + parent);
            }
            // Drops exactly one trailing slash from the parent and one leading slash from the
            // child before joining them with a single slash.
            string parentPart = parent[parent.Length - 1] == '/' ? parent.Substring(0, parent.Length - 1) : parent;
            string childPart = child;
            if (child.StartsWith("/"))
            {
                childPart = child.Substring(1);
            }
            return string.Format("{0}/{1}", parentPart, childPart);
        }

    }
}
