/*
 * Serves as a throwaway HTTP/1.1 backend for proxy tests: one background thread accepts loopback
 * connections and starts a thread per connection, which reads the request head up to the blank
 * line, drains any Content-Length body, records the head in Heads and writes back what the respond
 * function builds from it. Each connection handles one exchange and is then closed. Target, Header
 * and Ok are static helpers that tests use both to build replies and to inspect recorded heads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Talvotra.Tests.WebModule.Proxy
{
    /// <summary>
    /// A small HTTP backend on a free loopback port: one response per connection, made by the
    /// given function from the request head (default: name, request target and Host).
    /// </summary>
    sealed class Backend : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Port reads the chosen one back once the
        /// listener has started.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Func<string, string> respond;
        public readonly string Name;
        /// <summary>
        /// Appended under a lock by the serving threads, one request head per connection in arrival
        /// order.
        /// </summary>
        public readonly List<string> Heads = new List<string>();
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }
        public string Url { get { return "http://127.0.0.1:" + Port; } }

        public Backend(string name, Func<string, string> respond = null)
        {
            Name = name;
            this.respond = respond ?? (head => Ok(name + " " + Target(head) + " host=" + Header(head, "Host")));
            // Started in the constructor, before the accept thread, so Port and Url are usable as
            // soon as it returns.
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Loops until AcceptTcpClient throws, which Dispose causes by stopping the listener; the
        /// empty catch ends the thread quietly.
        /// </summary>
        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StringBuilder head = new StringBuilder();
                int b;
                while (!head.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0) head.Append((char)b);
                string text = head.ToString();
                int length;
                // Drains the body so the sender can finish; a missing or unparsable Content-Length
                // means no body is read.
                if (int.TryParse(Header(text, "Content-Length"), out length)) for (int i = 0; i < length; i++) stream.ReadByte();
                lock (Heads) Heads.Add(text);
                byte[] reply = Encoding.UTF8.GetBytes(respond(text));
                // A failed write is ignored, e.g. when the proxy gave up waiting before the reply
                // came.
                try { stream.Write(reply, 0, reply.Length); } catch (IOException) { }
            }
        }

        public static string Target(string head)
        {
            // Second space-separated token of the request line: "GET /x?a=1 HTTP/1.1" gives
            // /x?a=1.
            return head.Split(' ')[1];
        }

        public static string Header(string head, string name)
        {
            foreach (string line in head.Split(new[] { "\r\n" }, StringSplitOptions.None))
                if (line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase)) return line.Substring(name.Length + 1).Trim();
            return null;
        }

        public static string Ok(string body, string headers = "", string status = "200 OK")
        {
            // Each extra header must end in CRLF; Content-Length counts UTF-8 bytes, so a body "é"
            // gives 2.
            return "HTTP/1.1 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\nConnection: close\r\n" + headers + "\r\n" + body;
        }

        /// <summary>A loopback port with nothing listening.</summary>
        public static int DeadPort()
        {
            // Binds a free port and releases it at once, so a connection there is expected to be
            // refused.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
