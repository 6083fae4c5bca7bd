/*
 * Resolves configuration file locations and forwards file, registration and Python lookup calls
 * for a server management module, each public call marked as a module service method.
 * GetConfigurationPath lower-cases the requested scope, then either takes the install path or
 * walks the ServerManager site and application tree. For folder and file scopes it matches the
 * path to the application's virtual directory with the longest matching path. The install path
 * comes from a registry value, or else from the executing assembly's location. Every file,
 * registration and Python call goes straight to one of three workers built in the constructor.
 */
using System;
using System.IO;
using System.Reflection;

using Microsoft.Win32;
using Microsoft.Web.Administration;
using Microsoft.Web.Management.Server;

using Talvotra.Ape.Editor.Zoo;
using NineRays.Obfuscator;
using App.Popup;
using KeyRegistration;
using Common;

namespace Talvotra.Ape.Editor.Snapin
{
    [NotObfuscate]
    internal class SnapinService : ModuleService, ISnapinService, IFileSystemWorker, IRegistratorService, IZooEngineWorker
    {
        /// <summary>
        /// Set once by the static constructor from the string table; TryReadRegistryPath reads this
        /// key and value.
        /// </summary>
        public static readonly string RegistryKeyPath;
        public static readonly string RegistryValueName;

        /// <summary>
        /// Each worker is created once per service instance and receives every call of its
        /// interface region.
        /// </summary>
        private readonly IFileSystemWorker fileWorker;
        private readonly IRegistratorService regWorker;
        private readonly IZooEngineWorker pyWorker;
        /// <summary>
        /// Used by GetPathType only when no ManagementUnit is attached; set through PathType.
        /// </summary>
        private ConfigurationPathType pathType;

        static SnapinService()
        {
            RegistryKeyPath = (string)StringTable.ReadSegment19576Len78();
            RegistryValueName = (string)StringTable.DecodeAt18692Len20();
        }

        public SnapinService()
        {
            this.fileWorker = new LocalFileSystemWorker();
            this.regWorker = new RegistratorService();
            this.pyWorker = new PythonInstallationLocator();
        }

        public ConfigurationPathType PathType
        {
            get
            {
                return this.pathType;
            }
            set
            {
                this.pathType = value;
            }
        }

        #region ISnapinService Members

        [NotObfuscate]
        [ModuleServiceMethod()]
        public string GetConfigurationPath(string pathType, string siteName, string applicationPath, string folderPath)
        {
            string physicalPath = "";
            // ManagementUnit is read before any branch, so even the install-path scope needs an
            // attached unit.
            ServerManager serverManager = this.ManagementUnit.ServerManager;
            // Lower-cased once so every comparison below ignores the caller's casing; a null
            // pathType throws here.
            string type = pathType.ToLowerInvariant();

            if (type == (string)StringTable.ReadSegment3358Len12())
            {
                // This scope returns early and never walks the site tree; a null install path
                // yields an empty string.
                string installPath = ResolveInstallPath();
                if (installPath != null)
                    return Path.Combine(ResolveInstallPath(), (string)StringTable.ReadSegment15852Len20());
                return "";
            }

            if (type == (string)StringTable.ReadSegment740Len8())
            {
                // Site scope takes the physical path of the site's root application and root
                // virtual directory, both looked up by the same table key.
                physicalPath = serverManager.Sites[siteName]
                    .Applications[(string)StringTable.ReadSegment2228Len2()]
                    .VirtualDirectories[(string)StringTable.ReadSegment2228Len2()].PhysicalPath;
            }
            else if (type == (string)StringTable.ReadSegment16410Len22())
            {
                physicalPath = serverManager.Sites[siteName]
                    .Applications[applicationPath]
                    .VirtualDirectories[(string)StringTable.ReadSegment2228Len2()].PhysicalPath;
            }
            else if (type == (string)StringTable.ReadSegment24056Len12())
            {
                // Folder scope keeps the application from the request and maps the folder through
                // its virtual directories.
                Application application = serverManager.Sites[siteName].Applications[applicationPath];
                physicalPath = ResolveFolderPath(application, folderPath);
            }
            else if (type == (string)StringTable.ReadSegment1994Len8())
            {
                Application application = serverManager.Sites[siteName].Applications[applicationPath];
                // File scope maps the parent directory of folderPath, so folderPath names a file
                // here.
                physicalPath = ResolveFolderPath(application, Path.GetDirectoryName(folderPath));
            }

            // If pathType matches no scope, physicalPath stays empty and only the table file name
            // is returned.
            return Path.Combine(physicalPath, (string)StringTable.DecodeAt6188Len18());
        }

        /// <summary>
        /// Maps an application-relative folder to a physical path by choosing the virtual directory
        /// whose Path is the longest prefix of the folder. If directories with paths of length 1
        /// and 4 both match, the length-4 one wins, and the relative part is whatever follows its
        /// first four characters.
        /// </summary>
        private static string ResolveFolderPath(Application application, string folderPath)
        {
            VirtualDirectory bestDirectory = null;
            // The prefix makes folderPath comparable with virtual directory paths before matching.
            folderPath = (string)StringTable.ReadSegment2228Len2() + folderPath;

            foreach (VirtualDirectory directory in application.VirtualDirectories)
            {
                // StartsWith here is case-sensitive, so a folder differing only in case from a
                // directory path does not match it.
                if (folderPath.StartsWith(directory.Path))
                {
                    if (bestDirectory == null)
                        bestDirectory = directory;
                    else if (directory.Path.Length > bestDirectory.Path.Length)
                        bestDirectory = directory;
                }
            }

            // With no match, the root virtual directory is used, which is looked up by the same
            // key as at the site scope.
            if (bestDirectory == null)
                bestDirectory = application.VirtualDirectories[(string)StringTable.ReadSegment2228Len2()];

            string relativePath = folderPath.Substring(bestDirectory.Path.Length);
            // Adds the separator string only when the remainder does not already start with it, so
            // it is never doubled.
            relativePath = (relativePath.StartsWith((string)StringTable.ReadSegment2228Len2()) ? "" : (string)StringTable.ReadSegment2228Len2()) + relativePath;
            // Environment variables in the physical path are expanded, and forward slashes become
            // backslashes.
            return Environment.ExpandEnvironmentVariables(bestDirectory.PhysicalPath + relativePath).Replace('/', '\\');
        }

        /// <summary>
        /// The registry value takes precedence; the assembly's folder is the fallback.
        /// </summary>
        public static string ResolveInstallPath()
        {
            string path = "";
            if (TryReadRegistryPath(ref path))
                return path;

            path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            // CodeBase is a file URI, so after GetDirectoryName its first six characters are the
            // scheme prefix, which this drops.
            path = path.Remove(0, 6);
            return path;
        }

        public static bool TryReadRegistryPath(ref string path)
        {
            try
            {
                // A fresh object as the default is not a string, so a missing value yields null
                // here and the method returns false.
                string value = Registry.GetValue(RegistryKeyPath, RegistryValueName, new object()) as string;
                if (value != null)
                {
                    // When the value ends with the table string, one trailing character is
                    // removed.
                    path = value.EndsWith((string)StringTable.ReadSegment126Len2()) ? value.Substring(0, value.Length - 1) : value;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            // Any registry exception is swallowed and treated as no value, leaving path unchanged.
            return false;
        }

        [ModuleServiceMethod()]
        [NotObfuscate]
        public int GetPathType() 
        {
            // The connected unit's path type wins over the locally stored one; both are sent as an
            // int.
            if (this.ManagementUnit != null)
                return (int)this.ManagementUnit.ConfigurationPath.PathType;
                
            return (int)this.pathType;
        }
        #endregion

        #region IFileSystemWorker Members

        public bool IsLocalFileSystem
        {
            get
            {
                return this.fileWorker.IsLocal;
            }
        }

        /// <summary>
        /// The explicit interface member forwards to IsLocalFileSystem, which reads the worker's
        /// IsLocal.
        /// </summary>
        bool IFileSystemWorker.IsLocal
        {
            get
            {
                return this.IsLocalFileSystem;
            }
        }

        [ModuleServiceMethod()]
        [NotObfuscate]
        public bool Exists(string filename)
        {
            // This and the remaining file members pass their arguments to fileWorker unchanged and
            // return its result.
            return this.fileWorker.Exists(filename);
        }

        [NotObfuscate]
        [ModuleServiceMethod()]
        public string GetFileEncoding(string filename)
        {
            return this.fileWorker.GetFileEncoding(filename);
        }

        [NotObfuscate]
        [ModuleServiceMethod()]
        public long GetFileSize(string filname)
        {
            return this.fileWorker.GetFileSize(filname);
        }

        [NotObfuscate]
        [ModuleServiceMethod()]
        public int GetFileAttributes(string filename)
        {
            return this.fileWorker.GetFileAttributes(filename);
        }

        [NotObfuscate]
        [ModuleServiceMethod()]
        public string ReadFile(string filename, string enc)
        {
            return this.fileWorker.ReadFile(filename, enc);
        }

        [NotObfuscate]
        [ModuleServiceMethod()]
        public void WriteFile(string filename, string enc, string str, bool makeHidden)
        {
            this.fileWorker.WriteFile(filename, enc, str, makeHidden);
        }

        #endregion

        #region IRegistratorService Members

        [NotObfuscate]
        [ModuleServiceMethod()]
        public bool IsFreeInstallation()
        {
            // All registration and licensing members delegate to regWorker with no checks or
            // caching in this class.
            return this.regWorker.IsFreeInstallation();
        }

        [NotObfuscate]
        [ModuleServiceMethod()]
        public bool GetPerSiteLicensingMode()
        {
            return this.regWorker.GetPerSiteLicensingMode();
        }

        [ModuleServiceMethod()]
        [NotObfuscate]
        public void SetPerSiteLicensingMode(bool mode)
        {
            this.regWorker.SetPerSiteLicensingMode(mode);
        }

        [NotObfuscate]
        [ModuleServiceMethod()]
        public string CreateRegistrationData(string name, string code)
        {
            return this.regWorker.CreateRegistrationData(name, code);
        }

        [ModuleServiceMethod()]
        [NotObfuscate]
        public bool IsRegisteredForServer(string name, string code)
        {
            return this.regWorker.IsRegisteredForServer(name, code);
        }

        [NotObfuscate]
        [ModuleServiceMethod()]
        public int CheckTrial()
        {
            return this.regWorker.CheckTrial();
        }

        [NotObfuscate]
        [ModuleServiceMethod()]
		public string GetServerRegistartion() 
        {
			return this.regWorker.GetServerRegistartion();
		}

        [ModuleServiceMethod()]
        [NotObfuscate]
		public void SaveServerRegistration(string name, string code) 
        {
			this.regWorker.SaveServerRegistration(name, code);
		}

        [NotObfuscate]
        [ModuleServiceMethod()]
		public string GetSitesRegistartion(string xmlSites) 
        {
			return this.regWorker.GetSitesRegistartion(xmlSites);
		}
		
        [ModuleServiceMethod()]
        [NotObfuscate]
		public void SaveSitesRegistartion(string xmlSites) 
        {
			this.regWorker.SaveSitesRegistartion(xmlSites);
		}

        [ModuleServiceMethod()]
        [NotObfuscate]
		public string GetXmlSiteList() 
        {
			return this.regWorker.GetXmlSiteList();
		}

		#endregion

        #region IZooEngineWorker Members

        [NotObfuscate]
        [ModuleServiceMethod()]
        public string GetPythonInstallations()
        {
            // Both Python lookups return whatever string the PythonInstallationLocator produces.
            return this.pyWorker.GetPythonInstallations();
        }

        [NotObfuscate]
        [ModuleServiceMethod()]
        public string GetPythonEngines()
        {
            return this.pyWorker.GetPythonEngines();
        }
        #endregion
    }
}
