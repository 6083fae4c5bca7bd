/*
 * Captures a response body and its headers as a cache entry with an absolute expiry time.
 * ReadHeaders filters the headers to store, WriteTo replays the body and headers onto a later
 * response, and IsEnabled reports whether the entry is still fresh. CalculateSize estimates the
 * stored bytes.
 */
using System;
using System.Collections.Specialized;
using System.Web;

namespace Talvotra.Ape.Mod.Cache
{
    [Serializable]
    class HttpResponseSnapshot : ApeCache.IRuleResult
    {
        public HttpResponseSnapshot(byte[] body, NameValueCollection headers, int timeout)
        {
            _body = body;
            _headers = headers;
            // The expiry is fixed in UTC at construction, so a timeout of 60 keeps IsEnabled true
            // for the next 60 seconds.
            _expires = DateTime.UtcNow.AddSeconds(timeout);
        }

        /// <summary>
        /// The response's headers that a cached answer repeats, with its Content-Type.
        /// </summary>
        public static NameValueCollection ReadHeaders(HttpResponse response)
        {
            NameValueCollection headers = new NameValueCollection();
            foreach (string name in response.Headers)
            {
                if (!IsHopHeader(name)) headers.Add(name, response.Headers[name]);
            }
            // Content-Type is filtered out by IsHopHeader, so it is stored separately from the
            // ContentType property.
            headers["Content-Type"] = response.ContentType;
            return headers;
        }

        static bool IsHopHeader(string name)
        {
            // The name is lowercased before matching the fixed list. Any name that begins with the
            // cache module's header prefix, in any case, is also excluded.
            return Array.IndexOf(new[] { "content-length", "transfer-encoding", "connection", "date", "server", "cache-control", "content-type" }, name.ToLowerInvariant()) >= 0
                || name.StartsWith(ApeCache.CacheModule.CacheHeader, StringComparison.OrdinalIgnoreCase);
        }

        public int WriteTo(HttpResponse response)
        {
            // Clearing first removes buffered output and headers, so only the snapshot is sent.
            response.Clear();
            // Content-Type is restored through the property, because the loop below skips it.
            response.ContentType = _headers["Content-Type"];
            foreach (string name in _headers)
            {
                if (!IsHopHeader(name)) response.AppendHeader(name, _headers[name]);
            }
            response.OutputStream.Write(_body, 0, _body.Length);
            // Only the body length is returned; the headers are not counted.
            return _body.Length;
        }

        public int GetDataLength()
        {
            return CalculateSize();
        }

        public bool IsEnabled()
        {
            return DateTime.UtcNow < _expires;
        }

        public int CalculateSize()
        {
            int byteCount = _body.Length;
            for (int i = 0; i < _headers.Count; i++)
            {
                // Each header counts as its name plus its value plus 4 for ": \r\n", so "X-A" with
                // value "1" adds 3 + 1 + 4 = 8 bytes.
                byteCount += _headers.Keys[i].Length + _headers[i].Length + ": \r\n".Length;
            }
            return byteCount;

        }

        private readonly byte[] _body;
        private readonly NameValueCollection _headers;
        private readonly DateTime _expires;
    }
}
