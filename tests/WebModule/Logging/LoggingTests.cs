/*
 * Covers the access and error logs. Each test puts log directives into the main configuration,
 * sends requests, then reads the log files from the install root through Lines, which waits until
 * enough lines are present. Asserting the exact count afterwards catches extra lines. The last
 * test rewrites the configuration while the host runs, and reads its error log directly after
 * fixed waits.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace Talvotra.Tests.WebModule.Logging
{
    /// <summary>
    /// Access logs (log_config, logio) and the error log (ErrorLog, LogLevel) through the host.
    /// </summary>
    public class LoggingTests
    {
        /// <summary>The lines of a log of the install root once it holds the count (written twice a second).</summary>
        static string[] Lines(WebHost host, string name, int count)
        {
            // Log names resolve against host.Install, not against the site folder.
            string file = Path.Combine(host.Install, name);
            // The reader yields an empty array while the file is missing, so polling can begin
            // before the first write. The condition asks for at least count lines.
            return WebHost.Poll(new string[0], () => File.Exists(file) ? File.ReadAllLines(file) : new string[0], lines => lines.Length >= count);
        }

        /// <summary>
        /// Request one hits the root with a query, a cookie and a user agent. Request two hits sub,
        /// whose .htaccess sets MODE, so the env=MODE log gets only the second request.
        /// </summary>
        [Fact]
        public void CustomLogAndTransferLogWriteOneLinePerRequestInTheirFormats()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule log_config_module modules/mod_log_config.so\nLoadModule env_module modules/mod_env.so\n"
                    + "LogFormat \"%h|%a|%H|%m|%q|%r|%>s|%U|%v|%X|%{User-Agent}i|%{X-Out}o|%{MODE}e|%{c}C|%f\" pipes\n"
                    + "CustomLog pipes.log pipes\nCustomLog sub.log \"%m %U\" env=MODE\nCustomLog more.log \"%A|%D|%p|%P|%t|%T|%u|%V|%{c}n\"\n"
                    + "LogFormat \"%m %U%q\"\nTransferLog transfer.log\n");
                host.Write("page.aspx", "<%@ Page Language=\"C#\" %><% Response.AppendHeader(\"X-Out\", \"out\"); %>page");
                host.Write("sub/a.txt", "text");
                host.Write("sub/.htaccess", "SetEnv MODE test\n");
                host.Start();

                WebHost.Body(host.Get("/page.aspx?x=1", r => { r.UserAgent = "tester"; r.Headers["Cookie"] = "c=v"; }));
                WebHost.Body(host.Get("/sub/a.txt"));

                string[] pipes = Lines(host, "pipes.log", 2);
                Assert.Equal(2, pipes.Length);
                // An unset MODE prints nothing between the pipes, while the missing %X value
                // prints -. The cookie value v comes from %{c}C, and %f gives the file path under
                // the site.
                Assert.Equal("localhost|127.0.0.1|HTTP/1.1|GET|?x=1|GET /page.aspx?x=1 HTTP/1.1|200|/page.aspx|127.0.0.1|-|tester|out||v|" + host.Site + "/page.aspx", pipes[0]);
                Assert.StartsWith("localhost|127.0.0.1|HTTP/1.1|GET||GET /sub/a.txt HTTP/1.1|200|/sub/a.txt|", pipes[1]);
                // In the second line, MODE is test and the absent cookie prints -.
                Assert.Contains("|test|-|", pipes[1]);
                Assert.Equal(new[] { "GET /sub/a.txt" }, Lines(host, "sub.log", 1));
                // The fields in order are: %A the address, %D digits, %p the host's port, %P two
                // numbers joined by a colon, %t a number possibly in exponent form, %T digits, %u
                // empty, %V the address, and %{c}n a dash.
                Assert.Matches(@"^127\.0\.0\.1\|\d+\|" + host.Port + @"\|\d+:\d+\|[0-9.]+(E-\d+)?\|\d+\|\|127\.0\.0\.1\|-$", Lines(host, "more.log", 2)[0]);
                // TransferLog takes the last LogFormat without a nickname, "%m %U%q", so the query
                // appears only for the first request.
                Assert.Equal(new[] { "GET /page.aspx?x=1", "GET /sub/a.txt" }, Lines(host, "transfer.log", 2));
            }
        }

        /// <summary>
        /// For the 5-byte file, %B and %b are both 5. The POST sends 10 bytes to a page with no
        /// output, so its %B is 0 and its %b is -.
        /// </summary>
        [Fact]
        public void LogioCountsTheBytesInAndOut()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule logio_module modules/mod_logio.so\nLoadModule log_config_module modules/mod_log_config.so\n"
                    + "LogFormat \"%m %I %O %B %b\" io\nCustomLog io.log io\n");
                host.Write("a.txt", "hello");
                host.Write("empty.aspx", "<%@ Page Language=\"C#\" %>");
                host.Start();

                WebHost.Body(host.Get("/a.txt"));
                WebHost.Body(host.Get("/empty.aspx", r =>
                {
                    r.Method = "POST";
                    byte[] data = Encoding.ASCII.GetBytes("0123456789");
                    // HttpWebRequest needs ContentLength set before the request stream is opened.
                    // The body is written inside the modifier, before the request goes out.
                    r.ContentLength = data.Length;
                    using (Stream s = r.GetRequestStream()) s.Write(data, 0, data.Length);
                }));

                string[] lines = Lines(host, "io.log", 2);
                Assert.Equal(2, lines.Length);
                string[] get = lines[0].Split(' ');
                Assert.Equal(new[] { "GET", "5", "5" }, new[] { get[0], get[3], get[4] });
                // Bytes in count the whole request, so they exceed the 10-character request line
                // "GET /a.txt". Bytes out include the headers, so they exceed the 5-byte body.
                Assert.True(long.Parse(get[1]) > "GET /a.txt".Length);
                Assert.True(long.Parse(get[2]) > 5);
                string[] post = lines[1].Split(' ');
                Assert.Equal(new[] { "POST", "0", "-" }, new[] { post[0], post[3], post[4] });
                // The POST's bytes in must exceed the GET's bytes in plus the 10 body bytes, minus
                // 5. For example, if the GET took 80 bytes, the POST needs more than 85.
                Assert.True(long.Parse(post[1]) > 10 + long.Parse(get[1]) - 5);
            }
        }

        /// <summary>
        /// Error responses and a cache hit still log their status and the bytes sent. The second
        /// cached request is answered from memory, as the HIT debug header shows.
        /// </summary>
        [Fact]
        public void TheAccessLogHasTheStatusAndBytesSentForErrorsAndCacheHits()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule logio_module modules/mod_logio.so\nLoadModule log_config_module modules/mod_log_config.so\n"
                    + "LoadModule cache_module modules/mod_cache.so\nLoadModule mem_cache_module modules/mod_mem_cache.so\n"
                    + "CacheEnable mem /cached/\nCacheIgnoreNoLastMod On\nCacheDebugHeader On\nLogFormat \"%U %>s %b\" sent\nCustomLog sent.log sent\n");
                host.Write("throws.aspx", "<%@ Page Language=\"C#\" %><% throw new System.Exception(\"no\"); %>");
                host.Write("cached/page.aspx", "<%@ Page Language=\"C#\" %>twelve bytes");
                host.Start();

                Assert.Equal(HttpStatusCode.NotFound, host.Status("/missing.html"));
                Assert.Equal(HttpStatusCode.InternalServerError, host.Status("/throws.aspx"));
                Assert.Equal("twelve bytes", host.Body("/cached/page.aspx"));
                Assert.Equal("HIT", host.Header("/cached/page.aspx", "X-Ape-Cache"));

                string[] lines = Lines(host, "sent.log", 4);
                // StartsWith is used because this test does not fix the byte count of an error
                // page.
                Assert.StartsWith("/missing.html 404 ", lines[0]);
                Assert.StartsWith("/throws.aspx 500 ", lines[1]);
                // "twelve bytes" is 12 bytes, and it is logged the same for the first response and
                // for the cache hit.
                Assert.Equal(new[] { "/cached/page.aspx 200 12", "/cached/page.aspx 200 12" }, new[] { lines[2], lines[3] });
            }
        }

        [Fact]
        public void ErrorLogTakesConfigurationErrorsAndModuleMessagesUpToLogLevel()
        {
            using (WebHost host = new WebHost())
            {
                string cache = "LoadModule cache_module modules/mod_cache.so\nLoadModule disk_cache_module modules/mod_disk_cache.so\nCacheRoot "
                    + Path.Combine(host.Root, "cache") + "\nCacheEnable disk /\nCacheIgnoreNoLastMod On\nErrorLog ape-error.log\n";
                host.WriteConf(cache + "LogLevel debug\nBogus on\n");
                host.Write("page.aspx", "<%@ Page Language=\"C#\" %>page");
                host.Start();

                Assert.Equal("page", host.Body("/page.aspx"));
                string log = string.Join("\n", Lines(host, "ape-error.log", 2));
                // The command name is reported in lower case.
                Assert.Contains("httpd.conf(8): Invalid command 'bogus'", log);
                Assert.Contains("[Debug] disk_cache_module: entry ", log);
                // ErrorLog sends messages to ape-error.log, so no error.log is created.
                Assert.False(File.Exists(Path.Combine(host.Install, "error.log")));

                // The new configuration lowers the level to crit and adds another unknown command.
                host.WriteConf(cache + "LogLevel crit\nBogus2 on\n");
                // The waits give the host time to see the rewritten file and to write its log,
                // which is then read once without polling.
                Thread.Sleep(1000);
                // The query makes this URL differ from the first, so any cache debug line it
                // caused would add to the log.
                Assert.Equal("page", host.Body("/page.aspx?again"));
                Thread.Sleep(1500);
                string after = File.ReadAllText(Path.Combine(host.Install, "ape-error.log"));
                Assert.DoesNotContain("bogus2", after);
                // The log must have the same number of lines as before, because at crit neither
                // the invalid command nor the cache debug lines are written. TrimEnd drops the
                // final newline that File.ReadAllText keeps and ReadAllLines did not.
                Assert.Equal(log.Split('\n').Length, after.TrimEnd('\n').Split('\n').Length);
            }
        }
    }
}
