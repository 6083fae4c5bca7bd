/*
 * Maps HTTP status values to status-line text and to HTML message templates, and builds an error
 * page from them. The static constructor fills both dictionaries once, before any member is used.
 * BuildErrorResponse looks up the status, fills the message placeholders with the HTML-encoded URL
 * and method and the raw details, and then wraps the result in a page template with the status
 * line and its reason phrase. The class also exposes the CRLF line ending as text and as bytes,
 * and a list of method names.
 */
using System;
using System.Collections.Generic;
namespace Http {
internal class HttpResponses {
	/// <summary>
	/// CR followed by LF ends each HTTP header line; NewLineBytes holds the same two characters as
	/// bytes for writing straight to a byte stream.
	/// </summary>
	public static readonly string NewLine = "\r\n";
	public static readonly byte[] NewLineBytes = {(byte)0x0d, (byte)0x0a};
	/// <summary>
	/// Supplies both the status line and, with its code cut off, the page heading; a status missing
	/// from this table is reported with the 500 line.
	/// </summary>
	private static readonly Dictionary<HttpStatus, string> statusLines = new Dictionary<HttpStatus, string>();
	/// <summary>
	/// Templates use composite-format placeholders: {0} and {2} both receive the HTML-encoded URL,
	/// {1} the encoded method, and {3} the details exactly as passed. A status with no entry here
	/// gets an empty message.
	/// </summary>
	private static readonly Dictionary<HttpStatus, string> statusMessages = new Dictionary<HttpStatus, string>();
	/// <summary>
	/// Sixteen method names, in the order written here.
	/// </summary>
	private static readonly List<string> methods = new List<string>(new string[] {"GET", "POST", "PUT", "DELETE", "CONNECT", "OPTIONS", "PATCH", "PROPFIND", "PROPPATCH", "MKCOL", "COPY", "MOVE", "LOCK", "UNLOCK", "HEAD", "TRACE"});
	/// <summary>
	/// Runs once before the first use of any static member. Dictionary.Add throws on a duplicate
	/// key, so each status can be added only once to each table; such an exception would surface as
	/// a TypeInitializationException and leave the class unusable.
	/// </summary>
	static HttpResponses() {
		statusLines.Add(HttpStatus.Continue, "100 Continue");
		statusLines.Add(HttpStatus.SwitchingProtocols, "101 Switching Protocols");
		statusLines.Add(HttpStatus.Processing, "102 Processing");
		statusLines.Add(HttpStatus.OK, "200 OK");
		statusLines.Add(HttpStatus.Created, "201 Created");
		statusLines.Add(HttpStatus.Accepted, "202 Accepted");
		statusLines.Add(HttpStatus.NonAuthoritativeInformation, "203 Non-Authoritative Information");
		statusLines.Add(HttpStatus.NoContent, "204 No Content");
		statusLines.Add(HttpStatus.ResetContent, "205 Reset Content");
		statusLines.Add(HttpStatus.PartialContent, "206 Partial Content");
		statusLines.Add(HttpStatus.MultiStatus, "207 Multi-Status");
		statusLines.Add(HttpStatus.MultipleChoices, "300 Multiple Choices");
		statusLines.Add(HttpStatus.MovedPermanently, "301 Moved Permanently");
		statusLines.Add(HttpStatus.Found, "302 Found");
		statusLines.Add(HttpStatus.SeeOther, "303 See Other");
		statusLines.Add(HttpStatus.NotModified, "304 Not Modified");
		statusLines.Add(HttpStatus.UseProxy, "305 Use Proxy");
		statusLines.Add(HttpStatus.Unused306, "306 unused");
		statusLines.Add(HttpStatus.TemporaryRedirect, "307 Temporary Redirect");
		statusLines.Add(HttpStatus.BadRequest, "400 Bad Request");
		statusLines.Add(HttpStatus.Unauthorized, "401 Authorization Required");
		statusLines.Add(HttpStatus.PaymentRequired, "402 Payment Required");
		statusLines.Add(HttpStatus.Forbidden, "403 Forbidden");
		statusLines.Add(HttpStatus.NotFound, "404 Not Found");
		statusLines.Add(HttpStatus.MethodNotAllowed, "405 Method Not Allowed");
		statusLines.Add(HttpStatus.NotAcceptable, "406 Not Acceptable");
		statusLines.Add(HttpStatus.ProxyAuthenticationRequired, "407 Proxy Authentication Required");
		statusLines.Add(HttpStatus.RequestTimeout, "408 Request Time-out");
		statusLines.Add(HttpStatus.Conflict, "409 Conflict");
		statusLines.Add(HttpStatus.Gone, "410 Gone");
		statusLines.Add(HttpStatus.LengthRequired, "411 Length Required");
		statusLines.Add(HttpStatus.PreconditionFailed, "412 Precondition Failed");
		statusLines.Add(HttpStatus.RequestEntityTooLarge, "413 Request Entity Too Large");
		statusLines.Add(HttpStatus.RequestUriTooLong, "414 Request-URI Too Large");
		statusLines.Add(HttpStatus.UnsupportedMediaType, "415 Unsupported Media Type");
		statusLines.Add(HttpStatus.RequestedRangeNotSatisfiable, "416 Requested Range Not Satisfiable");
		statusLines.Add(HttpStatus.ExpectationFailed, "417 Expectation Failed");
		statusLines.Add(HttpStatus.Unused418, "418 unused");
		statusLines.Add(HttpStatus.Unused419, "419 unused");
		statusLines.Add(HttpStatus.Unused420, "420 unused");
		statusLines.Add(HttpStatus.Unused421, "421 unused");
		statusLines.Add(HttpStatus.UnprocessableEntity, "422 Unprocessable Entity");
		statusLines.Add(HttpStatus.Locked, "423 Locked");
		statusLines.Add(HttpStatus.FailedDependency, "424 Failed Dependency");
		statusLines.Add(HttpStatus.NoCode, "425 No code");
		statusLines.Add(HttpStatus.UpgradeRequired, "426 Upgrade Required");
		statusLines.Add(HttpStatus.InternalServerError, "500 Internal Server Error");
		statusLines.Add(HttpStatus.NotImplemented, "501 Method Not Implemented");
		statusLines.Add(HttpStatus.BadGateway, "502 Bad Gateway");
		statusLines.Add(HttpStatus.ServiceUnavailable, "503 Service Temporarily Unavailable");
		statusLines.Add(HttpStatus.GatewayTimeout, "504 Gateway Time-out");
		statusLines.Add(HttpStatus.HttpVersionNotSupported, "505 HTTP Version Not Supported");
		statusLines.Add(HttpStatus.VariantAlsoNegotiates, "506 Variant Also Negotiates");
		statusLines.Add(HttpStatus.InsufficientStorage, "507 Insufficient Storage");
		statusLines.Add(HttpStatus.Unused508, "508 unused");
		statusLines.Add(HttpStatus.Unused509, "509 unused");
		statusLines.Add(HttpStatus.NotExtended, "510 Not Extended");
		// Only the statuses added from here on get a message; codes such as 200 or 100 format to
		// empty text in BuildErrorResponse.
		statusMessages.Add(HttpStatus.MovedPermanently, "<p>The document has moved <a href=\"{0}\">here</a>.</p>\n");
		statusMessages.Add(HttpStatus.Found, "<p>The document has moved <a href=\"{0}\">here</a>.</p>\n");
		statusMessages.Add(HttpStatus.TemporaryRedirect, "<p>The document has moved <a href=\"{0}\">here</a>.</p>\n");
		statusMessages.Add(HttpStatus.SeeOther, "<p>The answer to your request is located <a href=\"{0}\">here</a>.</p>\n");
		statusMessages.Add(HttpStatus.UseProxy, "<p>This resource is only accessible through the proxy\n{0}<br />\nYou will need to configure your client to use that proxy.</p>\n");
		statusMessages.Add(HttpStatus.ProxyAuthenticationRequired, "<p>This server could not verify that you\nare authorized to access the document\nrequested.  Either you supplied the wrong\ncredentials (e.g., bad password), or your\nbrowser doesn't understand how to supply\nthe credentials required.</p>\n");
		statusMessages.Add(HttpStatus.Unauthorized, "<p>This server could not verify that you\nare authorized to access the document\nrequested.  Either you supplied the wrong\ncredentials (e.g., bad password), or your\nbrowser doesn't understand how to supply\nthe credentials required.</p>\n");
		// This message has no placeholder, so no request values appear in it.
		statusMessages.Add(HttpStatus.BadRequest, "<p>Your browser sent a request that this server could not understand.<br />\nerror-notes</p>\n");
		statusMessages.Add(HttpStatus.Forbidden, "<p>You don't have permission to access {2}\non this server.</p>\n");
		statusMessages.Add(HttpStatus.NotFound, "<p>The requested URL {2} was not found on this server.</p>\n");
		statusMessages.Add(HttpStatus.MethodNotAllowed, "<p>The requested method {1} is not allowed for the URL {2}.</p>\n");
		statusMessages.Add(HttpStatus.NotAcceptable, "<p>An appropriate representation of the requested resource {2} could not be found on this server.</p>\n");
		// {3} is the only slot filled from details, and it is inserted without HTML encoding, so
		// list items passed in details reach the page as markup; {0} here receives the encoded
		// URL.
		statusMessages.Add(HttpStatus.MultipleChoices, "<h1>Multiple Choices</h1>The document name you requested (<code>{0}</code>) could not be found on this server. However, we found documents with names similar to the one you requested.<p>Available documents: <ul>{3}<ul>");
		statusMessages.Add(HttpStatus.LengthRequired, "<p>A request of the requested method {1} requires a valid Content-length.<br />\n");
		statusMessages.Add(HttpStatus.PreconditionFailed, "<p>The precondition on the request for the URL {2} evaluated to false.</p>\n");
		// Method and URL fill {1} and {2}; for example, method "PATCH" and URL "/a" give "<p>PATCH
		// to /a not supported.<br />".
		statusMessages.Add(HttpStatus.NotImplemented, "<p>{1} to {2} not supported.<br />\n");
		statusMessages.Add(HttpStatus.BadGateway, "<p>The proxy server received an invalid response from an upstream server.<br />");
		statusMessages.Add(HttpStatus.VariantAlsoNegotiates, "<p>A variant for the requested resource\n<pre>\n{1}\n</pre>\nis itself a negotiable resource. This indicates a configuration error.</p>\n");
		statusMessages.Add(HttpStatus.RequestTimeout, "<p>Server timeout waiting for the HTTP request from the client.</p>\n");
		statusMessages.Add(HttpStatus.Gone, "<p>The requested resource<br />{2}<br />\nis no longer available on this server and there is no forwarding address.\nPlease remove all references to this resource.</p>\n");
		statusMessages.Add(HttpStatus.RequestEntityTooLarge, "The requested resource<br />{2}<br />\n does not allow request data with {1} requests, or the amount of data provided in\n the request exceeds the capacity limit.\n");
		statusMessages.Add(HttpStatus.RequestUriTooLong, "<p>The requested URL's length exceeds the capacity\n limit for this server.<br />\n");
		statusMessages.Add(HttpStatus.UnsupportedMediaType, "<p>The supplied request data is not in a format\nacceptable for processing by this resource.</p>\n");
		statusMessages.Add(HttpStatus.RequestedRangeNotSatisfiable, "<p>None of the range-specifier values in the Range\nrequest-header field overlap the current extent\nof the selected resource.</p>\n");
		statusMessages.Add(HttpStatus.UnprocessableEntity, "<p>The server understands the media type of the\nrequest entity, but was unable to process the\ncontained instructions.</p>\n");
		statusMessages.Add(HttpStatus.Locked, "<p>The requested resource is currently locked.\nThe lock must be released or proper identification\ngiven before the method can be applied.</p>\n");
		statusMessages.Add(HttpStatus.FailedDependency, "<p>The method could not be performed on the resource\nbecause the requested action depended on another\naction and that other action failed.</p>\n");
		statusMessages.Add(HttpStatus.UpgradeRequired, "<p>The requested resource can only be retrieved\nusing SSL.  The server is willing to upgrade the current\nconnection to SSL, but your client doesn't support it.\nEither upgrade your client, or try requesting the page\nusing https://\n");
		statusMessages.Add(HttpStatus.InsufficientStorage, "<p>The method could not be performed on the resource\nbecause the server is unable to store the\nrepresentation needed to successfully complete the\nrequest.  There is insufficient free space left in\nyour storage allocation.</p>\n");
		statusMessages.Add(HttpStatus.ServiceUnavailable, "<p>The server is temporarily unable to service your\nrequest due to maintenance downtime or capacity\nproblems. Please try again later.</p>\n");
		statusMessages.Add(HttpStatus.GatewayTimeout, "<p>The proxy server did not receive a timely response\nfrom the upstream server.</p>\n");
		statusMessages.Add(HttpStatus.NotExtended, "<p>A mandatory extension policy in the request is not\naccepted by the server for this resource.</p>\n");
		statusMessages.Add(HttpStatus.InternalServerError, "<p>The server encountered an internal error or\nmisconfiguration and was unable to complete\nyour request.</p>\n<p>Please contact the server administrator,\n and inform them of the time the error occurred,\nand anything you might have done that may have\ncaused the error.</p>\n<p>More information about this error may be available\nin the server error log.</p>\n");
	}
	/// <summary>
	/// On return both out values are set: statusLine from the table or the 500 fallback, and body
	/// as the finished HTML page.
	/// </summary>
	public static void BuildErrorResponse(HttpStatus status, string url, string method, string details, out string statusLine, out string body) {
		string message;
		// A status with no template leaves message empty, so the formatted text is empty unless
		// the 404 extra is appended.
		if (!statusMessages.TryGetValue(status, out message)) {
			message = "";
		}
		// An unknown status still gets a message lookup of its own, but its status line reads as
		// 500.
		if (!statusLines.TryGetValue(status, out statusLine)) {
			statusLine = "500 Internal Server Error";
		}
		// Encoding turns characters such as <, > and & in the URL and method into entities, so
		// they show as text rather than markup; a URL of "/x<y" is inserted as "/x&lt;y".
		string encodedUrl = System.Web.HttpUtility.HtmlEncode(url);
		string encodedMethod = System.Web.HttpUtility.HtmlEncode(method);
		// The encoded URL is passed twice so that templates can use either {0} or {2}. Every
		// template here uses braces only as placeholders 0 to 3, and the four-element array covers
		// them all. Example: NotFound with URL "/a" gives "<p>The requested URL /a was not found
		// on this server.</p>\n".
		string text = Helpers.Format(message, new object[] {encodedUrl, encodedMethod, encodedUrl, details});
		// The 404 resource text goes after the formatted message, so it is passed to the page
		// template as part of the third argument.
		if (status == HttpStatus.NotFound) text += Talvotra.Ape.ApeCustomStatusResources.details404;
		// The heading drops the first four characters of the status line, so "404 Not Found"
		// becomes "Not Found". This relies on every status line starting with a three-digit code
		// and a space, including the fallback.
		// The page is the custom status template (ApeCustomStatusResources), which nothing read.
		body = Helpers.Format(Talvotra.Ape.ApeCustomStatusResources.statustemplate, statusLine, Helpers.SubstringFrom(statusLine, 4), text);
	}
	/// <summary>
	/// Returns the same list each time rather than a copy, so a change made through one caller is
	/// seen by every other caller.
	/// </summary>
	public static List<string> HttpMethods {
		get {
			return methods;
		}
	}
	internal class Helpers {
		/// <summary>
		/// string.Format throws FormatException when a placeholder index exceeds the array, and
		/// ArgumentNullException on a null format.
		/// </summary>
		internal static string Format(string format, object[] args) {
			return string.Format(format, args);
		}
		/// <summary>
		/// Substring throws ArgumentOutOfRangeException if start is past the end of the string;
		/// every status line in the table, and the fallback, is longer than four characters.
		/// </summary>
		internal static string SubstringFrom(object value, int start) {
			return ((string)(value)).Substring(start);
		}
		/// <summary>
		/// The three arguments fill {0}, {1} and {2}, in that order.
		/// </summary>
		internal static string Format(string format, object arg0, object arg1, object arg2) {
			return string.Format(format, arg0, arg1, arg2);
		}
	}
}
}
