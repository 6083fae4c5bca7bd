/*
 * Joins two paths into a full path, expanding environment variables in the first path only.
 */
using System;
using System.IO;
using Talvotra.Ape.Common;
using System.Security.Cryptography;

namespace PathUtilities
{
    internal static class PathUtility
    {
        public static string CombineFullPath(string path1, string path2)
        {
            // A path1 with no '%' is not expanded. A rooted path2 replaces path1 in Path.Combine.
            if (path1.IndexOf('%') >= 0)
            {
                path1 = Environment.ExpandEnvironmentVariables(path1);
            }
            return Path.GetFullPath(Path.Combine(path1, path2));
        }
    }
}
