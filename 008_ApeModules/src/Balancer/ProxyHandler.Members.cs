/*
 * Forwards one ASP.NET request to a backend with HttpWebRequest and copies the answer back to the
 * client. The constructor takes its inputs from context.Items, and Execute moves the work to a
 * pool thread. Process picks a balancer member when the URL names a balancer, sends the headers
 * and body, then waits asynchronously for OnResponse. A failure goes to Fail, which marks the
 * member in error and may call Process again before answering 502. OnResponse and SendError race
 * on the finished flag, so whichever sets it first writes the response, cleans up and signals
 * completion.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using Core;
using Http;
using Talvotra.Ape;

namespace Balancer
{
	internal partial class ProxyHandler : Http.HandlerBase
	{
		private readonly string url;
		/// <summary>
		/// Counts failover retries. Fail compares it before incrementing, so with pool.maxAttempts
		/// 2 the checks see 0 and 1 and retry, then see 2 and answer 502: three tries in all.
		/// </summary>
		private int attempts;
		/// <summary>
		/// Stays 0 until OnResponse or SendError swaps in 1 with Interlocked.Exchange. The caller
		/// that loses the swap returns at once, so the response is completed only once.
		/// </summary>
		private int finished;

		/// <summary>
		/// Takes the target URL, the ProxyPass rule and the proxy configuration that
		/// ProxyConfig.Evaluate left in the request items.
		/// </summary>
		public ProxyHandler(HttpContext context, AsyncCallback cb, object extraData) : base(cb)
		{
			this.context = context;
			url = context.Items[EnvironmentKeys.ProxyUrlKey] as string;
			passRule = context.Items[EnvironmentKeys.ProxyPassRuleKey] as PassRule;
			proxyConfig = context.Items[EnvironmentKeys.ModProxyConfigKey] as ProxyConfig;
			upstreamEndpoint = context.Items[EnvironmentKeys.RequestContextKey] as IRequestContext;
			// Without a proxy configuration, BalancerSettings supplies the buffer size and
			// interval, and Max-Forwards defaults to 10. TimeoutSeconds is multiplied by 1000
			// because HttpWebRequest timeouts are in milliseconds, so 30 becomes 30000.
			bufferSize = proxyConfig != null ? proxyConfig.BufferSize : BalancerSettings.DefaultIoBufferSize;
			buffer = new byte[bufferSize];
			timeout = (proxyConfig != null ? proxyConfig.TimeoutSeconds : BalancerSettings.DefaultInterval) * 1000;
			limit = proxyConfig != null ? proxyConfig.MaxForwards : 10;
		}

		/// <summary>
		/// Forwards the request on a pool thread; the response completes the handler.
		/// </summary>
		public override void Execute()
		{
			ThreadPool.QueueUserWorkItem(delegate { Run(this); });
		}

		/// <summary>
		/// Picks the balancer member (if the URL names a balancer), sends the request and its body,
		/// and waits for the response with the ProxyTimeout.
		/// </summary>
		private void Process()
		{
			try
			{
				string target = url;
				if (target != null && BalancerSettings.IsBalancerUrl(target))
				{
					// The pool is looked up only while it is still null, so retries from Fail
					// reuse it and only choose a new member.
					if (pool == null && proxyConfig != null) pool = proxyConfig.ProxyOptions.FindBalancer(target);
					member = pool == null ? null : pool.AddMemberOrDefault(target, passRule, upstreamEndpoint);
					if (member == null)
					{
						error = "No balancer member available";
						SendError(HttpStatus.ServiceUnavailable);
						return;
					}
					int slash = target.IndexOf('/', 11);
					target = member + (slash < 0 ? "" : target.Substring(slash));
					member.ActiveRequests++;
					Log(ELogLevel.debug, string.Format("balancer member {0}", member));
				}
				// Started before the request is built, so the response time given to the member
				// includes connecting and uploading the body.
				stopwatch = Stopwatch.StartNew();
				request = (HttpWebRequest)WebRequest.Create(target);
				request.Method = context.Request.HttpMethod;
				request.Timeout = timeout;
				request.ReadWriteTimeout = timeout;
				if (!PrepareRequest())
				{
					SendBadGateway();
					return;
				}
				ConfigureExpect();
				if (context.Request.ContentLength > 0 || request.SendChunked)
				{
					using (Stream body = request.GetRequestStream())
					{
						CopyStream(context.Request.InputStream, body);
					}
					if (member != null) member.AddSent(context.Request.ContentLength);
				}
				RegisterTimeout(request.BeginGetResponse(OnResponse, this));
			}
			catch (Exception e)
			{
				Fail(e);
			}
		}

		private void OnResponse(IAsyncResult result)
		{
			try
			{
				response = (HttpWebResponse)request.EndGetResponse(result);
			}
			catch (WebException e)
			{
				// A WebException that carries a response, such as a backend 404 or 500, is relayed
				// like a normal answer. Only errors without a response reach Fail.
				response = e.Response as HttpWebResponse;
				if (response == null)
				{
					Fail(e);
					return;
				}
			}
			catch (Exception e)
			{
				Fail(e);
				return;
			}
			// Claimed only after the backend has answered. If SendError already completed the
			// request, this late response is dropped.
			if (Interlocked.Exchange(ref finished, 1) != 0) return;
			try
			{
				if (member != null)
				{
					member.ActiveRequests--;
					member.AddResponseTime((int)stopwatch.ElapsedMilliseconds);
					// Received bytes are added only for a positive declared length, so an answer
					// without Content-Length adds nothing.
					if (response.ContentLength > 0) member.AddReceived(response.ContentLength);
				}
				CopyResponseHeaders();
				responseStream = response.GetResponseStream();
				CopyStream(responseStream, context.Response.OutputStream);
			}
			catch (Exception e)
			{
				error = e.Message;
				Log(ELogLevel.error, string.Format("proxy response from {0}: {1}", url, error));
			}
			InternalCleanup();
			SignalRequestComplete();
		}

		/// <summary>
		/// A backend that cannot be reached: the member is put in error and, unless nofailover,
		/// another member is tried up to maxattempts times; otherwise 502.
		/// </summary>
		private void Fail(Exception e)
		{
			error = e.Message;
			Log(ELogLevel.error, string.Format("proxy to {0}: {1}", url, error));
			if (member != null)
			{
				member.ActiveRequests--;
				member.MarkError();
				member = null;
				// Retries only while pool.failover is false (the manager page shows this field
				// under Nofailover) and attempts is below maxAttempts. Each retry calls Process on
				// the same thread, after member was cleared so that a new one is chosen. A request
				// with no member goes straight to 502.
				if (pool != null && !pool.failover && attempts++ < pool.maxAttempts)
				{
					Process();
					return;
				}
			}
			SendBadGateway();
		}

		private bool CopyRequestHeaders()
		{
			foreach (string name in context.Request.Headers)
			{
				if (excludedRequestHeaders.Contains(name.ToLowerInvariant())) continue;
				if (!SetRequestHeader(name, context.Request.Headers[name])) return false;
			}
			string host = context.Request.Headers["Host"];
			if (proxyConfig != null && proxyConfig.PreserveHost && !string.IsNullOrEmpty(host)) request.Host = host;
			string forwardedFor = context.Request.Headers["X-Forwarded-For"];
			// The client address is appended to any incoming chain: a header value A from client B
			// becomes "A, B".
			request.Headers["X-Forwarded-For"] = string.IsNullOrEmpty(forwardedFor) ? context.Request.UserHostAddress : forwardedFor + ", " + context.Request.UserHostAddress;
			if (!string.IsNullOrEmpty(host)) request.Headers["X-Forwarded-Host"] = host;
			// Added only when the client sent no Max-Forwards and limit is not negative, so a
			// negative MaxForwards setting leaves the header out.
			if (context.Request.Headers["Max-Forwards"] == null && limit >= 0) request.Headers["Max-Forwards"] = limit.ToString();
			return true;
		}

		/// <summary>
		/// Each Set-Cookie of the backend with ProxyPassReverseCookieDomain/Path applied.
		/// </summary>
		private void CopyCookies()
		{
			string[] cookies = response.Headers.GetValues("Set-Cookie");
			if (cookies == null) return;
			foreach (string cookie in cookies)
			{
				context.Response.AppendHeader("Set-Cookie", proxyConfig.MapCookie(cookie));
			}
		}

		/// <summary>
		/// Nothing left to do: Location, Content-Location and URI are mapped before the copy
		/// (ProxyConfig.IsLocalAppContext, IsLocalHostedResource), and no directive adds headers.
		/// </summary>
		private void RewriteResponseHeaders()
		{
		}

		private void AddCustomResponseHeaders()
		{
		}

		private void SendError(HttpStatus status)
		{
			// Uses the same finished flag as OnResponse, so an error page is never written after a
			// relayed answer, nor twice.
			if (Interlocked.Exchange(ref finished, 1) != 0) return;
			try
			{
				if (request != null) request.Abort();
				string statusLine, body;
				HttpResponses.BuildErrorResponse(status, context.Request.Url.ToString(), context.Request.HttpMethod, error, out statusLine, out body);
				context.Response.Clear();
				context.Response.StatusCode = (int)status;
				context.Response.Write(body);
			}
			catch (Exception)
			{
			}
			// Reached even when writing the page threw, because that catch swallows everything, so
			// cleanup and completion always follow.
			InternalCleanup();
			SignalRequestComplete();
		}

		private void Log(ELogLevel level, string message)
		{
			if (upstreamEndpoint != null) upstreamEndpoint.Log(level, this, "{0}", message);
		}
	}
}
