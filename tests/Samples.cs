using System;
using System.IO;
using Xunit;

// Tests share the process environment (TALVOTRA_APPHOST_CONFIG), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talvotra.Tests
{
    /// <summary>Copies of the shipped samples in a temporary folder, so tests change no tracked file.</summary>
    static class Samples
    {
        public static string RepoRoot { get { return Path.GetDirectoryName(Path.GetDirectoryName(SourceFile())); } }

        static string SourceFile([System.Runtime.CompilerServices.CallerFilePath] string path = null) { return path; }

        /// <summary>A fresh copy of samples/ and TALVOTRA_APPHOST_CONFIG pointed at its applicationHost.config.</summary>
        public static string Copy()
        {
            string target = Path.Combine(Path.GetTempPath(), "talvotra-" + Guid.NewGuid().ToString("N"));
            CopyDir(Path.Combine(RepoRoot, "samples"), target);
            Environment.SetEnvironmentVariable("TALVOTRA_APPHOST_CONFIG", Path.Combine(target, "iis", "applicationHost.config"));
            return target;
        }

        static void CopyDir(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
                File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from))
                CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
        }
    }
}
