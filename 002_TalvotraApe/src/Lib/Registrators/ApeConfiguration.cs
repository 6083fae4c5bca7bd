/*
 * Looks up the install directory in the local machine registry, trying the native key first and
 * then the Wow6432Node key, and expands environment variables in whatever it finds.
 */
using System;
using Microsoft.Win32;

namespace Talvotra.Ape.Lib.Registrators
{
    public class ApeConfiguration
    {
        public static string GetInstallDirFromRegistry()
        {
            string dir = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Talvotra\\Ape\\", "InstallDir", "");
            if (string.IsNullOrEmpty(dir))
            {
                dir = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Talvotra\\Ape\\", "InstallDir", "");
            }
            if (!string.IsNullOrEmpty(dir))
            {
                dir = Environment.ExpandEnvironmentVariables(dir);
                return dir;
            }
            // Null means neither key held a non-empty value.
            return null;
        }
    }
}
