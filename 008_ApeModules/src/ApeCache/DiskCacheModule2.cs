/*
 * Stores each cache entry as its own file under a configured root directory and serves it back.
 * CheckAccess serializes an entry with BinaryFormatter, GetRule deserializes one and deletes it
 * once it reports itself disabled, and IsAllowed deletes one. All three map the key to a file
 * through mts_MakeCacheFileName, which splits the key into nested directory names. The layout
 * settings and size limits live in boxes that are filled through the write-only properties or
 * copied from another instance by Attach. CacheRoot must be set first, or CheckAccess and GetRule
 * log an error and do nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using Core;
using Talvotra.Ape;
using Http;

namespace ApeCache
{
    /// <summary>
    /// file based cache
    /// </summary>
    internal class DiskCacheModule2 : IPolicy, IAccessChecker
    {
        #region public

        /// <summary>
        /// path segment length
        /// </summary>
        public int CacheDirLength { set { m_CacheDirLength.Value = value; } }

        /// <summary>
        /// hierarchy depth
        /// </summary>
        public int CacheDirLevels { set { m_CacheDirLevels.Value = value; } }

        /// <summary>
        /// minimal file size
        /// </summary>
        public int CacheMinFileSize { set { m_CacheMinFileSize.Value = value; } }

        /// <summary>
        /// maximal file size
        /// </summary>
        public int CacheMaxFileSize { set { m_CacheMaxFileSize.Value = value; } }

        /// <summary>
        /// root folder
        /// </summary>
        public string CacheRoot { set { m_CacheRoot.Value = value; } }

        /// <summary>
        /// string representation
        /// </summary>
        public override string ToString()
        {
            // Returns the identifier of DiskCacheModule, so log messages that format this
            // instance, such as the one in Evaluate, carry that module's id.
            return DiskCacheModule.ModuleId;
        }

        /// <summary>
        /// make copy command executed
        /// </summary>
        /// <param name='_settingBase'>setting base value</param>
        public void Attach( IPolicy _settingBase )
        {
            DiskCacheModule2 setting = _settingBase as DiskCacheModule2;

            // A null argument or a policy of any other type leaves the current settings untouched.
            if( setting == null )
            {
                return;
            }

            // Each box takes its value from the matching box of the other instance, and all five
            // settings are copied.
            m_CacheDirLength.CopyFrom( setting.m_CacheDirLength );
            m_CacheDirLevels.CopyFrom( setting.m_CacheDirLevels );
            m_CacheMinFileSize.CopyFrom( setting.m_CacheMinFileSize );
            m_CacheMaxFileSize.CopyFrom( setting.m_CacheMaxFileSize );
            m_CacheRoot.CopyFrom( setting.m_CacheRoot );
        }

        /// <summary>
        /// doc generate command executed
        /// </summary>
        public string Describe( bool withDefault )
        {
            StringBuilder sb = new StringBuilder();

            // An empty root produces a '#' warning line in place of the CacheRoot directive,
            // because storing and loading fail until it is set.
            if( !String.IsNullOrEmpty( m_CacheRoot.Value ) )
            {
                sb.AppendFormat( "CacheRoot {0}", m_CacheRoot );
                sb.AppendLine();
            }
            else
                sb.AppendLine( "# Warning! CacheRoot is not set" );

            // The remaining four settings are written on every call, each as the directive name, a
            // space and the box formatted through {0}.
            sb.AppendFormat( "CacheDirLength {0}", m_CacheDirLength );
            sb.AppendLine();
            sb.AppendFormat( "CacheDirLevels {0}", m_CacheDirLevels );
            sb.AppendLine();
            sb.AppendFormat( "CacheMinFileSize {0}", m_CacheMinFileSize );
            sb.AppendLine();
            sb.AppendFormat( "CacheMaxFileSize {0}", m_CacheMaxFileSize );
            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// process http request
        /// </summary>
        /// <param name='_calc'>calc object</param>
        /// <returns>whether file was processed successfully</returns>
        public Verdict Evaluate( IRequestContext _calc )
        {
            // Any call throws NotSupportedException; caching goes through CheckAccess, GetRule and
            // IsAllowed instead.
            throw new NotSupportedException( String.Format( "{0}: unexcepted ProcessRequest call", this ) );
        }

        /// <summary>
        /// execute <code>Set</code> command
        /// </summary>
        /// <param name='_calc'>calc object</param>
        /// <param name='_key'>entry key</param>
        /// <param name='_cacheEntry'>entry object</param>
        /// <param name='_timeout'>cache entry expiration in seconds</param>
        public bool CheckAccess( IRequestContext _calc, string _key, IRuleResult _cacheEntry, int _timeout )
        {
            // Starts false and becomes true only after the entry has been serialized to a new
            // file; every refusal or error returns false.
            bool result = false;

            try
            {
                // The throw lands in the outer catch, which logs it and returns false.
                if( String.IsNullOrEmpty( m_CacheRoot.Value ) )
                    throw new Exception( "CacheRoot is empty" );

                // A null or empty key or a null entry skips all work, logs nothing and returns
                // false.
                if( !String.IsNullOrEmpty( _key ) && _cacheEntry != null )
                {
                    int size = _cacheEntry.GetDataLength();

                    // Both bounds are inclusive. With the defaults of 1 and 1048576, an entry of 0
                    // bytes is too small, and one of exactly 1048576 bytes is stored.
                    if( size >= m_CacheMinFileSize.Value )
                    {
                        if( size <= m_CacheMaxFileSize.Value )
                        {
                            // Throws ArgumentException when the key resolves outside CacheRoot,
                            // and the outer catch turns that into a logged false.
                            string pathName = mts_MakeCacheFileName( _key );

                            // An existing file is never overwritten, so the first stored value for
                            // a key stays until IsAllowed or an expired read in GetRule removes
                            // it.
                            if( !File.Exists( pathName ) )
                            {
                                // Creates every missing directory level of the path before the
                                // file is opened.
                                mts_CheckDirectory( pathName );

                                try
                                {
                                    // CreateNew also fails if another writer created the file
                                    // after the Exists check, and that case ends in the inner
                                    // catch with false. FileShare.None makes other opens of the
                                    // file fail until this stream is closed.
                                    using( FileStream fs = new FileStream( pathName, FileMode.CreateNew, FileAccess.Write, FileShare.None ) )
                                    {
                                        BinaryFormatter bfw = new BinaryFormatter();
                                        bfw.Serialize( fs, _cacheEntry );
                                        // _timeout appears only in this log message. Expiry is
                                        // decided later by the entry's own IsEnabled in GetRule.
                                        string message = String.Format( "entry '{0}' SAVED to '{1}', timeout: {2}", _key, pathName, _timeout );
                                        _calc.Log( ELogLevel.Debug, this, message );
                                        result = true;
                                    }
                                }
                                catch( Exception ex )
                                {
                                    string message = String.Format( "entry '{0}' serialization exception: {1}", _key, ex );
                                    _calc.Log( ELogLevel.Error, this, message );
                                }
                            }
                            else
                            {
                                string message = String.Format( "entry '{0}' already exists", _key );
                                _calc.Log( ELogLevel.Debug, this, message );
                            }
                        }
                        else
                        {
                            string message = String.Format( "entry '{0}' size too big", _key );
                            _calc.Log( ELogLevel.Debug, this, message );
                        }
                    }
                    else
                    {
                        string message = String.Format( "entry '{0}' size too small", _key );
                        _calc.Log( ELogLevel.Debug, this, message );
                    }
                }
            }
            catch( Exception ex )
            {
                string message = String.Format( "entry '{0}' Set() exception: {1}", _key, ex );
                _calc.Log( ELogLevel.Error, this, message );

                result = false;
            }

            return result;
        }

        /// <summary>
        /// execute <code>Get</code> command
        /// </summary>
        /// <param name='_calc'>calc object</param>
        /// <param name='_key'>entry key</param>
        /// <returns>requested entry or null if unsuccessful</returns>
        public IRuleResult GetRule( IRequestContext _calc, string _key )
        {
            // Any exception from building the path or opening the file, including the empty-root
            // one, is logged by the outer catch and ends in null.
            try
            {
                if( String.IsNullOrEmpty( m_CacheRoot.Value ) )
                    throw new Exception( "CacheRoot is empty" );

                string pathName = mts_MakeCacheFileName( _key );

                if( File.Exists( pathName ) )
                {
                    // The Delete share flag lets IsAllowed delete this file on the expired branch
                    // while this stream is still open.
                    using( FileStream fs = new FileStream( pathName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete ) )
                    {
                        try
                        {
                            BinaryFormatter bf = new BinaryFormatter();
                            // A file whose content is not an IRuleResult yields null here and
                            // falls through to return null without a log line.
                            IRuleResult entry = bf.Deserialize( fs ) as IRuleResult;

                            if( entry != null )
                            {
                                // An entry that reports itself disabled counts as expired. Its
                                // file is removed and the method returns null, so a later
                                // CheckAccess for the key can store a fresh one.
                                if( !entry.IsEnabled() )
                                {
                                    string expiredInfo = String.Format( "entry '{0}' EXPIRED", _key );
                                    _calc.Log( ELogLevel.Debug, this, expiredInfo );
                                    IsAllowed( _calc, _key );
                                }
                                else
                                {
                                    string loadedInfo = String.Format( "entry '{0}' LOADED from '{1}'", _key, pathName );
                                    _calc.Log( ELogLevel.Debug, this, loadedInfo );
                                    return entry;
                                }
                            }
                        }
                        catch( Exception deserEx )
                        {
                            string message = String.Format( "entry '{0}' DESERIALIZATION exception: {1}", _key, deserEx );
                            _calc.Log( ELogLevel.Error, this, message );
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                string message = String.Format( "entry '{0}' Get() exception: {1}", _key, ex );
                _calc.Log( ELogLevel.Error, this, message );
            }

            // Reached for a missing file, an expired or non-matching entry, and every caught
            // exception.
            return null;
        }

        /// <summary>
        /// execute <code>Remove</code> command
        /// </summary>
        /// <param name='_calc'>calc object</param>
        /// <param name='_key'>entry key</param>
        /// <returns>whether command was executed successfully</returns>
        public bool IsAllowed( IRequestContext _calc, string _key )
        {
            // The path is built before mts_Remove's try block runs, so an ArgumentException for a
            // key outside CacheRoot reaches the caller.
            return mts_Remove( _calc, _key, mts_MakeCacheFileName( _key ) );
        }

        #endregion //public

        #region nonpublic

        /// <summary>
        /// adds file to file system infos list
        /// </summary>
        /// <param name='_recursiveFileSystemEntity'>directory to scan</param>
        /// <param name='_recursiveFileSystemEntities'>list to fill</param>
        private static void mts_RecursivelyFillList( DirectoryInfo _recursiveFileSystemEntity, List<FileSystemInfo> _recursiveFileSystemEntities )
        {
            // Returns without change if either argument is null. The directory passed in is not
            // itself added to the list.
            if( _recursiveFileSystemEntity == null || _recursiveFileSystemEntities == null )
                return;

            FileSystemInfo[] fileSystemInfos = _recursiveFileSystemEntity.GetFileSystemInfos();

            // Files are inserted at the front, and each directory is appended only after its own
            // contents. The finished list therefore holds all files first, then directories, each
            // after every directory beneath it. A front-to-back deletion pass thus empties each
            // directory before reaching it.
            foreach( FileSystemInfo fsei in fileSystemInfos )
            {
                if( fsei is FileInfo )
                {
                    _recursiveFileSystemEntities.Insert( 0, fsei );
                }
                else if( fsei is DirectoryInfo )
                {
                    mts_RecursivelyFillList( fsei as DirectoryInfo, _recursiveFileSystemEntities );
                    _recursiveFileSystemEntities.Add( fsei );
                }
            }
        }

        /// <summary>
        /// removes cache entity
        /// </summary>
        /// <param name='_calc'>calc object</param>
        /// <param name='_key'>entry key</param>
        /// <param name='pathName'>path name</param>
        private bool mts_Remove( IRequestContext _calc, string _key, string pathName )
        {
            try
            {
                // File.Delete does not throw for a file that does not exist, so removing an absent
                // key still logs and returns true.
                File.Delete( pathName );
                string info = String.Format( "entry '{0}' marked for REMOVING", _key );
                _calc.Log( ELogLevel.Debug, this, info );
            }
            catch( Exception ex )
            {
                string message = String.Format( "entry '{0}' REMOVING exception: {1}", _key, ex );
                _calc.Log( ELogLevel.Error, this, message );

                return false;
            }

            return true;
        }

        /// <summary>
        /// normalizes cache entry key
        /// </summary>
        /// <param name='_key'>key</param>
        /// <returns>normalized key</returns>
        private string mts_MakeCacheFileName( string _key )
        {
            // A capacity of twice the key length covers the key plus the separators inserted
            // between segments.
            StringBuilder cacheFilePathWithSeperators = new StringBuilder( _key.Length * 2 );
            int currentLevel = 0;
            int currentLength = 0;

            // Cuts the key into segments of CacheDirLength characters. A separator goes before a
            // new segment only while fewer than CacheDirLevels have been added, and the rest of
            // the key stays in the final name. With the defaults 2 and 3, "abcdefghij" becomes
            // "ab/cd/ef/ghij", using the platform separator.
            foreach( char chr in _key )
            {
                if( currentLength >= m_CacheDirLength.Value )
                {
                    currentLength = 0;
                    if( currentLevel < m_CacheDirLevels.Value )
                    {
                        cacheFilePathWithSeperators.Append( Path.DirectorySeparatorChar );
                        currentLevel++;
                    }
                }

                cacheFilePathWithSeperators.Append( chr );
                currentLength++;
            }

            // Drops a trailing separator, which can only come from the key's own last character,
            // since inserted separators are always followed by a key character.
            if( cacheFilePathWithSeperators[cacheFilePathWithSeperators.Length - 1] == Path.DirectorySeparatorChar )
                cacheFilePathWithSeperators.Remove( cacheFilePathWithSeperators.Length - 1, 1 );

            string root = m_CacheRoot.Value;
            string pathName = Path.Combine( root, cacheFilePathWithSeperators.ToString() );

            // The root is resolved to an absolute path ending in exactly one separator, using "."
            // when empty. This keeps a root named cache from matching a sibling directory named
            // cache2.
            string rootFullPath = Path.GetFullPath( String.IsNullOrEmpty( root ) ? "." : root )
                .TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar ) + Path.DirectorySeparatorChar;

            // Path.Combine returns the key part alone when it is rooted, and ".." segments can
            // climb out of the root. Comparing the resolved full paths, ignoring case, rejects
            // both with ArgumentException.
            if( !Path.GetFullPath( pathName ).StartsWith( rootFullPath, StringComparison.OrdinalIgnoreCase ) )
                throw new ArgumentException( String.Format( "entry key '{0}' resolves outside of CacheRoot", _key ) );

            return pathName;
        }

        /// <summary>
        /// checks/creates directory
        /// </summary>
        /// <param name='_cacheFileName'>file name</param>
        private static void mts_CheckDirectory( string _cacheFileName )
        {
            // CreateDirectory makes every missing level of the file's parent directory and does
            // nothing when it already exists.
            Directory.CreateDirectory( Path.GetDirectoryName( _cacheFileName ) );
        }

        /// <summary>
        /// default directory path length
        /// </summary>
        private const int DefaultCacheDirLength = 2;

        /// <summary>
        /// default directory hierarchy depth
        /// </summary>
        private const int DefaultCacheDirLevels = 3;

        /// <summary>
        /// default minimal file size
        /// </summary>
        private const int DefaultCacheMinFileSize = 1;

        /// <summary>
        /// default maximal file size (1 MB)
        /// </summary>
        private const int DefaultCacheMaxFileSize = 1048576;

        /// <summary>
        /// directory path length
        /// </summary>
        private readonly IntBox m_CacheDirLength = new IntBox( DefaultCacheDirLength );

        /// <summary>
        /// directory hierarchy depth
        /// </summary>
        private readonly IntBox m_CacheDirLevels = new IntBox( DefaultCacheDirLevels );

        /// <summary>
        /// minimal file size
        /// </summary>
        private readonly IntBox m_CacheMinFileSize = new IntBox( DefaultCacheMinFileSize );

        /// <summary>
        /// maximal file size
        /// </summary>
        private readonly IntBox m_CacheMaxFileSize = new IntBox( DefaultCacheMaxFileSize );

        /// <summary>
        /// root folder
        /// </summary>
        private readonly StringBox m_CacheRoot = new StringBox( String.Empty );

        #endregion //nonpublic
    }
}
