using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Talvotra.Tests.WebModule
{
    /// <summary>
    /// The web module in its ASP.NET host: fastcgi-mono-server4 behind nginx on free loopback ports,
    /// serving temporary sites whose web.config registers the module and handler, with a temporary
    /// install root (InstallDir through the applicationHost.config named by TALVOTRA_APPHOST_CONFIG)
    /// and a temporary HOME (its own registry, so each host is a fresh install).
    /// </summary>
    public sealed class WebHost : IDisposable
    {
        const string WebConfig = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <system.web>
    <httpModules><add name=""TalvotraApe"" type=""Talvotra.Ape.ApeModule, Talvotra.Ape"" /></httpModules>
    <httpHandlers><add verb=""*"" path=""*.apehandler"" type=""Talvotra.Ape.Handler, Talvotra.Ape"" /></httpHandlers>
  </system.web>
</configuration>";

        public readonly string Root = Path.Combine(Path.GetTempPath(), "talvotra-web-" + Guid.NewGuid().ToString("N"));
        public string Site { get { return Path.Combine(Root, "site"); } }
        public string Install { get { return Path.Combine(Root, "install") + "/"; } }
        public string Home { get { return Path.Combine(Root, "home"); } }
        public int Port { get; private set; }
        readonly List<string> apps = new List<string>();
        Process fastcgi, nginx;

        public WebHost()
        {
            AddApp("/", Site);
            Directory.CreateDirectory(Install);
            Directory.CreateDirectory(Home);
            Directory.CreateDirectory(Path.Combine(Root, "tmp"));
            File.WriteAllText(Path.Combine(Install, "httpd.conf"), "");
            File.WriteAllText(Path.Combine(Root, "applicationHost.config"),
                "<configuration><system.webServer><TalvotraApe InstallDir=\"" + Install + "\" /></system.webServer></configuration>");
        }

        /// <summary>A further application of the host (a folder beside the site).</summary>
        public void AddApp(string virtualPath, string folder)
        {
            Directory.CreateDirectory(Path.Combine(folder, "bin"));
            foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(f, Path.Combine(folder, "bin", Path.GetFileName(f)));
            File.WriteAllText(Path.Combine(folder, "web.config"), WebConfig);
            apps.Add(virtualPath + ":" + folder);
        }

        public void Write(string relative, string text)
        {
            string path = Path.Combine(Site, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>A folder of the site with its index.html and its .htaccess, in which $SITE stands for the site's folder.</summary>
        public void WriteFolder(string folder, string htaccess, string index = "secret")
        {
            Write(folder + "/index.html", index);
            Write(folder + "/.htaccess", htaccess.Replace("$SITE", Site));
        }

        /// <summary>
        /// Authentication mode None in the site's web.config: Mono's default authentication mode (Forms)
        /// would turn each 401 into a redirect to its login page.
        /// </summary>
        public void WriteAuthenticationModeNone()
        {
            Write("web.config", File.ReadAllText(Path.Combine(Site, "web.config")).Replace("<system.web>", "<system.web><authentication mode=\"None\" />"));
        }

        public void WriteConf(string text)
        {
            File.WriteAllText(Path.Combine(Install, "httpd.conf"), text);
        }

        /// <summary>The install root's error log once it holds the text (the log is written twice a second).</summary>
        public string ErrorLog(string expected)
        {
            string file = Path.Combine(Install, "error.log");
            return Poll("", () => File.Exists(file) ? File.ReadAllText(file) : "", text => text.Contains(expected));
        }

        /// <summary>What read gives once done holds of it, reading again every tenth of a second for five seconds at the most.</summary>
        public static T Poll<T>(T value, Func<T> read, Func<T, bool> done)
        {
            for (int i = 0; i < 50 && !done(value); i++)
            {
                Thread.Sleep(100);
                value = read();
            }
            return value;
        }

        public WebHost Start()
        {
            Port = FreePort();
            int fcgi = FreePort();
            File.WriteAllText(Path.Combine(Root, "nginx.conf"), string.Format(@"daemon off; master_process off; pid {0}/nginx.pid; error_log {0}/error.log;
events {{ worker_connections 64; }}
http {{ access_log off; client_body_temp_path {0}/tmp; fastcgi_temp_path {0}/tmp; proxy_temp_path {0}/tmp; uwsgi_temp_path {0}/tmp; scgi_temp_path {0}/tmp;
  server {{ listen 127.0.0.1:{1}; root {2};
    location / {{ fastcgi_pass 127.0.0.1:{3}; include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name; fastcgi_param PATH_INFO """"; fastcgi_param INSTANCE_ID 1; }} }} }}", Root, Port, Site, fcgi));
            fastcgi = Run("fastcgi-mono-server4", "/applications=" + string.Join(",", apps) + " /socket=tcp:127.0.0.1:" + fcgi);
            nginx = Run("nginx", "-c " + Root + "/nginx.conf -p " + Root);
            for (int i = 0; i < 100 && !Listening(fcgi); i++) Thread.Sleep(100);
            return this;
        }

        Process Run(string file, string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["HOME"] = Home;
            psi.EnvironmentVariables["TALVOTRA_APPHOST_CONFIG"] = Path.Combine(Root, "applicationHost.config");
            Process p = Process.Start(psi);
            p.OutputDataReceived += delegate { };
            p.ErrorDataReceived += delegate { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        /// <summary>Sends a request without following redirects.</summary>
        public HttpWebResponse Get(string pathAndQuery, Action<HttpWebRequest> setup = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + pathAndQuery);
            request.AllowAutoRedirect = false;
            request.Timeout = 60000;
            if (setup != null) setup(request);
            try { return (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { return (HttpWebResponse)e.Response; }
        }

        /// <summary>The status of a request, with Basic credentials where a user is given.</summary>
        public HttpStatusCode Status(string pathAndQuery, string user = null, string password = "pw")
        {
            return Status(pathAndQuery, user == null ? null : Basic(user, password));
        }

        public HttpStatusCode Status(string pathAndQuery, Action<HttpWebRequest> setup)
        {
            using (HttpWebResponse response = Get(pathAndQuery, setup))
                return response.StatusCode;
        }

        /// <summary>The Location of the answer to a request, once its status is the one expected.</summary>
        public string Location(string pathAndQuery, HttpStatusCode status)
        {
            using (HttpWebResponse response = Get(pathAndQuery))
            {
                Assert.Equal(status, response.StatusCode);
                return response.Headers["Location"];
            }
        }

        /// <summary>A header of the answer to a request; the content type where no name is given.</summary>
        public string Header(string pathAndQuery, string name, Action<HttpWebRequest> setup = null)
        {
            using (HttpWebResponse response = Get(pathAndQuery, setup))
                return name == null ? response.ContentType : response.Headers[name];
        }

        public static Action<HttpWebRequest> Basic(string user, string password)
        {
            return r => r.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
        }

        /// <summary>The nonce of the digest challenge that the path answers.</summary>
        public string DigestNonce(string pathAndQuery)
        {
            using (HttpWebResponse response = Get(pathAndQuery))
                return Nonce(response.Headers["WWW-Authenticate"]);
        }

        public static string Nonce(string challenge)
        {
            return Regex.Match(challenge, "nonce=\"([^\"]*)\"").Groups[1].Value;
        }

        public static string Md5(string text)
        {
            return BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }

        public string Body(string pathAndQuery)
        {
            return Body(Get(pathAndQuery));
        }

        public static string Body(HttpWebResponse response)
        {
            using (response)
            using (StreamReader r = new StreamReader(response.GetResponseStream()))
                return r.ReadToEnd();
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static bool Listening(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        /// <summary>Stops the host; the folders stay for a restart with Start.</summary>
        public void Stop()
        {
            foreach (Process p in new[] { nginx, fastcgi })
                if (p != null && !p.HasExited) { p.Kill(); p.WaitForExit(5000); }
            nginx = fastcgi = null;
        }

        public void Dispose()
        {
            Stop();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
