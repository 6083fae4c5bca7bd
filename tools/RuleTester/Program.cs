using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;

/// <summary>
/// The editor's rule tester (F4): runs the web module over the rules of the given file, taken as a site's
/// .htaccess, for each URL (the arguments after the file, else lines read from the console) in an ASP.NET host
/// of its own, and prints the status with the redirect's location or the rewritten path.
/// </summary>
public class Program : MarshalByRefObject
{
    static void Main(string[] args)
    {
        string site = Path.Combine(Path.GetTempPath(), "rewriteruletester-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(site, "bin"));
        foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            File.Copy(f, Path.Combine(site, "bin", Path.GetFileName(f)));
        File.Copy(args[0], Path.Combine(site, ".htaccess"));
        File.WriteAllText(Path.Combine(site, "web.config"), "<configuration><system.web><authentication mode=\"None\" /><httpModules>"
            + "<add name=\"TalvotraApe\" type=\"Talvotra.Ape.ApeModule, Talvotra.Ape\" /><add name=\"Result\" type=\"Result, RewriteRuleTester\" />"
            + "</httpModules></system.web></configuration>");
        Program host = (Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", site);
        for (int i = 1; ; i++)
        {
            string url = i < args.Length ? args[i] : args.Length > 1 ? null : Console.ReadLine();
            if (string.IsNullOrEmpty(url)) break;
            Console.WriteLine(url + " -> " + host.Run(url));
        }
        host.Quiet();
        Directory.Delete(site, true);
    }

    public string Run(string url)
    {
        int q = url.IndexOf('?');
        Request request = new Request(url, url.Substring(0, q < 0 ? url.Length : q).TrimStart('/'), q < 0 ? "" : url.Substring(q + 1));
        Result.Path = null;
        HttpRuntime.ProcessRequest(request);
        request.Done.WaitOne(30000);
        return request.Status + " " + (request.Location ?? Result.Path ?? "");
    }

    /// <summary>Silences the host's notes on the site's files, which are deleted next.</summary>
    public void Quiet()
    {
        Console.SetOut(TextWriter.Null);
        Console.SetError(TextWriter.Null);
    }

    class Request : SimpleWorkerRequest
    {
        public int Status;
        public string Location;
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        readonly string url;

        /// <summary>The whole URL is the request line, and its path the file path (no path info), as in the web module's host.</summary>
        public Request(string url, string page, string query) : base(page, query, TextWriter.Null) { this.url = url; }
        public override string GetRawUrl() { return url; }
        public override string GetFilePath() { return GetUriPath(); }
        public override string GetPathInfo() { return ""; }
        public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
        public override void SendKnownResponseHeader(int index, string value) { if (index == HeaderLocation) Location = value; }
        public override void EndOfRequest() { Done.Set(); }
        public override string GetKnownRequestHeader(int index) { return index == HeaderHost ? "localhost" : base.GetKnownRequestHeader(index); }
    }
}

/// <summary>Notes the path (and query) a request has once the web module is through with it, and ends it there.</summary>
public class Result : IHttpModule
{
    public static string Path;

    public void Init(HttpApplication application)
    {
        application.PostResolveRequestCache += (s, e) =>
        {
            HttpContext c = application.Context;
            Path = c.Request.Path + (c.Request.QueryString.Count > 0 ? "?" + c.Request.QueryString : "");
            application.CompleteRequest();
        };
    }

    public void Dispose() { }
}
