/*
 * Dispatches each request to an asynchronous worker chosen by the EHandlerType stored in
 * HttpContext.Items under ServerInfo.HandlerTypeVariable. Each worker is started before it is
 * returned as the IAsyncResult. When no type is stored, or it matches no case, null is returned.
 * ProcessRequest runs the same path synchronously by waiting on the worker's handle.
 */
using System;
using System.Web;
using Attributes;
using Http;
using Capture;
using Ape.Web;
using Balancer;
using ApeModules;

namespace Talvotra.Ape
{
	[Trial]
	class Handler : IHttpAsyncHandler
	{
		/// <summary>
		/// False makes ASP.NET create a new handler for each request instead of pooling one.
		/// </summary>
		public bool IsReusable
		{
			get { return false;  }
		}
		public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback cb, object extraData)
		{
			object obj = context.Items[ServerInfo.HandlerTypeVariable];

			if (obj != null)
			{
				switch((EHandlerType)obj)
				{
					
					case EHandlerType.CopiedFilter:
						{
							StaticFileHandler filter = new StaticFileHandler(context, cb);
							filter.Start();
							return filter;
						}
					case EHandlerType.AhttpdCore:
						{
							DefaultHandler core = new DefaultHandler(context, cb);
							core.Start();
							return core;
						}
					case EHandlerType.AhttpdProcessor:
						{
							// Only the proxy worker receives extraData.
							ProxyHandler processor = new ProxyHandler(context, cb, extraData);
							processor.Start();
							return processor;
						}
					
					// This is the type MimeConfig sets for the "send-as-is" handler value.
					case EHandlerType.ApacheModule:
						{
							Modules.SendAsIsModule apacheModule = new Modules.SendAsIsModule(context, cb);
							apacheModule.Start();
							return apacheModule;
						}
					case EHandlerType.IntegratedModule:
						{
							ServerInfoAsyncResult integratedModule = new ServerInfoAsyncResult(context, cb);
							integratedModule.Start();
							return integratedModule;
						}

					case EHandlerType.ApacheModuleProcessor:
						{

							ResourceHandler processor = new ResourceHandler(context, cb);
							processor.Start();
							return processor;
						}
				}
			}

			return null;
		}
		/// <summary>
		/// The synchronous form: starts the worker and waits for it.
		/// </summary>
		public void ProcessRequest(HttpContext context)
		{
			// The empty callback leaves completion to the wait below; a null result returns at
			// once.
			IAsyncResult result = BeginProcessRequest(context, delegate { }, null);
			if (result != null) result.AsyncWaitHandle.WaitOne();
		}
		public void EndProcessRequest(IAsyncResult result)
		{
						
		}
		public override string ToString()
		{
			return "Handler";
		}
	}
}
