using Core;

namespace Ape.Web
{
	internal partial class BaseHandler : IPolicy
	{
		public void Attach(IPolicy parent)
		{
		}
	}
}
