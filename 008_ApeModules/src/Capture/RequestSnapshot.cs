using System;
using System.Collections.Generic;
using System.Web;

namespace Capture
{
	/// <summary>
	/// Retains all trace data
	/// </summary>
	internal sealed class RequestSnapshot
	{
		/// <summary>
		/// HTTP headers of the request.
		/// </summary>
		public Dictionary<string, string> RequestHeaders { get; set; }
		/// <summary>
		/// HTTP cookies of the request.
		/// </summary>
		public List<HttpCookie> RequestCookies { get; set; }
		/// <summary>
		/// HTTP headers of the response.
		/// </summary>
		public Dictionary<string, string> ResponseHeaders { get; set; }
		/// <summary>
		/// HTTP cookies of the response.
		/// </summary>
		public List<HttpCookie> ResponseCookies { get; set; }
		/// <summary>
		/// General data.
		/// </summary>
		public Dictionary<string, string> General { get; set; }
		/// <summary>
		/// Environment variables.
		/// </summary>
		public Dictionary<string, string> ApeEnviromentVariables { get; set; }
		/// <summary>
		/// Per-request data.
		/// </summary>
		public Dictionary<string, object> ApeRequest { get; set; }
		/// <summary>
		/// HTTP protocol variables of the current request.
		/// </summary>
		public Dictionary<string, string> ServerVariables { get; set; }
		/// <summary>
		/// Request timing data.
		/// </summary>
		public Dictionary<string, DateTime> Timing { get; set; }
		/// <summary>
		/// Processor log data.
		/// </summary>
		public Dictionary<string, string> Logs { get; set; }
		/// <summary>
		/// Raw data.
		/// </summary>
		public Dictionary<string, string> Raw { get; set; }
		/// <summary>
		/// Config data.
		/// </summary>
		public Dictionary<string, string> Config { get; set; }
	}
}
