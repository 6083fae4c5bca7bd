/*
 * Lists registered Python installations by reading each version subkey under the PythonCore key of
 * HKEY_LOCAL_MACHINE, together with the default value of its InstallPath subkey. GetPythonEngines
 * returns an empty string, and PythonControl.LoadData fills only the installations.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;

namespace Talvotra.Ape.Editor.Zoo
{
    /// <summary>
    /// The local IZooEngineWorker: one "version|install path" line per Python found under the
    /// registry's PythonCore key, the form PythonControl.FillInstallations reads.
    /// </summary>
    internal class PythonInstallationLocator : IZooEngineWorker
    {
        public string GetPythonInstallations()
        {
            StringBuilder sb = new StringBuilder();
            using (RegistryKey core = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Python\PythonCore"))
            {
                // A missing PythonCore key gives an empty string, the same result as keys with no
                // install path.
                if (core == null) return "";
                foreach (string version in core.GetSubKeyNames())
                {
                    // A missing key or value, or one that is not a string, gives null here and the
                    // version is skipped. Every line, the last one too, ends with a newline.
                    string path = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Python\PythonCore\" + version + @"\InstallPath", "", null) as string;
                    if (!string.IsNullOrEmpty(path))
                        sb.Append(version).Append('|').Append(path).Append('\n');
                }
            }
            return sb.ToString();
        }

        public string GetPythonEngines()
        {
            return "";
        }
    }

    internal class StringPair
    {
        public string First;
        public string Second;
    }

    internal class EngineRecord
    {
    }

    public partial class PythonControl
    {
        private void LoadData()
        {
            FillInstallations();
        }
    }
}
