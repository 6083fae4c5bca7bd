/*
 * Holds memory-cache settings read from MCache* directives and stores rule results in the
 * process-wide ASP.NET cache. MemCacheModule turns each directive into a setter call on the
 * MemCacheConfig that Build created, and Attach copies another config's values into this one. At
 * run time, CheckAccess inserts an entry under a module-prefixed key when its data length lies
 * between the minimum and maximum object size. GetRule reads that entry back, and IsAllowed
 * removes it. Only those two size limits are consulted when storing, and Describe prints them with
 * a compatibility note for the rest.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Caching;
using Core;
using Http;

namespace ApeCache
{
	class MemCacheModule : IRuleSet
	{
		public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit)
		{
			// The policy must be the MemCacheConfig from Build, or the cast throws. Cases compare
			// against lowercase names and read only arguments[0], so int.Parse throws on a
			// non-numeric value such as "10K".
			MemCacheConfig config = (MemCacheConfig)policy;
			switch (directive)
			{
				case "mcachemaxobjectcount": config.MaxObjectCount = int.Parse(arguments[0]); return true;
				case "mcachemaxobjectsize": config.MaxObjectSize = int.Parse(arguments[0]); return true;
				case "mcachemaxstreamingbuffer": config.MaxStreamingBuffer = int.Parse(arguments[0]); return true;
				case "mcacheminobjectsize": config.MinObjectSize = int.Parse(arguments[0]); return true;
				case "mcacheremovalalgorithm": config.RemovalAlgorithm = arguments[0]; return true;
				case "mcachesize": config.CacheSize = int.Parse(arguments[0]); return true;
			}
			// Any other directive returns false and leaves the config unchanged.
			return false;
		}
		#region Member Functions

		public ApeOption[] Directives { get { return this.commands; } }

		public string ModuleName { get { return DefaultName; } }

		public string SourceFile { get { return DefaultAlias; } }

		public CachePolicyFlags Kind { get { return ModuleProperty; } }

		public IPolicy Build(IUrlContext context)
		{
			return new MemCacheConfig();
		}
		#endregion

		#region Object Members

		public override string ToString()
		{
			return DefaultName;
		}
		#endregion

		#region Fields

		/// <summary>
		/// Each option takes one argument, which matches the single arguments[0] read in
		/// HandleDirective.
		/// </summary>
		private readonly ApeOption[] commands =
		{
			new ApeOption("MCacheMaxObjectCount", ContentCategory.TakeArg, FileAccessFlags.RSRC_CONF, Talvotra.Ape.EAllowOverride.RSRC_CONF, "The maximum number of objects allowed to be placed in the cache"),
			new ApeOption("MCacheMaxObjectSize", ContentCategory.TakeArg, FileAccessFlags.RSRC_CONF, Talvotra.Ape.EAllowOverride.RSRC_CONF, "The maximum size (in bytes) of an object to be placed in the cache"),
			new ApeOption("MCacheMaxStreamingBuffer", ContentCategory.TakeArg, FileAccessFlags.RSRC_CONF, Talvotra.Ape.EAllowOverride.RSRC_CONF, "Maximum amount of a streamed response to buffer in memory before declaring the response uncacheable"),
			new ApeOption("MCacheMinObjectSize", ContentCategory.TakeArg, FileAccessFlags.RSRC_CONF, Talvotra.Ape.EAllowOverride.RSRC_CONF, "The minimum size (in bytes) of an object to be placed in the cache"),
			new ApeOption("MCacheRemovalAlgorithm", ContentCategory.TakeArg, FileAccessFlags.RSRC_CONF, Talvotra.Ape.EAllowOverride.RSRC_CONF, "The algorithm used to select documents for removal from the cache"),
			new ApeOption("MCacheSize", ContentCategory.TakeArg, FileAccessFlags.RSRC_CONF, Talvotra.Ape.EAllowOverride.RSRC_CONF, "The maximum amount of memory used by the cache in KBytes"),
		};
		private readonly ILogger commandhandler;

		#endregion

		#region Static Fields

		public static readonly string DefaultName = "mem_cache_module";
		public static readonly string DefaultAlias = "mem_cache_module";
		/// <summary>
		/// Zero means the module reports no policy flags through Kind.
		/// </summary>
		private static readonly CachePolicyFlags ModuleProperty = 0;
		#endregion

	}
	class MemCacheConfig : IPolicy, IAccessChecker
	{

		public override string ToString()
		{
			return MemCacheModule.DefaultName;
		}
		private const int kMCacheMaxObjectSize = -1;
		private const int kMCacheMinObjectSize = -1;
		private const int kMCacheMaxStreamingBuffer = 10 * 1000;
		private const int kMCacheMaxObjectCount = 10 * 1024 * 1024;
		private const int kMCacheSize = 0;
		
		#region IPolicy Members
		
		public int MaxObjectCount
		{
			set { mcacheMaxItems.Value = value; }
		}

		public int MaxObjectSize
		{
			set { mcacheMaxSize.Value = value; }
		}

		public int MaxStreamingBuffer
		{
			set { mcacheMaxStreamStore.Value = value; }
		}

		public int MinObjectSize
		{
			set { mcacheMinSize.Value = value; }
		}

		public string RemovalAlgorithm
		{
			set { mcacheRemAlg.Value = value; }
		}

		public int CacheSize
		{
			set { sizeInBytes.Value = value; }
		}

		readonly IntBox mcacheMaxItems = new IntBox(-1);
		/// <summary>
		/// With no directives the limits are 10 * 1024 * 1024 = 10485760 bytes maximum and 0
		/// minimum, so an entry of 0 to 10485760 bytes is cached.
		/// </summary>
		readonly IntBox mcacheMaxSize = new IntBox(10 * 1024 * 1024);
		readonly IntBox mcacheMaxStreamStore = new IntBox(-1);
		readonly IntBox mcacheMinSize = new IntBox(0);
		readonly StringBox mcacheRemAlg = new StringBox("GDSF");
		readonly IntBox sizeInBytes = new IntBox(10 * 1000);

		public void Attach(IPolicy o)
		{
			// A null or non-MemCacheConfig argument leaves every value as it is.
			MemCacheConfig entry = o as MemCacheConfig;
			if (entry == null)
				return;
			// All six settings are carried over, each box copying the other config's box through
			// CopyFrom.
			mcacheMaxItems.CopyFrom(entry.mcacheMaxItems);
			mcacheMaxSize.CopyFrom(entry.mcacheMaxSize);
			mcacheMaxStreamStore.CopyFrom(entry.mcacheMaxStreamStore);
			sizeInBytes.CopyFrom(entry.sizeInBytes);
			mcacheMinSize.CopyFrom(entry.mcacheMinSize);
			mcacheRemAlg.CopyFrom(entry.mcacheRemAlg);
			
		}

		/// <summary>
		/// Evaluates to "mem_cache_module.", so key "/a" is stored as "mem_cache_module./a" in the
		/// shared HttpRuntime.Cache.
		/// </summary>
		static readonly string CacheKeyPrefix = string.Format("{0}.", MemCacheModule.DefaultName);
		
		public string Describe(bool isinclussive)
		{
			StringBuilder sb = new StringBuilder();

			// Only the two size limits are printed as directives, since only they decide what
			// CheckAccess stores.
			sb.AppendFormat("MCacheMinObjectSize {0}", mcacheMinSize).AppendLine();
			sb.AppendFormat("MCacheMaxObjectSize {0}", mcacheMaxSize).AppendLine();
			sb.AppendLine("# Directives MCacheMaxObjectCount, MCacheMaxStreamingBuffer,\n# MCacheRemovalAlgorithm & MCacheSize do not affect Ape behavior\n# and are allowed for Apache compatibility only.");

			return sb.ToString();
		}

		public Verdict Evaluate(IRequestContext request)
		{
			throw new NotSupportedException(string.Format("{0}: unexcepted ProcessRequest call", this));
		}

		public IRuleResult GetRule(IRequestContext request, string key)
		{
			// A null or empty key yields null. So does an expired entry, or a stored object that
			// is not an IRuleResult.
			if(string.IsNullOrEmpty(key))
				return null;

			string cacheKey = CacheKeyPrefix + key;
						
			object obj = HttpRuntime.Cache.Get(cacheKey);

			return obj as IRuleResult;

		}

		public bool IsAllowed(IRequestContext request, string key)
		{
			string cacheKey = CacheKeyPrefix + key;

			// Cache.Remove returns the removed item or null, so this is true only when an entry
			// existed under the key and has now been dropped.
			return null != HttpRuntime.Cache.Remove(cacheKey);
		}

		/// <summary>
		/// Puts the entry in the ASP.NET cache for the timeout when its size is within
		/// MCacheMinObjectSize and MCacheMaxObjectSize.
		/// </summary>
		public bool CheckAccess(IRequestContext request, string key, IRuleResult entry, int timeout)
		{
			// Both size bounds are inclusive: with the defaults, 0 and 10485760 bytes are accepted
			// and 10485761 is rejected. An empty key is also refused.
			int size = entry.GetDataLength();
			if (string.IsNullOrEmpty(key) || size < mcacheMinSize.Value || size > mcacheMaxSize.Value)
				return false;
			// Insert replaces any entry already under the key. Expiry is absolute: a timeout of 60
			// drops the entry 60 seconds after insertion, and reads do not renew it.
			HttpRuntime.Cache.Insert(CacheKeyPrefix + key, entry, null, DateTime.UtcNow.AddSeconds(timeout),
				Cache.NoSlidingExpiration, CacheItemPriority.Normal, OnEntryRemoved);
			return true;
		}

		#endregion

		#region Private Function

		/// <summary>
		/// Removal callback passed to Insert; it takes no action when the cache evicts or expires
		/// an entry.
		/// </summary>
		private void OnEntryRemoved(string key, object obj, CacheItemRemovedReason reason)
		{
		}

		#endregion
	}
}
