/*
 * Gives modules one view of the current request: the current event, several configuration views,
 * shared item and note dictionaries, response headers and status control, URL rewriting, server
 * variables and stream filters. Progress is marked through Set calls; of these, only the request
 * and event flags have matching Is queries. Modules subscribe or unsubscribe by name for event
 * flags.
 */
using System;

using System.Collections.Generic;
using System.Collections.Specialized;

using System.Web;
using System.Web.Configuration;
using System.Web.Caching;

namespace Talvotra.Ape
{
	internal interface IRequestContext
	{
		ERequestEvents CurrentEvent { get; }

		HttpApplication HttpApplication { get; }
		IHtaccess Htaccess { get; }
		IHtaccess MergedHtaccess { get; }

		bool InServerContext { get; }

		Dictionary<string, Object> Items { get; }

		string OriginalUrl { get; }

		/// <summary>
		/// Both subrequest members are settable, so any holder of the context can change the level
		/// and the required flag.
		/// </summary>
		int SubrequestLevel { get; set; }
		bool IsSubrequestRequired { get; set; }

		IIISCache IISCache { get; }

		HttpCookieCollection RequestCookies { get; }

		void SetRequestDone();
		bool IsRequestDone();
		void SetAuthDone();
		void SetEventDone();
		bool IsEventDone();

		void Subscribe( string moduleName, ERequestEvents requestEvents );
		void UnSubscribe( string moduleName, ERequestEvents requestEvents );

		void WriteServerLog( ELogLevel logLevel, object context, string formatString, params object[] args );

		void Return500();
		/// <summary>
		/// The two ReturnStatus overloads differ only by an extra custom body part string.
		/// </summary>
		void ReturnStatus( int code, string location );
		void ReturnStatus( int code, string location, string customBodyPart );

		bool RewritePath( string url );
		string NormalizeUrl( string Url );

		string GetRequestUri();

		void DisableKernelCache();

		Dictionary<string, string> ModuleNotes { get; }
		NameValueCollection ResponseHeaders { get; }

		EIIsType IISType { get; }
		IHtaccess ServerConfig { get; set; }

		bool IsRegistered { get; set; }
		ITalvotraModContext ModuleContext { get; set; }

		void SetHandler( EHandlerType handlerType );

		bool IsDeveloperEnabled();

		void SetApeRequestDone();

		bool IsContentTypeTextHtml();

		bool IsContentEncodingGzip();

		bool IsChunkedEncoding();

		void SetRequestError();

		void SetUnregistered();

		void DoInternalRedirect();

		IStreamManager StreamManager { get; }
		IEnv ENV { get; }
		IDeveloper Developer { get; }

		string ErrorString { get; }
		bool IsUrlChanged { get; }

		bool IsProxyRequest();
		string GetProxyUrl();

		bool IsEmbedded();

		bool AreResponseHeadersSent { get; }

		string GetServerVariable( string name );

		void SetServerVariable( string name, string value );

		void SendCustom404( string errorMessage, string name, string code, string returnUrl );
	}
}
