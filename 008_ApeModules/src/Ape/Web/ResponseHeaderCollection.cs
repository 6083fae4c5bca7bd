/*
 * A name-value collection whose Add sends each pair to the wrapped context's response as a header
 * and does not store it in the collection.
 */
using System.Collections.Specialized;
using Core;

namespace Ape.Web
{
    internal class ResponseHeaderCollection : NameValueCollection
    {
        private readonly IRequestContext _context;

        public ResponseHeaderCollection(IRequestContext o)
        {
            _context = o;
        }

        public override void Add(string name, string value)
        {
            _context.Response.AddHeader(name, value);
        }
    }
}
