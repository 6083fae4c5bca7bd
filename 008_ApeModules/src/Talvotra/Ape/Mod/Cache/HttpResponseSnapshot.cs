using System;
using System.Collections.Specialized;
using System.Web;

namespace Talvotra.Ape.Mod.Cache
{
    [Serializable]
    class HttpResponseSnapshot
    {
        public int CalculateSize()
        {
            int byteCount = _body.Length;
            for (int i = 0; i < _headers.Count; i++)
            {
                // Each header counts as name plus value plus the four characters of ": \r\n", so
                // "Age" with "5" adds 8.
                byteCount += _headers.Keys[i].Length + _headers[i].Length + ": \r\n".Length;
            }
            return byteCount;

        }

        private readonly byte[] _body;
        private readonly NameValueCollection _headers;
    }
}
