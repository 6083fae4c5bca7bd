using System.Collections.Specialized;
using Core;

namespace Modules
{
	internal sealed class LogIoEntry : ApeModules.LoggerBase, Core.IPolicy
	{
		/// <summary>
		/// At the start of the request counts what came in and puts the counter over the response;
		/// at its end stores what went out, for the %I/%O/%B/%b items of the log formats.
		/// </summary>
		public Core.Verdict Evaluate(Core.IRequestContext context)
		{
			Ape.Web.RequestContext request = (Ape.Web.RequestContext)context;
			System.Collections.Generic.Dictionary<string, object> items = request.ContextItems;
			if (request.State2 == Core.CachePolicyFlags.BeginRequest)
			{
				items[LogIoModule.HttpInputSizeKey] = (long)context.Request.TotalBytes;
				items[LogIoModule.RequestHeadersSizeKey] = (long)(context.Request.HttpMethod.Length + context.Request.RawUrl.Length + GetHeadersSize(context.Request.Headers));
				CountingStream counter = new CountingStream(context);
				counter.SetInnerStream(context.Response.Filter);
				context.Response.Filter = counter;
				items[LogIoModule.ModuleName] = counter;
			}
			else
			{
				CountingStream counter = items[LogIoModule.ModuleName] as CountingStream;
				items[LogIoModule.HttpOutputSizeKey] = counter == null ? 0L : counter.Written;
				items[LogIoModule.ResponseHeadersSizeKey] = (long)GetHeadersSize(context.Response.Headers);
			}
			return Core.Verdict.Continue;
		}
		public string Describe(bool bCompact)
		{
			return string.Empty;
		}

		public void Attach(Core.IPolicy b)
		{
		}

		public override string ToString()
		{
			return LogIoModule.ModuleName;
		}

		/// <summary>
		/// Estimates header bytes: name plus value plus 3 for ": " and the line break, e.g. "Host:
		/// a.b" gives 4+3+3 = 10.
		/// </summary>
		private static int GetHeadersSize(NameValueCollection headers)
		{
			int size = 0;
			foreach (string name in headers)
			{
				size += name.Length + headers[name].Length + 3;
			}
			return size;
		}
	}
}
