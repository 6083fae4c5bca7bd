/*
 * Holds the disk cache directives: Directives lists the five options, Build creates a new, empty
 * policy object for a context, and HandleDirective writes one parsed directive into such an
 * object. HandleDirective casts its policy argument without checking, so it must be given an
 * object made by Build or the cast throws.
 */
namespace ApeCache {
  internal class DiskCacheModule: Core.IRuleSet {
      /// <summary>
      /// Matches only the lowercase directive names below and returns false for any other name,
      /// leaving the policy untouched. Only the first argument is read, and int.Parse throws on
      /// text that is not a whole number.
      /// </summary>
      public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit) {
        DiskCacheModule2 config = (DiskCacheModule2)policy;
        switch (directive) {
          case "cachedirlength": config.CacheDirLength = int.Parse(arguments[0]); return true;
          case "cachedirlevels": config.CacheDirLevels = int.Parse(arguments[0]); return true;
          case "cacheminfilesize": config.CacheMinFileSize = int.Parse(arguments[0]); return true;
          // Caps the value at MaxFileSize: an argument of 200000000 is stored as 104857600.
          case "cachemaxfilesize": config.CacheMaxFileSize = System.Math.Min(int.Parse(arguments[0]), MaxFileSize); return true;
          // The path argument is stored as returned by the context's Resolve, not as written.
          case "cacheroot": config.CacheRoot = context.Resolve(arguments[0]); return true;
        }
        return false;
      }
    /// <summary>
    /// 100 × 1024 × 1024 = 104,857,600 bytes, the largest CacheMaxFileSize that HandleDirective
    /// will store.
    /// </summary>
    private const int MaxFileSize = 100 * 1024 * 1024;

    private const Core.CachePolicyFlags DefaultPriority = Core.CachePolicyFlags.Direct;

    public static readonly string ModuleId = "disk_cache_module";

    public static readonly string SourceFilePath = "modules/mod_disk_cache.c";

    public override string ToString() {
      return ModuleId;
    }

    public Core.ApeOption[] Directives {
      get { return directives; }
    }

    public string ModuleName {
      get { return ModuleId; }
    }

    public string SourceFile {
      get { return SourceFilePath; }
    }

    public Core.CachePolicyFlags Kind {
      get { return Core.CachePolicyFlags.Direct; }
    }

    public Core.IPolicy Build(Core.IUrlContext context) {
      return new DiskCacheModule2();
    }

    private readonly Core.ApeOption[] directives = {
        new Core.ApeOption("CacheDirLength", Core.ContentCategory.TakeArg, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.RSRC_CONF, "The number of characters in subdirectory names"),
        new Core.ApeOption("CacheDirLevels", Core.ContentCategory.TakeArg, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.RSRC_CONF, "The number of levels of subdirectories in the cache."),
        new Core.ApeOption(
            "CacheMinFileSize", Core.ContentCategory.TakeArg, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.RSRC_CONF,
            "The minimum size (in bytes) of a document to be placed in the cache"),
        new Core.ApeOption(
            "CacheMaxFileSize", Core.ContentCategory.TakeArg, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.RSRC_CONF,
            "The maximum size (in bytes) of a document to be placed in the cache"),
        new Core.ApeOption("CacheRoot", Core.ContentCategory.TakeArg, Core.FileAccessFlags.All, Talvotra.Ape.EAllowOverride.RSRC_CONF, "The directory root under which cache files are stored")
      };
  }
}
