using System;
using System.Web;

namespace Balancer
{
	internal partial class ProxyHandler : Http.HandlerBase
	{
		// Not in the first commit: written with the module.
		public ProxyHandler(HttpContext context, AsyncCallback cb, object extraData) : base(cb) { throw new NotImplementedException(); }
		// Not in the first commit: written with the module.
		public override void Execute() { throw new NotImplementedException(); }
	}
}
