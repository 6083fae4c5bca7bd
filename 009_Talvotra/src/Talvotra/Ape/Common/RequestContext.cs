/*
 * Builds an IRequestContext from a bare URL by wrapping an HttpRequest made from that URL and an
 * HttpResponse created without a writer. Most interface members return a constant (null, "", true
 * or false) or do nothing. Only the URL, cookies, response headers, the Items bag, ErrorString and
 * SubrequestLevel carry data. Callers can read and write Items and SubrequestLevel freely, and
 * other code can set ErrorString through the public field.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Xml.Serialization;

namespace Talvotra.Ape.Common
{
	internal class RequestContext : IRequestContext
	{
		public HttpRequest _HttpRequest;
		public HttpResponse _HttpResponse;
		public string _ErrorString = "";
		Dictionary<string, object> _Items = new Dictionary<string, object>();

		public RequestContext(string url, string filename = "", string queryString = "")
		{
			// The Uri constructor throws on a relative or malformed string, such as "/index.php".
			// In that case the URL is replaced by a fixed absolute one, so HttpRequest always
			// receives a URL that parses.
			try { new Uri(url); }
			catch(Exception) { url = "http://dummy"; }
			_HttpRequest = new HttpRequest(filename, url, queryString);
			_HttpResponse = new HttpResponse(null);
		}

		/// <summary>
		/// Util.getResponse is given this context, and its Headers are returned.
		/// </summary>
		NameValueCollection IRequestContext.ResponseHeaders { get { return Talvotra.Ape.Common.Util.getResponse(this).Headers; } }
		bool IRequestContext.AreResponseHeadersSent { get { return false; } }
		ERequestEvents IRequestContext.CurrentEvent { get { return ERequestEvents.ALL; } }
		/// <summary>
		/// Each read returns a new IISCacheStub, and every method on it does nothing.
		/// </summary>
		IIISCache IRequestContext.IISCache { get { return new IISCacheStub(); } }
		EIIsType IRequestContext.IISType { get { return EIIsType.Undefined; } }
		bool IRequestContext.InServerContext { get { return true; } }
		/// <summary>
		/// SubrequestLevel is the only settable member that keeps the value it is given. The
		/// setters on IsRegistered, IsSubrequestRequired, ModuleContext and ServerConfig discard
		/// their value.
		/// </summary>
		int IRequestContext.SubrequestLevel { get; set; }

		void IRequestContext.DisableKernelCache() { }
		string IRequestContext.ErrorString { get { return _ErrorString; } }
		Dictionary<string, object> IRequestContext.Items { get { return _Items; } }
		string IRequestContext.OriginalUrl { get { return _HttpRequest.Url.OriginalString; } }
		HttpCookieCollection IRequestContext.RequestCookies { get { return _HttpRequest.Cookies; } }
		bool IRequestContext.RewritePath(string url) { return true; }

		/// <summary>
		/// Drops everything from the first '?' onward, then collapses doubled slashes and doubled
		/// backslashes. String.Replace makes a single left-to-right pass, so "/a//b?x=1" becomes
		/// "/a/b", while "/a///b" becomes "/a//b".
		/// </summary>
		string IRequestContext.NormalizeUrl(string url)
		{
			int queryStringIndex = url.IndexOf('?');
			if(queryStringIndex != -1)
			{
				url = url.Substring(0, queryStringIndex);
			}

			url = url.Replace("//", "/");
			// The C# literal "\\\\" is two backslash characters, and it is replaced by one.
			url = url.Replace("\\\\", "\\");
			return url;
		}

		IDeveloper IRequestContext.Developer { get { return null; } }
		IEnv IRequestContext.ENV { get { return null; } }
		IHtaccess IRequestContext.Htaccess { get { return null; } }
		HttpApplication IRequestContext.HttpApplication { get { return null; } }
		bool IRequestContext.IsRegistered { get { return true; } set { } }
		bool IRequestContext.IsSubrequestRequired { get { return true; } set { } }
		bool IRequestContext.IsUrlChanged { get { return true; } }
		IHtaccess IRequestContext.MergedHtaccess { get { return null; } }
		ITalvotraModContext IRequestContext.ModuleContext { get { return null; } set { } }
		Dictionary<string, string> IRequestContext.ModuleNotes { get { return null; } }
		IHtaccess IRequestContext.ServerConfig { get { return null; } set { } }
		IStreamManager IRequestContext.StreamManager { get { return null; } }

		/// <summary>
		/// Control-flow and status calls such as redirects, status codes, events and logging are
		/// no-ops, and all getters here return fixed values.
		/// </summary>
		void IRequestContext.DoInternalRedirect() { }
		string IRequestContext.GetProxyUrl() { return ""; }
		string IRequestContext.GetRequestUri() { return ""; }
		string IRequestContext.GetServerVariable(string name) { return ""; }
		bool IRequestContext.IsChunkedEncoding() { return false; }
		bool IRequestContext.IsContentEncodingGzip() { return false; }
		bool IRequestContext.IsContentTypeTextHtml() { return false; }
		bool IRequestContext.IsDeveloperEnabled() { return false; }
		bool IRequestContext.IsEmbedded() { return true; }
		bool IRequestContext.IsEventDone() { return true; }
		bool IRequestContext.IsProxyRequest() { return false; }
		bool IRequestContext.IsRequestDone() { return true; }
		void IRequestContext.Return500() { }
		void IRequestContext.ReturnStatus(int code, string location) { }
		void IRequestContext.ReturnStatus(int code, string location, string customBodyPart) { }
		void IRequestContext.SendCustom404(string errorMessage, string name, string code, string returnUrl) { }
		void IRequestContext.SetApeRequestDone() { }
		void IRequestContext.SetAuthDone() { }
		void IRequestContext.SetEventDone() { }
		void IRequestContext.SetHandler(EHandlerType handlerType) { }
		void IRequestContext.SetRequestDone() { }
		void IRequestContext.SetRequestError() { }
		void IRequestContext.SetServerVariable(string name, string value) { }
		void IRequestContext.SetUnregistered() { }
		void IRequestContext.Subscribe(string moduleName, ERequestEvents requestEvents) { }
		void IRequestContext.UnSubscribe(string moduleName, ERequestEvents requestEvents) { }
		void IRequestContext.WriteServerLog(ELogLevel logLevel, object context, string formatString, params object[] args) { }

		private class IISCacheStub : IIISCache
		{
			void IIISCache.AddVaryByHeaders(string value) {}
			void IIISCache.SetNoServerCaching() {}
			void IIISCache.AddVaryByParams(string s) {}
		}
	}
}
