using System;

namespace Core
{
	/// <summary>
	/// Request events, one bit each in HttpApplication order (RequestContext.Advance compares them
	/// as numbers); a module's mask names the events it works in. The other names are aliases.
	/// Not marked [Flags]: with its zero-valued aliases Mono's ToString would list them all.
	/// </summary>
	internal enum CachePolicyFlags
	{
		None = 0,
		BeginRequest = 1 << 0,
		AuthenticateRequest = 1 << 1,
		PostAuthenticateRequest = 1 << 2,
		AuthorizeRequest = 1 << 3,
		PostAuthorizeRequest = 1 << 4,
		ResolveRequestCache = 1 << 5,
		PostResolveRequestCache = 1 << 6,
		MapRequestHandler = 1 << 7,
		PostMapRequestHandler = 1 << 8,
		AcquireRequestState = 1 << 9,
		PostAcquireRequestState = 1 << 10,
		PreRequestHandlerExecute = 1 << 11,
		PostRequestHandlerExecute = 1 << 12,
		ReleaseRequestState = 1 << 13,
		PostReleaseRequestState = 1 << 14,
		UpdateRequestCache = 1 << 15,
		PostUpdateRequestCache = 1 << 16,
		EndRequest = 1 << 17,
		PreSendRequestHeaders = 1 << 18,
		PreSendRequestContent = 1 << 19,

		Received = BeginRequest,
		PreHandleRequest = PreRequestHandlerExecute,

		Global = BeginRequest,
		limit = BeginRequest,
		Request = AuthenticateRequest,
		AuthenticationModule = AuthenticateRequest,
		Other = AuthenticateRequest,
		Access = AuthorizeRequest,
		C = PostResolveRequestCache,
		TypeChecker = PostResolveRequestCache,
		v65 = BeginRequest | ResolveRequestCache,
		Realtime = PostMapRequestHandler,
		Extension = PostMapRequestHandler,
		XSendFileModule = PostRequestHandlerExecute,
		CmdTableInModules = PostReleaseRequestState,
		ContentFilter = PostReleaseRequestState,
		Output = PostReleaseRequestState,
		filter = PostReleaseRequestState,
		output = EndRequest,
		LogConfigModule = EndRequest,
		Response = PreSendRequestHeaders,
		Direct = None,

		// Modules/ spellings (f.ModuleCategory).
		Standard = BeginRequest,
		Normal = BeginRequest,
		Connection = BeginRequest,
		CUSTOM_MOD = BeginRequest,
		MODULE_CLASS_2 = BeginRequest,
		RUNWAY_MAP_URI_TO_INTERNAL = BeginRequest,
		Authorization = AuthorizeRequest,
		Caching = ResolveRequestCache,
		Mime = PostResolveRequestCache,
		RUNWAY_MIMIC_DIRECTORY = PostMapRequestHandler,
		Filter = PostReleaseRequestState,
		FILTER_MOD = PostReleaseRequestState,
		Logging = EndRequest,
		Headers = PreSendRequestHeaders,
		MODULE_CLASS_1 = None,
		MODULE_CLASS_3 = None,
		Configuration = None,
		Base = None,
		Flag = PostReleaseRequestState,
	}

	/// <summary>
	/// How a directive takes its arguments (Apache's cmd_how); the other names are aliases.
	/// </summary>
	internal enum ContentCategory
	{
		RawArgs,
		Take1,
		Take2,
		Take12,
		Take23,
		TakeOneOrMore,
		Flag,
		Iterate,
		Iterate2,

		RawLine = RawArgs,
		ServerConfig = RawArgs,
		Htaccess = RawArgs,
		PatternArgs = RawArgs,
		HeaderPatternArgs = RawArgs,
		DefineArgs = RawArgs,
		RootPerServerConfigOverride = RawArgs,
		TAKE1 = Take1,
		Single = Take1,
		SingleArg = Take1,
		SingleArgument = Take1,
		TakeOneArgument = Take1,
		TakeArg = Take1,
		Number = Take1,
		DirFileConf = Take1,
		TAKE2 = Take2,
		TwoArguments = Take2,
		Pair = Take2,
		TAKE23 = Take23,
		TAKE1orMORE = TakeOneOrMore,
		FLAG = Flag,
		Boolean = Flag,
		OnOff = Flag,
		FileConf = Flag,
		List = Iterate,
		Multiple = Iterate,
		RootPerServerConfig = Iterate2,

		// Modules/ spellings (f.DirectiveType).
		Raw = RawArgs,
		AnyNumberOfTokens = RawArgs,
		String = Take1,
		TakeFirst = Take1,
		TakeFlag = Take1,
		TakeFs = Take1,
		String1 = TakeOneOrMore,
		String2 = Take12,
		TakeFirstTwo = Take12,
		TakeOneOrTwo = Take12,
		Declare_0 = Take12,
		TakeLastTwo = Take2,
		TakeFss = Take2,
		Trace_0 = Take2,
		Proto_0 = Take23,
		ITERATE = Iterate,
		Multi = Iterate,
	}

	/// <summary>
	/// Where a directive may stand.
	/// </summary>
	[Flags]
	internal enum FileAccessFlags
	{
		ServerConfig = 1,
		VirtualHost = 2,
		Directory = 4,
		Location = 8,
		Htaccess = 16,
		All = ServerConfig | VirtualHost | Directory | Location | Htaccess,

		Main = ServerConfig,
		FromOneToTwo = ServerConfig | VirtualHost,
		ACCESS_CONF = Directory | Location,
		DirectoryAny = Directory | Location | Htaccess,
		Always = All,

		// Modules/ spellings (f.DirectiveScope).
		Core = All,
		Not_for_binding = All,
		DIR = Directory | Location | Htaccess,
		GLOBAL_ONLY = ServerConfig,
		RSRC_CONF = ServerConfig | VirtualHost,
	}

	/// <summary>
	/// What a module's per-context configuration decides for the request.
	/// </summary>
	internal enum Verdict
	{
		Continue,
		Done,
		Stop,
		Error,
		allow = Continue,
		Ok = Continue,
		Host = Continue,
	}

	/// <summary>
	/// Parse level of a configuration loader.
	/// </summary>
	internal enum RequestPhase
	{
		None,
		All,
	}

	internal enum RequestKind
	{
		NotDone,
		Success,
		DontCare,
	}
}
