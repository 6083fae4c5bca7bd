/*
 * Server-level virtual host, fixed to server-config access, that answers every request by ending
 * it at once.
 */
using Core;

namespace Ape.Web {
	internal class ServerBlock: VirtualHost {
		public ServerBlock(RequestContext2 context, string name, string hosts): base(context, name, hosts, FileAccessFlags.ServerConfig) {
		}
		public override Verdict HandleRequest(RequestContext request) {
			request.End();
			return Verdict.Done;
		}
	}
}
