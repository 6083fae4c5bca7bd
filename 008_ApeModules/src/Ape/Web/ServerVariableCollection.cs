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
        
        /// <summary>
        /// A variable set on this wrapper, else the host's server variable.
        /// </summary>
        public override string Get(string name)
        {
            return base.Get(name) ?? _context.Request.ServerVariables.Get(name);
        }
    }
}
