using System;

namespace Talvotra.Ape
{
	/// <summary>
	/// AllowOverride classes (Apache's OR_*); the other names are aliases.
	/// </summary>
	[Flags]
	internal enum EAllowOverride
	{
		None = 0,
		Limit = 1,
		Options = 2,
		FileInfo = 4,
		AuthConfig = 8,
		Indexes = 16,
		All = Limit | Options | FileInfo | AuthConfig | Indexes,

		options = Options,
		OPTIONS = Options,
		AUTH_CONFIG = AuthConfig,
		AllowAuthConfig = AuthConfig,
		OR_AUTHCFG = AuthConfig,
		Authoritative = AuthConfig,
		OR_INDEXES = Indexes,
		AllowAll = All,
		Directory = All,
		directory = All,
		Indirectory = All,
		Not_allowed = None,
		RSRC_CONF = None,
	}

	/// <summary>
	/// HTTP methods of a &lt;Limit&gt; section, in the order of HttpResponses' method list.
	/// </summary>
	[Flags]
	internal enum ELimit
	{
		GET = 1 << 0,
		POST = 1 << 1,
		PUT = 1 << 2,
		DELETE = 1 << 3,
		CONNECT = 1 << 4,
		OPTIONS = 1 << 5,
		PATCH = 1 << 6,
		PROPFIND = 1 << 7,
		PROPPATCH = 1 << 8,
		MKCOL = 1 << 9,
		COPY = 1 << 10,
		MOVE = 1 << 11,
		LOCK = 1 << 12,
		UNLOCK = 1 << 13,
		HEAD = 1 << 14,
		TRACE = 1 << 15,
		All = (1 << 16) - 1,
	}

	/// <summary>
	/// Log levels in LogLevel order (CoreModuleNames casts the list index); the other names are aliases.
	/// </summary>
	internal enum ELogLevel
	{
		none,
		emerg,
		alert,
		crit,
		error,
		warn,
		notice,
		info,
		debug,

		Critical = crit,
		Error = error,
		ERROR = error,
		Warning = warn,
		WARN = warn,
		Warn = warn,
		Notice = notice,
		Info = info,
		Debug = debug,
		Trace = debug,
		Verbose = debug,
		RemoteContextDebug = debug,
	}

	/// <summary>
	/// Which worker Handler starts for a request; the other names are aliases.
	/// </summary>
	internal enum EHandlerType
	{
		Default,
		CopiedFilter,
		AhttpdCore,
		AhttpdProcessor,
		ApacheModule,
		ApacheModuleProcessor,
		IntegratedModule,

		UNKNOWN = AhttpdCore,
		SendAsIs = ApacheModule,
		ServerInfo = IntegratedModule,
		BalancerManager = ApacheModuleProcessor,
	}

	/// <summary>
	/// Options directive flags.
	/// </summary>
	[Flags]
	internal enum EOptions
	{
		None = 0,
		Indexes = 1,
		Includes = 2,
		IncludesNoExec = 4,
		FollowSymLinks = 8,
		SymLinksIfOwnerMatch = 16,
		ExecCgi = 32,
		MultiViews = 64,
		ShowErrorInResponse = 128,
		StopOnError = 256,
		SetRequestUri = 512,
		All = Indexes | Includes | IncludesNoExec | FollowSymLinks | SymLinksIfOwnerMatch | ExecCgi,
	}
}
