/*
 * Relays an incoming HttpContext request to an upstream HttpWebRequest and writes the upstream
 * status, headers and body back to the client. PrepareRequest sets connection behaviour,
 * credentials, the upstream proxy and the request headers, and SetRequestHeader turns header names
 * into typed request properties, with Range parsed by AddRangeHeader. CopyResponseHeaders returns
 * status and headers, sets IsChunked and charges header bytes to the balancer member. Failures
 * leave a message in error and return false; a timeout, registered once per handler, answers 502.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using Core;
using Talvotra.Ape;
using Http;

namespace Balancer
{
	internal partial class ProxyHandler : HandlerBase
	{
		public bool IsChunked;
		private static readonly List<string> excludedRequestHeaders;
		/// <summary>
		/// Compared against lowercased header names in CopyResponseHeaders, so entries must be
		/// lowercase.
		/// </summary>
		private static readonly List<string> excludedResponseHeaders;
		private byte[] responseBody;
		private readonly ProxyConfig proxyConfig;
		private readonly PassRule passRule;
		private BalancerPool pool;
		private BalancerMember member;
		private readonly IRequestContext upstreamEndpoint;
		private string error;
		private readonly bool copyAllHeaders;
		private readonly HttpContext context;
		private HttpWebRequest request;
		private HttpWebResponse response;
		private Stream responseStream;
		private readonly byte[] buffer;
		/// <summary>
		/// Guards RegisterTimeout so a handler registers at most one wait, even across several
		/// async steps.
		/// </summary>
		private bool waitRegistered;
		private readonly int timeout;
		private Stopwatch stopwatch;
		public static readonly string ProxyName;
		private readonly int bufferSize;
		private readonly int limit;
		public int BufferSize
		{
			get
			{
				return bufferSize;
			}
		}
		public byte[] ResponseBody
		{
			get
			{
				return responseBody;
			}
		}
		public IRequestContext UpstreamEndpoint
		{
			get
			{
				return upstreamEndpoint;
			}
		}
		static ProxyHandler()
		{
			ProxyName = "proxy";
			excludedRequestHeaders = new List<string>()
			{
				"trailer",
				"host",
				"connection",
				"via",
				"authorization",
				"expect"
			};
			excludedResponseHeaders = new List<string>()
			{
				"server",
				"date",
				"connection"
			};
		}
		public override string ToString()
		{
			return ProxyName;
		}
		/// <summary>
		/// The timeout is in milliseconds and fires once; if the handle is signalled first,
		/// OnTimeout runs with timedOut false and does nothing.
		/// </summary>
		private void RegisterTimeout(IAsyncResult result)
		{
			if (!waitRegistered)
			{
				ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, new WaitOrTimerCallback(OnTimeout), this, timeout, true);
				waitRegistered = true;
			}
		}
		private static void OnTimeout(object state, bool timedOut)
		{
			if (timedOut)
			{
				ProxyHandler handler = state as ProxyHandler;
				if (handler != null)
				{
					handler.error = "Time out";
					handler.SendBadGateway();
				}
			}
		}
		private static void Run(ProxyHandler handler)
		{
			handler.Process();
		}
		private bool PrepareRequest()
		{
			try
			{
				request.AllowAutoRedirect = false;
				// Keep-alive stays on only when Connection contains "Keep-Alive" with that exact
				// casing; a missing header or "keep-alive" turns it off.
				string connection = context.Request.Headers["Connection"];
				if (string.IsNullOrEmpty(connection))
				{
					request.KeepAlive = false;
				}
				else
				{
					if (connection.IndexOf("Keep-Alive") == -1)
					{
						request.KeepAlive = false;
					}
				}
				if (context.Items.Contains(EnvironmentKeys.ProxyCredentialKey))
				{
					NetworkCredential credential = context.Items[EnvironmentKeys.ProxyCredentialKey] as NetworkCredential;
					request.Credentials = credential;
				}
				request.UnsafeAuthenticatedConnectionSharing = true;
				// The group key is the client's address and port, so upstream connections, and
				// with the line above authenticated ones, are shared only among requests on the
				// same client connection.
				string groupName = string.Format("{0}:{1}", context.Request.UserHostAddress, context.Request.ServerVariables["REMOTE_PORT"]);
				request.ConnectionGroupName = groupName;
				if (proxyConfig != null)
				{
					WebProxy upstreamProxy = proxyConfig.GetProxyFor(request.RequestUri.AbsoluteUri);
					// Hosts that proxyConfig treats as local bypass the upstream proxy.
					if (upstreamProxy != null && !proxyConfig.IsLocalAddress(request.RequestUri.Host))
					{
						request.Proxy = upstreamProxy;
						this.Log(ELogLevel.RemoteContextDebug, string.Format("RemoteProxy:  {0}", request.Proxy));
					}
				}
				if (!CopyRequestHeaders())
				{
					return false;
				}
			}
			catch (Exception e)
			{
				// Any failure, including one thrown while copying headers, becomes error and a
				// false return instead of an exception.
				error = e.Message;
				return false;
			}
			return true;
		}
		/// <summary>
		/// ServicePoint is shared by requests to the same upstream endpoint, so this setting
		/// reaches them as well; a non-empty Expect other than 100-continue leaves it unchanged.
		/// </summary>
		private void ConfigureExpect()
		{
			if (proxyConfig == null)
			{
				return;
			}
			string expect = context.Request.Headers["Expect"];
			if (!(string.IsNullOrEmpty(expect)))
			{
				if (string.Equals(expect.Trim().ToLower(), "100-continue", StringComparison.OrdinalIgnoreCase))
				{
					request.ServicePoint.Expect100Continue = true;
					return;
				}
			}
			else
			{
				request.ServicePoint.Expect100Continue = false;
			}
		}
		private bool SetRequestHeader(string name, string value)
		{
			// HttpWebRequest makes some headers settable only through properties, hence this
			// mapping; Date, Host and Proxy-Connection are dropped, and a non-numeric
			// Content-Length throws to the caller.
			switch (name.ToLowerInvariant())
			{
				case "accept":
				{
					request.Accept = value;
					break;
				}
				case "connection":
				{
					request.Connection = value;
					break;
				}
				case "content-length":
				{
					request.ContentLength = int.Parse(value);
					break;
				}
				case "content-type":
				{
					request.ContentType = value;
					break;
				}
				case "expect":
				{
					request.Expect = value;
					break;
				}
				case "if-modified-since":
				{
					try
					{
						// An unparseable date is ignored and the header is simply not sent.
						request.IfModifiedSince = DateTime.Parse(value);
					}
					catch (Exception)
					{
					}
					break;
				}
				case "date":
				{
					break;
				}
				case "host":
				{
					break;
				}
				case "proxy-connection":
				{
					break;
				}
				case "range":
				{
					return AddRangeHeader(value);
				}
				case "referer":
				{
					request.Referer = value;
					break;
				}
				case "transfer-encoding":
				{
					// Only the exact lowercase value "chunked" switches on SendChunked; anything
					// else goes to TransferEncoding.
					if (value.Equals("chunked"))
					{
						request.SendChunked = true;
					}
					else
					{
						request.TransferEncoding = value;
					}
					break;
				}
				case "user-agent":
				{
					request.UserAgent = value;
					break;
				}
				default:
				{
					request.Headers.Add(name, value);
					break;
				}
			}
			return true;
		}
		/// <summary>
		/// For "bytes=0-99,-500" the unit is "bytes", "0-99" gives AddRange("bytes", 0, 99), and
		/// "-500" parses as -500, so AddRange(-500) asks for the last 500 bytes. Only the first
		/// range carries the unit, and "500-" gives AddRange(500).
		/// </summary>
		private bool AddRangeHeader(string value)
		{
			int separator;
			string unit;
			int from, to, dash;
			try
			{
				separator = value.IndexOf('=');
				// Rejects a value with no '=' or with an empty unit before '='.
				if (separator <= 0)
				{
					throw new Exception();
				}
				unit = value.Substring(0, separator);
				value = value.Substring(separator + 1);
				foreach (string part in value.Split(','))
				{
					dash = part.IndexOf('-');
					if (dash == -1)
					{
						throw new Exception();
					}
					if (dash == 0)
					{
						to = int.Parse(part);
						if (unit != null)
						{
							request.AddRange(unit, to);
							unit = null;
						}
						else
						{
							request.AddRange(to);
						}
					}
					else if (dash == part.Length - 1)
					{
						from = int.Parse(part.Substring(0, part.Length - 1));
						if (unit != null)
						{
							request.AddRange(unit, from);
							unit = null;
						}
						else
						{
							request.AddRange(from);
						}
					}
					else
					{
						from = int.Parse(part.Substring(0, dash));
						to = int.Parse(part.Substring(dash + 1));
						if (unit != null)
						{
							request.AddRange(unit, from, to);
							unit = null;
						}
						else
						{
							request.AddRange(from, to);
						}
					}
				}
			}
			catch (Exception)
			{
				// After the unit is stripped, value holds only the range list, so the message may
				// not show the full header.
				error = string.Format("Malformed header Range: {0}", value);
				return false;
			}
			return true;
		}
		private void CopyResponseHeaders()
		{
			context.Response.StatusCode = (int)response.StatusCode;
			context.Response.StatusDescription = response.StatusDescription;
			if (proxyConfig != null)
			{
				if (copyAllHeaders)
				{
					// Copies every upstream header except Via, matched with exact casing.
					foreach (string name in response.Headers)
					{
						if (!(name.Equals("Via")))
						{
							context.Response.AddHeader(name, response.Headers[name]);
						}
					}
				}
				else
				{
					// Both calls run only for their side effects on the response; their results
					// are ignored.
					proxyConfig.IsLocalAppContext(response, context);
					proxyConfig.IsLocalHostedResource(response, context);
					foreach (string name in response.Headers)
					{
						if (excludedResponseHeaders.Contains(name.ToLowerInvariant()))
						{
							continue;
						}
						if (name.ToLowerInvariant().Equals("set-cookie"))
						{
							// Set-Cookie is handed to CopyCookies rather than copied as a raw
							// header.
							CopyCookies();
						}
						else
						{
							context.Response.AddHeader(name, response.Headers[name]);
						}
					}
				}
				RewriteResponseHeaders();
				try
				{
					// Errors from custom headers are swallowed so they cannot stop the response.
					AddCustomResponseHeaders();
				}
				catch (Exception)
				{
				}
			}
			string transferEncoding = response.Headers["transfer-encoding"];
			if (!(string.IsNullOrEmpty(transferEncoding)))
			{
				if (transferEncoding.Equals("chunked", StringComparison.OrdinalIgnoreCase))
				{
					IsChunked = true;
				}
			}
			if (member != null)
			{
				// Estimates the status line size: for 200 OK, StatusCode.ToString() is "OK",
				// giving 9 + 9 + 2 + 1 + 2 + 2 = 25.
				member.AddReceived("HTTP/1.0 ".Length + 9 + response.StatusCode.ToString().Length + " ".Length + response.StatusDescription.Length + "\r\n".Length);
				foreach (string name in response.Headers)
				{
					// Each header counts its name, value and four bytes for ": " and CRLF.
					member.AddReceived(name.Length);
					member.AddReceived(response.Headers[name].Length);
					member.AddReceived(": \r\n".Length);
				}
			}
		}
		/// <summary>
		/// Reuses the handler's single buffer and returns once a read yields zero bytes.
		/// </summary>
		private void CopyStream(Stream source, Stream destination)
		{
			int read;
			while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
			{
				destination.Write(buffer, 0, read);
			}
		}
		/// <summary>
		/// Closes the upstream stream and drops references before base cleanup runs.
		/// </summary>
		protected override void InternalCleanup()
		{
			if (responseStream != null)
			{
				responseStream.Close();
			}
			request = null;
			response = null;
			responseStream = null;
			responseBody = null;
			base.InternalCleanup();
		}
		private void SendBadGateway()
		{
			this.SendError(HttpStatus.BadGateway);
		}
	}
}
