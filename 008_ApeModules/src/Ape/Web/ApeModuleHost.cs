#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;

using Microsoft.Web.Administration;
using Microsoft.Win32;

using ApeModules;
using App.Errors;
using App.States;
using Core;
using Talvotra.Ape;

#endregion

namespace Ape.Web
	{
	/// <summary>
	/// The ApeModuleHost class is the shared instance created for the ApeModule.
	/// Provides access to the configuration, the item cache and the buffer dispatcher.
	/// </summary>	
	internal class ApeModuleHost : LoggerBase, ILogger
	{
		/// <summary>
		/// Default limit used by the module.
		/// </summary>
		internal const int DefaultLimit = 10;

		/// <summary>
		/// Global configuration; reset when the configuration file changes.
		/// </summary>
		private GlobalConfigFile _configuration;

		/// <summary>
		/// The configuration being read, whose ErrorLog and LogLevel its own errors follow.
		/// </summary>
		private GlobalConfigFile _loading;

		/// <summary>
		/// Watches the configuration file for changes.
		/// </summary>
		private readonly ConfigWatcher _watcher;

		/// <summary>
		/// Path to the root folder.
		/// </summary>
		private string _rootPath;

		/// <summary>
		/// Cache of items.
		/// </summary>
		private readonly ItemCache _itemCache;

		/// <summary>
		/// The ApeModuleHost singleton instance
		/// </summary>
		private static ApeModuleHost instance;

		/// <summary>
		/// Number of additional references to the singleton instance.
		/// </summary>
		private static long referenceCount;

		/// <summary>
		/// The object used to lock public members
		/// </summary>
		private readonly object _lock = new object();

		/// <summary>
		/// Dispatcher of response buffers.
		/// </summary>
		private readonly BufferDispatcher _dispatcher;

		public override String ToString()
		{
			return "ApeCore";
		}

		/// <summary>
		/// Finds the root folder and starts the log writer and the watcher that drops the
		/// configuration when a file of it changes; httpd.conf is read on the next request.
		/// </summary>
		private ApeModuleHost()
		{
			LicenseManager.RequireEula();
			try
			{
				// Starts the trial on a fresh install; after it only the free sites run (IsLicensed).
				int daysLeft;
				LicenseManager.CheckTrialPeriod(out daysLeft);
			}
			catch (ConfigurationException)
			{
			}
			_rootPath = LoadRootDir();
			_itemCache = new ItemCache();
			_dispatcher = new BufferDispatcher();
			_dispatcher.Start2();
			_watcher = new ConfigWatcher();
			_watcher.Changed += FileChanged;
		}

		public string Source
		{
			get { return ToString(); }
		}

		/// <summary>
		/// Writes the message to the error log of the install root (ErrorLog) when its level is
		/// within the server's LogLevel.
		/// </summary>
		public void Log(ELogLevel level, object source, string format, params object[] args)
		{
			GlobalConfigFile configuration = _configuration ?? _loading;
			DirectoryConfig core = configuration == null ? null : configuration.Server.LoadedModule;
			if (level > (core == null ? ELogLevel.warn : core.LogLevel)) return;
			string file = core == null || string.IsNullOrEmpty(core.PrimaryPath) ? CoreModuleNames.ErrorLogFileName : core.PrimaryPath;
			_dispatcher.Write(Path.Combine(_rootPath, file), false, null, "[{0:ddd MMM dd HH:mm:ss yyyy}] [{1}] {2}: {3}",
				DateTime.Now, level, source, args.Length == 0 ? format : string.Format(format, args));
		}

		/// <summary>
		/// Runs the modules for the request's current event. At the start of the request it
		/// checks the licence, picks the virtual host and merges its sections and each folder's
		/// access file along the path into the request's configuration.
		/// </summary>
		public void ProcessHTTPModuleOrder(RequestContext context)
		{
			if (context.IsFinalized) return;
			if (context.State2 == CachePolicyFlags.Received)
			{
				GlobalConfigFile configuration = LoadConfiguration(context);
				VirtualHost host = configuration.ResolveNode(context);
				if (host == null || !IsLicensed(context))
				{
					context.Dispose();
					return;
				}
				// The main server's settings and sections apply first, then those of the virtual host.
				VirtualHost server = configuration.Server;
				VirtualHost local = host == server ? null : host;
				ConfigBlock items = MergeSearchPaths(MergeSearchPaths(null, server), local);
				items = GetItems(context, items, server, local);
				items = LoadAccessFiles(context, items, host, server, local);
				items = GetItems(new List<string> { Path.GetFileName(context.GetFilePath()) }, items, server, local);
				items = GetItems(items, server, local, context.Request.FilePath);
				context.Renderer = host;
				context.Primary = items;
			}
			ApplyVerdict(context, context.Primary);
			if (context.State2 == CachePolicyFlags.PostReleaseRequestState && !context.IsFinalized) ((FilterPipeline)context.Session).Install();
			if (context.IsHandled()) context.Application2.CompleteRequest();
		}

		/// <summary>
		/// The configuration, read from httpd.conf in the root folder when there is none (at the
		/// first request and after a change), with a new module registry.
		/// </summary>
		private GlobalConfigFile LoadConfiguration(RequestContext context)
		{
			lock (_lock)
			{
				if (_configuration == null)
				{
					CoreModuleNames.ResetRegistration();
					GlobalConfigFile configuration = new GlobalConfigFile(new RequestContext2(), this);
					ServerBlock server = new ServerBlock(configuration.Owner, _rootPath, "*");
					configuration.AddNode(server);
					_loading = configuration;
					string file = _rootPath + "httpd.conf";
					new PatternMatcher(context, configuration, server, file).Accepts(file);
					_watcher.Watch(server, file);
					foreach (string name in server.GetNames()) _watcher.Watch(server, name);
					_configuration = configuration;
				}
				return _configuration;
			}
		}

		/// <summary>
		/// Reads the access file (.htaccess or AccessFileName) of each folder from the application
		/// root down to the requested file's folder, each with the AllowOverride that the server
		/// configuration gives that folder, and merges them in that order.
		/// </summary>
		private ConfigBlock LoadAccessFiles(RequestContext context, ConfigBlock items, VirtualHost host, VirtualHost server, VirtualHost local)
		{
			string root = context.Request.PhysicalApplicationPath.TrimEnd(Path.DirectorySeparatorChar);
			string path = context.GetFilePath();
			string accessFileName = items.LoadedModule.SecondaryPath;
			if (string.IsNullOrEmpty(accessFileName)) accessFileName = Http.ServerInfo.AccessFileName;
			List<string> folders = new List<string>();
			for (string folder = Directory.Exists(path) ? path.TrimEnd(Path.DirectorySeparatorChar) : Path.GetDirectoryName(path);
				folder != null && folder.Length >= root.Length; folder = Path.GetDirectoryName(folder))
				folders.Insert(0, folder);
			foreach (string folder in folders)
			{
				string file = Path.Combine(folder, accessFileName);
				if (!File.Exists(file)) continue;
				ConfigBlock scope = GetItemsForPath(MergeSearchPaths(MergeSearchPaths(null, server), local), server, local, folder.ToLowerInvariant() + "/");
				ConfigBlock block = new ConfigBlock(host.GetProvider(), file, file, folder + Path.DirectorySeparatorChar,
					FileAccessFlags.Htaccess, scope.LoadedModule.AllowOverride, "", RequestPhase.All);
				new HtaccessConfigLoader(context, block).Accepts(file);
				items = MergeSearchPaths(items, block);
			}
			return items;
		}

		/// <summary>
		/// The licence gate: a registered site licence (the key check refuses every key), else the
		/// trial, else only the free sites (FreeSites, or the free sites of the registry) run.
		/// </summary>
		private static bool IsLicensed(RequestContext context)
		{
			if (LicenseManager.IsFullLicensed(CoreModuleNames.RegistrationName, CoreModuleNames.RegistrationCode)) return true;
			int daysLeft = 0;
			if (LicenseManager.TryCheckTrial(ref daysLeft)) return true;
			string site = context.Request.ServerVariables["INSTANCE_ID"];
			if (site != null && CoreModuleNames.FreeSites.Contains(site)) return true;
			try
			{
				ComCategoryRegistrar.CheckBlockedSite(System.Web.Hosting.HostingEnvironment.SiteName);
				return true;
			}
			catch (BlockedSiteException)
			{
				return false;
			}
		}

		#region Static constructors and root directory getter

		/// <summary>
		/// Read the root directory from the configuration section
		/// </summary>
		/// <returns></returns>
		private static string LoadRootSection()
		{
			try
			{
				// This reads the section for the current request, so the result can differ by
				// site. A missing section or configuration file falls back to the fixed name.
				ConfigurationSection config = WebConfigurationManager.GetSection(HttpContext.Current, "system.webServer/TalvotraApe");
				object Root = config["Root"];
				return (string)Root;
			}
			catch (COMException)
			{
				return "Talvotra";
			}
			catch (FileNotFoundException)
			{
				return "Talvotra";
			}
		}

		/// <summary>
		/// Load the root directory from the configuration section, the registry
		/// or guess it from the location of the assembly.
		/// </summary>
		/// <returns></returns>
		private static string LoadRootDir()
		{
			// Sources are tried in order: server configuration section, registry, assembly
			// location. An empty or null result moves on to the next source.
			string dir = LoadInstallSection();

			if (String.IsNullOrEmpty(dir)) dir = LoadInstalledFromRegistry();

			if (String.IsNullOrEmpty(dir)) dir = GetReferencedAssemblyRootFolder(dir);

			if (!String.IsNullOrEmpty(dir)) return dir;

			// Every source gave null or empty, so there is no root path to work from.
			throw new ApeMessageException("Can't obtain root path");
		}

		/// <summary>
		/// Returns the install directory configured in the server configuration section
		/// or an empty string.
		/// </summary>
		/// <returns></returns>
		private static string LoadInstallSection() {
			try {
			  return LoadInstallSectionInternal();
			} catch (Exception) {
				// Any failure, including a missing or unreadable section, counts as "not
				// configured" so the registry can be tried next.
				return string.Empty;
			}
		}

		private static string LoadInstallSectionInternal()
		{
			try {
        ConfigurationSection config = WebConfigurationManager.GetSection("system.webServer/TalvotraApe");					
        object installDir = config.GetAttributeValue("InstallDir");
        return (string) installDir;
      } catch (COMException) {
        return string.Empty;
      } catch (FileNotFoundException) {
        return string.Empty;
      }								
		}

        private static string GetReferencedAssemblyRootFolder(string root)
        {
			try {
        Assembly assembly = Assembly.GetExecutingAssembly();
				string path = assembly.CodeBase;

				// The three-slash form is a local drive path, so the whole prefix is removed. The
				// two-slash form below keeps "//" so that a share path turns into "\\server\...".
				if (path.StartsWith("file:///")) {
					root = path.Remove(0, "file:///".Length);
					// Drops the file name and the folder above it: LastIndexOf finds the slash
					// before the file, and four more characters cover a three-letter folder and
					// its slash. For "C:/x/bin/a.dll" the last slash is at 8, so Remove(4) leaves
					// "C:/x", which becomes "C:\x\" plus the configured root name.
					root = root.Remove(root.LastIndexOf("/") - 4) + @"\";
					root = root.Replace("/", @"\");
					root = root + LoadRootSection() + @"\";
				}
				else if (path.StartsWith("file://")) {
					root = path.Remove(0, "file:".Length);
					root = root.Remove(root.LastIndexOf("/") - 4) + @"\";
					root = root.Replace("/", @"\");
					root = root + LoadRootSection() + @"\";
				}
        // If the code base matches neither prefix, the argument comes back unchanged. From
        // LoadRootDir that is the empty string, which leads to the exception there.
        return root;
			} catch (Exception) {
				return null;
			}           
        }

        private static string LoadInstalledFromRegistry()
        {
			try {
        const string regPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Talvotra\Ape\";
        // The empty default makes a missing value fall through to the null return below.
        string value = (string) Registry.GetValue(regPath, "InstallDir", "");
        if (!String.IsNullOrEmpty(value))
        {
            // Stored values may hold variables such as %ProgramFiles%, so they are expanded before
            // use.
            value = Environment.ExpandEnvironmentVariables(value);
            return value;
        }
			} catch (Exception) { }
            return null;
        }

		#endregion


		/// <summary>
		/// Gets path to the root folder
		/// </summary>
		/// <value></value>
		public string RootPath {
			get { return _rootPath; }
		}

		/// <summary>
		/// Applies the verdict of the configuration block to the request.
		/// </summary>
		private void ApplyVerdict(RequestContext context, ConfigBlock block)
		{
			if (block == null)
			{
				return;
			}

			// Error answers with status 500 and Stop disposes the context. Any other verdict
			// leaves the request as it is.
			Verdict verdict = block.HandleRequest(context);
			switch (verdict)
			{
			case Verdict.Error:
				context.SetStatus(500);
				return;
			case Verdict.Stop:
				context.Dispose();
				return;
			default:
				return;
			}
		}

		private void FileChanged(object sender, FileChangedArgs e)
		{
			// After a change the Configuration property returns null until a new configuration is
			// assigned.
			_configuration = null;
		}

        private ConfigBlock GetItems(List<string> names, ConfigBlock items, VirtualHost configFolder, VirtualHost localFolder)
        {
            // Names are merged in list order, so each later wildcard match is applied over the
            // earlier ones.
            for (int i = 0; i < names.Count; i++)
            {
                string name = names[i];
                items = GetItemsByWildcard(items, configFolder, localFolder, name);
            }
            return items;
        }

        private ConfigBlock GetItems(RequestContext context, ConfigBlock items, VirtualHost configFolder, VirtualHost localFolder)
        {
            try
            {
                // Lowercased so that path matching does not depend on the case used in the
                // request.
                string path = context.GetFilePath().ToLowerInvariant();
                if (!String.IsNullOrEmpty(path))
                {
                    items = GetItemsForPath(items, configFolder, localFolder, path);
                }
            }
            catch (PathTooLongException ex)
            {
                // Path errors are logged and the items gathered so far are returned unchanged, so
                // the request is not failed.
                LogInfo(context, "{0}", new object[] { ex.Message });
            }
            catch (IOException ex)
            {
                LogInfo(context, "{0}", new object[] { ex.Message });
            }
            return items;
        }

        private ConfigBlock GetItems(ConfigBlock items, VirtualHost configFolder, VirtualHost localFolder, string path)
        {
            // The config folder is merged first and the optional local folder after it, so local
            // entries are applied on top.
            items = MergeSearchPaths(items, configFolder.GetItems(path));
            if (localFolder != null)
            {
                items = MergeSearchPaths(items, localFolder.GetItems(path));
            }
            return items;
        }

        private ConfigBlock GetItemsByWildcard(ConfigBlock items, VirtualHost configFolder, VirtualHost localFolder, string path)
        {
            items = MergeSearchPaths(items, configFolder.GetItemsByWildcard(path));
            if (localFolder != null)
            {
                items = MergeSearchPaths(items, localFolder.GetItemsByWildcard(path));
            }
            return items;
        }

        private ConfigBlock GetItemsForPath(ConfigBlock items, VirtualHost configFolder, VirtualHost localFolder, string path)
        {
            items = MergeSearchPaths(items, configFolder.GetItemsForPath(path));
            if (localFolder != null)
            {
                items = MergeSearchPaths(items, localFolder.GetItemsForPath(path));
            }
            return items;
        }

        private ConfigBlock GetItemsSorted(ConfigBlock items, VirtualHost configFolder, VirtualHost localFolder, string path)
        {
            items = MergeSearchPaths(items, configFolder.GetItemsSorted(path));
            if (localFolder != null)
            {
                items = MergeSearchPaths(items, localFolder.GetItemsSorted(path));
            }
            return items;
        }
            
        /// <summary>
		/// A helper method for combining <see cref="ConfigBlock" /> sets
		/// </summary>		
		/// <param name="items1"></param>
		/// <param name="items2"></param>
		/// <returns>The combination of two sets</returns>
		internal static ConfigBlock MergeSearchPaths(ConfigBlock items1, ConfigBlock items2)
		{
			ConfigBlock items = items1;

			// combine two sets
			if (items2 != null)
			{
				if (items1 == null)
				{
					// Cloned so that later MergeFrom calls on the result never change the block
					// owned by the virtual host.
					items = ConfigBlock.CloneWithChildren(items2);
				}
				else
				{
					// Merges into items1 in place, so the caller's block is changed. If both are
					// null, the result is null.
					items.MergeFrom(items2);
				}				
			}

			return items;
		}

		/// <summary>
		/// Gets the global configuration.
		/// </summary>
		/// <value></value>
		public GlobalConfigFile Configuration
		{
			get
			{
				return _configuration;
			}
		}

		/// <summary>
		/// Gets the item cache.
		/// </summary>
		/// <value></value>				
		public ItemCache Options
		{
			get
			{
				return _itemCache;
			}
		}

        public static ApeModuleHost GetOrCreateInstance(Talvotra.Ape.ApeModule module)
        {
            // The first call creates the instance without counting it. Only later callers
            // increment the count of additional references.
            if (instance == null)
                instance = new ApeModuleHost();
            else
                Interlocked.Increment(ref referenceCount);

            return instance;
        }

        public static void ReleaseInstance()
        {
            // This only lowers the count; the instance itself stays in place.
            Interlocked.Decrement(ref referenceCount);
        }

        public static ApeModuleHost Instance
        {
            get
            {
                return instance;
            }
        }

        public BufferDispatcher Services
        {
            get
            {
                return _dispatcher;
            }
        }
	}
}
