namespace Talvotra.Ape
{
	internal interface IHtaccess
	{
		void				AddCacheDependency( string Path );

		/// <summary>
		/// Unlike GetModuleContext, this creates the context when it does not exist yet.
		/// </summary>
		ITalvotraModContext GetOrCreateModuleContext( string moduleName );
		ITalvotraModContext GetModuleContext( string moduleIdentifier );

		string ConfigDirectory { get; }
		string ConfigLocation { get; }

		string SearchPattern { get; }

		EParseLevel	ParseLevel { get; }

		/// <summary>
		/// parse single directive
		/// </summary>
		bool ParseLine( string line, ref string error );

		/// <summary>
		/// Maps a path given in a directive to a full path.
		/// </summary>
		string	GetAbsolutePath( string path );

		/// <summary>
		/// transforms relative path to fully qualified one e.g. /dir1/dir2/../dir3/file => /dir1/dir3/file
		/// if path contains "..", than it should point to location under ape's root folder e.g if incorrect assumes that ape's root is c:\
		/// "/dir1/dir2/../../../file" =&gt; /file
		/// </summary>
		string GetAbsoluteLocation( string path );

		/// <summary>
		/// Tells whether this configuration belongs to a virtual host rather than to a directory.
		/// </summary>
		bool IsVirtualHost();
	}
}
