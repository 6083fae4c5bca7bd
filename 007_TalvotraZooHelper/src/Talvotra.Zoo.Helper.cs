/*
 * Provides shared helpers and data types for managing engine and application settings on a web
 * server. Util handles string, path and engine-list lookups, and WebMatrix probes a local TCP port
 * and launches an editor whose install folder is read from the registry. ZooEngine and ZooEnv are
 * serializable holders for engine settings and environment variables, and IServerAPI declares the
 * operations a server back end offers over them. Engines match by name ignoring case in
 * Util.IsEngineInArray, but ZooEngine.CompareTo sorts them by ordinal, case-sensitive name.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace Talvotra.Zoo.Helper
{
    public class Util
    {
        /// <summary>
        /// Uses an exact, case-sensitive ordinal match, and an empty array yields false.
        /// </summary>
        public static bool ArrayContainsElement(string[] array, string el)
        {
            foreach (string s in array)
            {
                if (String.Equals(s, el))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// TrimEnd and TrimStart drop every slash at the joined ends, so ("site//", "/app") gives
        /// "site/app". An empty second part leaves a trailing slash, as in "site/".
        /// </summary>
        public static string JoinPath(string path1, string path2)
        {
            return String.Format("{0}/{1}", path1.TrimEnd('/'), path2.TrimStart('/'));
        }

        /// <summary>
        /// "Default Web Site/app/sub" splits into site "Default Web Site" and virtual path
        /// "/app/sub". With no slash, or a slash at index 0, the whole input becomes the site name
        /// and the virtual path stays "", so "/app" yields site "/app".
        /// </summary>
        public static void SplitSiteNameAndPath(string path, out string siteName, out string virtualPath)
        {
            virtualPath = "";
            int firstSlash = path.IndexOf('/');
            if (firstSlash > 0)
            {
                siteName = path.Substring(0, firstSlash);
                virtualPath = path.Substring(firstSlash);
            }
            else
            {
                siteName = path;
            }
        }

        /// <summary>
        /// Compares only the name field, ignoring case, so "Node" matches "node" even if every
        /// other setting differs.
        /// </summary>
        public static bool IsEngineInArray(ZooEngine engine, ZooEngine[] allowedEngines)
        {
            foreach (ZooEngine el in allowedEngines)
            {
                if (String.Equals(engine.name, el.name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class WebMatrix
    {

        const String RegWebMatrixPath1 = "SOFTWARE\\Microsoft\\WebMatrix";
        const String RegWebMatrixPath2 = "SOFTWARE\\Wow6432Node\\Microsoft\\WebMatrix";
        /// <summary>
        /// Checks if any process is running on the port. The service just
        /// attempts to create socket connection on the port and devise
        /// whether it will succeed.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <returns>True if the port is listening.</returns>
        public static bool IsWebsiteRunningOnPort(int port)
        {
            // Opens an IPv4 TCP socket. Only SocketException, as raised for a refused connection,
            // is read as "not running"; any other exception propagates.
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                try
                {
                    socket.Connect("localhost", port);
                }
                catch (SocketException)
                {
                    return false;
                }
            }
            // Reached only after Connect succeeded, and the using block has already closed the
            // socket.
            return true;
        }

        /// <summary>
        /// True means the process was launched, not that the site has opened. The call blocks the
        /// current thread for two seconds after starting it. False is returned when no install path
        /// is found.
        /// </summary>
        public static bool StartSiteWithWebMatrix(string siteName)
        {
            string webMatrixExePath = GetWebMatrixExePath();
            if (!String.IsNullOrEmpty(webMatrixExePath))
            {
                // Builds the command line the editor reads, with the site name appended directly
                // after OpenSite.
                string args = String.Format("#ExecuteCommand# OpenSite {0}", siteName);
                Process webMatrixProcess = new Process();
                webMatrixProcess.StartInfo.FileName = webMatrixExePath;
                webMatrixProcess.StartInfo.Arguments = args;
                webMatrixProcess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                webMatrixProcess.Start();
                Thread.Sleep(2000);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the native registry key first and tries the Wow6432Node key only when the first
        /// key is absent. A first key that exists without InstallPath therefore ends the search
        /// with null.
        /// </summary>
        private static string GetWebMatrixExePath()
        {
            RegistryKey reg = Registry.LocalMachine;
            string path = String.Empty;
            RegistryKey wmReg = reg.OpenSubKey(RegWebMatrixPath1);
            if (wmReg != null)
            {
                // The "as string" cast turns a missing or non-string value into null, which the
                // IsNullOrEmpty check below treats as not installed.
                path = wmReg.GetValue("InstallPath", null) as string;
            }
            else
            {
                wmReg = reg.OpenSubKey(RegWebMatrixPath2);
                if (wmReg != null)
                {
                    path = wmReg.GetValue("InstallPath", null) as string;
                }
            }
            if (!String.IsNullOrEmpty(path))
            {
                return Path.Combine(path, "WebMatrix.exe");
            }
            return null;
        }

    }

    [Serializable]
    public class ZooEngine : IComparable
    {
        public string name { get; set; }
        public string displayName { get; set; }
        public string fullPath { get; set; }
        public string arguments { get; set; }
        public string transport { get; set; }
        public string protocol { get; set; }
        public string host { get; set; }
        public long portLower { get; set; }
        public long portUpper { get; set; }
        public long maxInstances { get; set; }
        public long minInstances { get; set; }
        public long timeLimit { get; set; }
        public long gracefulShutdownTimeout { get; set; }
        public long memoryLimit { get; set; }
        public bool isUserEngine { get; set; }
        public bool disabled { get; set; }

        /// <summary>
        /// Declared as a public field rather than a property, so it may be null when no variables
        /// were set.
        /// </summary>
        public ZooEnv[] environmentVariables;

        public ZooEngine() { }

        /// <summary>
        /// Copies every setting into a new instance. The environment variable array is new, but its
        /// ZooEnv entries are the same objects, so editing an entry's Value through the copy
        /// changes the source too. A null source array leaves this one null.
        /// </summary>
        public ZooEngine(ZooEngine source)
            : this()
        {
            name = source.name;
            displayName = source.displayName;
            fullPath = source.fullPath;
            arguments = source.arguments;
            transport = source.transport;
            protocol = source.protocol;
            host = source.host;
            portLower = source.portLower;
            portUpper = source.portUpper;

            maxInstances = source.maxInstances;
            minInstances = source.minInstances;
            timeLimit = source.timeLimit;
            gracefulShutdownTimeout = source.gracefulShutdownTimeout;
            
            memoryLimit = source.memoryLimit;

            if (source.environmentVariables != null)
            {
                environmentVariables = new ZooEnv[source.environmentVariables.Length];
                source.environmentVariables.CopyTo(environmentVariables, 0);
            }
            isUserEngine = source.isUserEngine;
            disabled = source.disabled;
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Orders by ordinal name comparison. When obj is null or not a ZooEngine, this instance is
        /// reported as preceding it.
        /// </summary>
        public int CompareTo(object obj)
        {
            ZooEngine eng = obj as ZooEngine;
            if (eng != null)
            {
                return String.CompareOrdinal(name, eng.name);
            }
            return -1;
        }

    }

    [Serializable]
    public class ZooEnv : ICloneable
    {
        /// <summary>
        /// The readonly field cannot be reassigned, but its array elements can still be
        /// overwritten.
        /// </summary>
        public static readonly string[] COMMON_ZOO_ENVS = new string[] { "APPL_VIRTUAL_PATH", "APPL_PHYSICAL_PATH", "APPL_PHYSICAL_SHORT_PATH" };

        public string Name { get; set; }
        public string Value { get; set; }

        // internal implementation details
        public string InheritedFrom { get; set; }

        public ZooEnv() { }
        /// <summary>
        /// Copies only Name and Value, so InheritedFrom stays null and the copy reports IsInherited
        /// as false.
        /// </summary>
        public ZooEnv(ZooEnv env)
        {
            Name = env.Name;
            Value = env.Value;
        }

        /// <summary>
        /// Name "PATH", Value "x" and InheritedFrom "site" give "PATH=x (site)". Without
        /// InheritedFrom the result is "PATH=x".
        /// </summary>
        public override string ToString()
        {
            string inheritedFrom = String.Empty;
            if (!String.IsNullOrEmpty(InheritedFrom))
            {
                inheritedFrom = String.Format(" ({0})", InheritedFrom);
            }
            return String.Format("{0}={1}{2}", Name, Value, inheritedFrom);
        }


        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies all three properties, InheritedFrom included, unlike the copy
        /// constructor.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Both Name and Value must be non-null and non-empty. An entry with a name but an empty
        /// value is invalid.
        /// </summary>
        public bool IsValid()
        {
            return !String.IsNullOrEmpty(Name) && !String.IsNullOrEmpty(Value);
        }

        public bool IsInherited()
        {
            return !String.IsNullOrEmpty(InheritedFrom);
        }

        #endregion
    }

    public interface IServerAPI
    {
        string GetZooModuleVersion();

        bool IsLocalServer();

        // engine setings

        ZooEngine[] GetEngines();
        ZooEngine GetEngine(string name);
        void SetEngines(ZooEngine[] userEngines);
        bool SetEngine(ZooEngine engine);
        bool RemoveEngine(ZooEngine engine);
        ZooEngine SwicthEngine(ZooEngine engine);
        bool IsEnginesEnabled();
        ZooEngine[] GetEnabledEnginesForPath(string path);
        void SetEnabledEnginesForSite(string siteId, string[] engineNames);
        bool IsWebConsoleEnabled(string path);
        void SetWebConsoleEnabled(string path, bool enabled);

        void RemoveWebConsoleUrl(string path, ZooApp app, string webConsoleUrl);

        // application setings

        ZooApp[] GetApps(string serverPath, string physicalPath);
        void SetApp(string path, ZooApp app);
        void SetApps(string path, ZooApp[] apps);
        ZooApp CreateAndSaveApp(string path, string appName);
        void DeleteApp(string path, ZooApp zooApp);

        // application handler settings

        bool IsAppHandlersEnabled(string serverPath, ZooApp app);
        void UpdateAppHandlers(string serverPath, ZooApp app, bool enable);

        // site settings

        string[] GetBindingsForSite(string path);
        string GetUrlForBinding(string binding, string virtualPath);

        // helper methods

        bool IsInstalled();
        bool OnIISExpress();
    }
}
