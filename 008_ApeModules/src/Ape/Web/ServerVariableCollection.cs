using System.Collections.Specialized;
using Core;

namespace Ape.Web
{
    internal class ServerVariableCollection : NameValueCollection
    {
        private readonly IRequestContext _context;

        public ServerVariableCollection(IRequestContext o)
        {
            _context = o;
        }
        
        public override string Get(string name)
        {
            return _context.Request.ServerVariables.Get(name);
        }
    }
}
