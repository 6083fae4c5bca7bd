/*
 * Sorts module names into one fixed sequence: a static table maps each known name to a rank, and
 * Compare orders two names by their ranks, so sorting a list with this comparer yields the order
 * in which the table was filled. The table is built once by the static constructor and only read
 * afterwards. Both names given to Compare must be in the table, because the dictionary indexer
 * throws KeyNotFoundException for any other name.
 */
using System.Collections.Generic;
using ApeCache;
using ApeModules;

namespace Ape.Web
{
    internal class ModuleOrderComparer : IComparer<string>
    {
        /// <summary>
        /// Rank per module name, 1 for the first entry and rising by one per entry; the lower the
        /// rank, the earlier the name sorts.
        /// </summary>
        static readonly Dictionary<string, int> ModuleRanks;

        /// <summary>
        /// The order of the Add calls below is the sort order. Every name must be distinct: Add
        /// throws on a duplicate key, which would make the type's initialization fail and leave the
        /// comparer unusable.
        /// </summary>
        static ModuleOrderComparer()
        {
            ModuleRanks = new Dictionary<string, int>();
            // Count is read before the entry is added, so ranks run 1, 2, 3 and so on: this first
            // entry gets 0 + 1 = 1, the next one gets 2.
            ModuleRanks.Add( CoreModuleNames.DefaultName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( LoadModuleHandler.ModuleFolderName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( EvasiveModule.DefaultModuleName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( Modules.AntibotModule.ModuleName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( EmbeddedModule.EmbeddedModuleName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( SpellingModule.ModuleId, ModuleRanks.Count + 1 );
            ModuleRanks.Add( EnvModule.EnvModuleName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( "filter_module", ModuleRanks.Count + 1 );
            ModuleRanks.Add( Modules.LogIoModule.ModuleName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( SslModuleNames.ModuleName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( "developer_module", ModuleRanks.Count + 1 );
            ModuleRanks.Add( Modules.DbdModule.ModuleNameValue, ModuleRanks.Count + 1 );
            ModuleRanks.Add( "rewrite_module", ModuleRanks.Count + 1 );
            ModuleRanks.Add( "authz_host_module", ModuleRanks.Count + 1 );
            ModuleRanks.Add( "auth_basic_module", ModuleRanks.Count + 1 );
            ModuleRanks.Add( "auth_digest_module", ModuleRanks.Count + 1 );
            ModuleRanks.Add( "authn_file_module", ModuleRanks.Count + 1 );
            ModuleRanks.Add( DbdAuthModule.ModuleId, ModuleRanks.Count + 1 );
            ModuleRanks.Add( "authn_anon_module", ModuleRanks.Count + 1 );
            ModuleRanks.Add( "authn_default_module", ModuleRanks.Count + 1 );
            ModuleRanks.Add( "authz_user_module", ModuleRanks.Count + 1 );
            ModuleRanks.Add( "authz_groupfile_module", ModuleRanks.Count + 1 );
            ModuleRanks.Add( "authz_default_module", ModuleRanks.Count + 1 );
            ModuleRanks.Add( "proxy_module", ModuleRanks.Count + 1 );
            ModuleRanks.Add( DirModuleNames.ModuleIdentifier, ModuleRanks.Count + 1 );
            ModuleRanks.Add( DbdExecModule.ModuleName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( MimeModule.ModuleTag, ModuleRanks.Count + 1 );
            ModuleRanks.Add( NegotiationModuleNames.ModuleIdentifier, ModuleRanks.Count + 1 );
            ModuleRanks.Add( ExpiresModuleNames.moduleId, ModuleRanks.Count + 1 );
            ModuleRanks.Add( UserTrackModule.ModuleName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( Modules.ExpiresModule.moduleName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( "hotlink_module", ModuleRanks.Count + 1 );
            ModuleRanks.Add( Modules.LinkFreezeModule.ModuleKey, ModuleRanks.Count + 1 );
            ModuleRanks.Add( ReplaceModule.moduleIdentifier, ModuleRanks.Count + 1 );
            ModuleRanks.Add( SeoModule.ModuleTag, ModuleRanks.Count + 1 );
            ModuleRanks.Add( Modules.GzipModule.moduleName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( Modules.DeflateModule.deflateModuleName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( CacheModule.CacheModuleName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( MemCacheModule.DefaultName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( DiskCacheModule.ModuleId, ModuleRanks.Count + 1 );
            ModuleRanks.Add( AppInfo.moduleId, ModuleRanks.Count + 1 );
            ModuleRanks.Add( ServerInfoAsyncResult.InfoModuleName, ModuleRanks.Count + 1 );
            ModuleRanks.Add( ExampleDirectiveModule.ModuleId, ModuleRanks.Count + 1 );
        }

        public int Compare( string x, string y )
        {
            // Subtracting ranks gives the sign a sort needs: the core name at rank 1 against the
            // load-module folder at rank 2 gives 1 - 2 = -1, so the core name comes first; equal
            // names give 0. Ranks are small positive counts, so the subtraction cannot overflow.
            return ModuleRanks[ x ] - ModuleRanks[ y ];
        }
    }
}
