/*
 * Static pass-throughs to Environment.ExpandEnvironmentVariables and Path.GetFullPath.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Web;
using Talvotra.Ape.Common;
using Talvotra.Ape;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Management;

namespace EnvironmentPaths
{
    internal static class PathResolver
    {
        public static string ExpandEnvironmentVariables(string name)
        {
            // A %name% that is not defined stays in the result exactly as written.
            return Environment.ExpandEnvironmentVariables(name);
        }

        public static string GetFullPath(string path)
        {
            return Path.GetFullPath(path);
        }
    }
}
