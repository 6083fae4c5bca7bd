/*
 * Exercises the host's response caching and expiry settings. Each test writes an httpd.conf and
 * site files, starts the host, sends requests and compares bodies and headers. The test page
 * prints a new GUID on every run, so two equal bodies show that the second answer came from the
 * cache, and two different bodies show that it did not. Where the config turns them on, debug
 * headers report a hit or a miss and the stored lifetime. The expiry tests read Expires and
 * max-age through two helpers and compare them with the clock, allowing a few seconds for the
 * request.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using Xunit;

namespace Talvotra.Tests.WebModule.Cache
{
    /// <summary>
    /// Response caching (cache, disk_cache, mem_cache) and mod_expires through the host.
    /// </summary>
    public class CacheTests
    {
        /// <summary>A page whose body differs at each run.</summary>
        const string Page = "<%@ Page Language=\"C#\" %><%= System.Guid.NewGuid() %>";

        /// <summary>
        /// Loads the three cache modules. Every cache test puts this text at the front of its own
        /// directives.
        /// </summary>
        const string Modules = "LoadModule cache_module modules/mod_cache.so\nLoadModule disk_cache_module modules/mod_disk_cache.so\nLoadModule mem_cache_module modules/mod_mem_cache.so\n";

        /// <summary>
        /// Disk cache with a two-level directory tree. The /fresh folder is excluded from caching,
        /// and the query string and the method are part of what decides a hit.
        /// </summary>
        [Fact]
        public void DiskCacheServesTheSecondRequestFromFilesUnderCacheRoot()
        {
            using (WebHost host = new WebHost())
            {
                // The cache directory lives under the host's root, so it is created and removed
                // together with the host.
                string root = Path.Combine(host.Root, "cache");
                // CacheIgnoreNoLastMod lets the page be stored although it sends no Last-Modified.
                // CacheDebugHeader adds the X-Ape-Cache headers that the test reads.
                host.WriteConf(Modules + "CacheRoot " + root + "\nCacheDirLevels 2\nCacheDirLength 1\nCacheEnable disk /\nCacheDisable /fresh\n"
                    + "CacheIgnoreNoLastMod On\nCacheDefaultExpire 60\nCacheDebugHeader On\n");
                host.Write("page.aspx", Page);
                // The same page under /fresh, which CacheDisable keeps out of the cache.
                host.Write("fresh/page.aspx", Page);
                host.Start();

                HttpWebResponse first = host.Get("/page.aspx");
                Assert.Equal("MISS", first.Headers["X-Ape-Cache"]);
                // Without Last-Modified, the lifetime comes from CacheDefaultExpire, which is 60
                // seconds here.
                Assert.Equal("60", first.Headers["X-Ape-Cache-Timeout"]);
                string body = WebHost.Body(first);
                HttpWebResponse second = host.Get("/page.aspx");
                Assert.Equal("HIT", second.Headers["X-Ape-Cache"]);
                Assert.Equal(body, WebHost.Body(second));
                // Exactly one stored file is expected for the one cached URL.
                string[] files = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
                Assert.Single(files);
                // CacheDirLevels 2 and CacheDirLength 1 give a path of root, slash, one character,
                // slash, one character, slash, then the file name. "/x/y/" stands for those 5
                // characters, so the file name itself must be 30 characters long.
                Assert.Equal(root.Length + "/x/y/".Length + 30, files[0].Length);

                // Two requests under /fresh differ, because CacheDisable keeps them out of the
                // cache.
                Assert.NotEqual(host.Body("/fresh/page.aspx"), host.Body("/fresh/page.aspx"));
                // A query string changes the key, so the cached body is not reused.
                Assert.NotEqual(body, host.Body("/page.aspx?other"));
                // A POST with an empty body is not answered from the cache.
                Assert.NotEqual(body, WebHost.Body(host.Get("/page.aspx", r => { r.Method = "POST"; r.ContentLength = 0; })));
            }
        }

        /// <summary>
        /// Here the cache is switched on per folder through environment names rather than
        /// CacheEnable. A SetEnvIf rule on the User-Agent header drops the stored entry.
        /// </summary>
        [Fact]
        public void EnvNamesEnableTheCacheShowItsHeaderAndClearAnEntry()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Modules + "LoadModule env_module modules/mod_env.so\nLoadModule setenvif_module modules/mod_setenvif.so\n"
                    + "CacheRoot " + Path.Combine(host.Root, "cache") + "\nCacheIgnoreNoLastMod On\n<Directory " + host.Site + ">\nSetEnvIf User-Agent ^clear cache-clear\n</Directory>\n");
                // Only the on folder turns the disk cache and the debug header on.
                host.Write("on/.htaccess", "SetEnv cache-enable disk\nSetEnv cache-debug-header 1\n");
                host.Write("on/page.aspx", Page);
                host.Write("page.aspx", Page);
                host.Start();

                // The page at the root has no cache-enable, so two requests give different bodies.
                Assert.NotEqual(host.Body("/page.aspx"), host.Body("/page.aspx"));
                string body = host.Body("/on/page.aspx");
                HttpWebResponse hit = host.Get("/on/page.aspx");
                Assert.Equal("HIT", hit.Headers["X-Ape-Cache"]);
                Assert.Equal(body, WebHost.Body(hit));
                // The clearing request gets a freshly generated body and a header that marks the
                // entry as cleared.
                HttpWebResponse cleared = host.Get("/on/page.aspx", r => r.UserAgent = "clear");
                Assert.NotNull(cleared.Headers["X-Ape-Cache-Cleared"]);
                string fresh = WebHost.Body(cleared);
                Assert.NotEqual(body, fresh);
                // The cleared answer is stored again, so the next plain request returns that new
                // body.
                Assert.Equal(fresh, host.Body("/on/page.aspx"));
            }
        }

        /// <summary>
        /// The gzip output filter compresses the page. A later cache hit must still carry the
        /// Content-Encoding that the filter added, not only the body.
        /// </summary>
        [Fact]
        public void ACachedAnswerKeepsTheHeadersTheOutputFiltersAdded()
        {
            using (WebHost host = new WebHost())
            {
                // CacheVaryByHeaders Accept-Encoding keeps compressed and plain answers under
                // separate keys.
                host.WriteConf(Modules + "LoadModule gzip_module modules/mod_gzip.so\nCacheEnable mem /\nCacheIgnoreNoLastMod On\nCacheVaryByHeaders Accept-Encoding\n");
                host.Write(".htaccess", "mod_gzip_on Yes\nmod_gzip_item_include mime ^text/html\n");
                host.Write("page.aspx", Page);
                host.Start();

                string first = WebHost.Body(host.Get("/page.aspx", r => r.Headers["Accept-Encoding"] = "gzip"));
                using (HttpWebResponse hit = host.Get("/page.aspx", r => r.Headers["Accept-Encoding"] = "gzip"))
                {
                    // The hit comes from the memory cache, yet still reports gzip.
                    Assert.Equal("gzip", hit.Headers["Content-Encoding"]);
                    Assert.Equal(first, WebHost.Body(hit));
                }
                // A request without Accept-Encoding has a different key, so it gets a new body.
                Assert.NotEqual(first, host.Body("/page.aspx"));
            }
        }

        /// <summary>
        /// Only the id parameter and the X-Lang header form part of the key. CacheMaxExpire caps
        /// the default lifetime, and a client no-cache forces a miss.
        /// </summary>
        [Fact]
        public void MemCacheKeysOnTheNamedParamsAndHeadersAndHonoursNoCacheAndMaxExpire()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Modules + "CacheEnable mem /\nCacheIgnoreNoLastMod On\nCacheDefaultExpire 600\nCacheMaxExpire 30\nCacheDebugHeader On\n"
                    + "CacheVaryByParams id\nCacheVaryByHeaders X-Lang\n");
                host.Write("page.aspx", Page);
                host.Start();

                HttpWebResponse first = host.Get("/page.aspx?id=1&t=1");
                // CacheDefaultExpire 600 is capped by CacheMaxExpire 30, so the stored lifetime is
                // 30.
                Assert.Equal("30", first.Headers["X-Ape-Cache-Timeout"]);
                string body = WebHost.Body(first);
                // The parameter order differs and t is not named in CacheVaryByParams, so this is
                // the same key and returns the same body.
                Assert.Equal(body, host.Body("/page.aspx?t=2&id=1"));
                Assert.NotEqual(body, host.Body("/page.aspx?id=2"));
                // The same id with a different X-Lang value is a different key.
                Assert.NotEqual(body, WebHost.Body(host.Get("/page.aspx?id=1", r => r.Headers["X-Lang"] = "de")));
                // Cache-Control: no-cache from the client bypasses the stored copy and reports
                // MISS.
                HttpWebResponse fresh = host.Get("/page.aspx?id=1", r => r.Headers["Cache-Control"] = "no-cache");
                Assert.Equal("MISS", fresh.Headers["X-Ape-Cache"]);
                Assert.NotEqual(body, WebHost.Body(fresh));
            }
        }

        /// <summary>
        /// CacheIgnoreNoLastMod is not set here. A page without Last-Modified, an error status or
        /// no-store is never kept, while a page with an old Last-Modified is kept.
        /// </summary>
        [Fact]
        public void AnswersWithoutLastModifiedOrWithAnErrorStatusAreNotStored()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf(Modules + "CacheEnable mem /\nCacheDebugHeader On\n");
                host.Write("page.aspx", Page);
                host.Write("old.aspx", "<%@ Page Language=\"C#\" %><% Response.AppendHeader(\"Last-Modified\", DateTime.UtcNow.AddHours(-1).ToString(\"r\")); %><%= Guid.NewGuid() %>");
                host.Write("gone.aspx", "<%@ Page Language=\"C#\" %><% Response.StatusCode = 410; %><%= Guid.NewGuid() %>");
                host.Write("nostore.aspx", "<%@ Page Language=\"C#\" %><% Response.AppendHeader(\"Last-Modified\", DateTime.UtcNow.AddHours(-1).ToString(\"r\")); Response.AppendHeader(\"Cache-Control\", \"no-store\"); %><%= Guid.NewGuid() %>");
                host.Start();

                HttpWebResponse first = host.Get("/page.aspx");
                // No timeout header appears because nothing was stored.
                Assert.Null(first.Headers["X-Ape-Cache-Timeout"]);
                Assert.NotEqual(WebHost.Body(first), host.Body("/page.aspx"));
                Assert.NotEqual(host.Body("/gone.aspx"), host.Body("/gone.aspx"));
                Assert.NotEqual(host.Body("/nostore.aspx"), host.Body("/nostore.aspx"));
                HttpWebResponse old = host.Get("/old.aspx");
                // Last-Modified is one hour (3600 s) old, and the stored lifetime expected is a
                // tenth of that, 360 seconds.
                Assert.Equal("360", old.Headers["X-Ape-Cache-Timeout"]);
                Assert.Equal(WebHost.Body(old), host.Body("/old.aspx"));
            }
        }

        /// <summary>
        /// Parses the rest of the Cache-Control header after the 8 characters of "max-age=". The
        /// value must therefore be the last directive in the header.
        /// </summary>
        static int MaxAge(HttpWebResponse response)
        {
            string control = response.Headers["Cache-Control"];
            return int.Parse(control.Substring(control.IndexOf("max-age=") + 8));
        }

        /// <summary>
        /// Converts the Expires date to UTC so that it can be subtracted from DateTime.UtcNow.
        /// </summary>
        static DateTime Expires(HttpWebResponse response)
        {
            return DateTime.Parse(response.Headers["Expires"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>
        /// Access-based expiry. text/plain gets 1 hour 30 minutes (5400 s), and everything else
        /// gets A600, which is 600 s after access.
        /// </summary>
        [Fact]
        public void ExpiresByTypeAndDefaultSetExpiresAndMaxAge()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule expires_module modules/mod_expires.so\nExpiresActive On\nExpiresByType text/plain \"access plus 1 hour 30 minutes\"\nExpiresDefault A600\n");
                host.Write("a.txt", "text");
                host.Write("page.aspx", "<%@ Page Language=\"C#\" %>page");
                host.Start();

                using (HttpWebResponse text = host.Get("/a.txt"))
                {
                    // The window around 5400 s allows for the time the request took. max-age can
                    // only be at or below 5400.
                    Assert.InRange((Expires(text) - DateTime.UtcNow).TotalSeconds, 5390, 5410);
                    Assert.InRange(MaxAge(text), 5390, 5400);
                }
                using (HttpWebResponse page = host.Get("/page.aspx"))
                {
                    Assert.InRange((Expires(page) - DateTime.UtcNow).TotalSeconds, 590, 610);
                    Assert.InRange(MaxAge(page), 590, 600);
                }
            }
        }

        /// <summary>
        /// Modification-based expiry. Both files are backdated one day before the start, so their
        /// expiry is counted from that time.
        /// </summary>
        [Fact]
        public void ExpiresFromModificationWildcardTypesAndOffInAFolder()
        {
            using (WebHost host = new WebHost())
            {
                host.WriteConf("LoadModule expires_module modules/mod_expires.so\nLoadModule env_module modules/mod_env.so\n"
                    + "ExpiresActive On\nExpiresByType image/* \"modification plus 2 days\"\nExpiresDefault M60\n");
                host.Write("a.png", "png");
                host.Write("a.html", "html");
                host.Write("off/a.html", "html");
                // Turns expiry off in this folder and sets expiry-delta, which the subfolder below
                // inherits.
                host.Write("off/.htaccess", "ExpiresActive Off\nSetEnv expiry-delta 100\n");
                host.Write("off/env/a.html", "html");
                host.Write("off/env/.htaccess", "ExpiresActive On\n");
                DateTime old = DateTime.UtcNow.AddDays(-1);
                File.SetLastWriteTimeUtc(Path.Combine(host.Site, "a.png"), old);
                File.SetLastWriteTimeUtc(Path.Combine(host.Site, "a.html"), old);
                host.Start();

                using (HttpWebResponse png = host.Get("/a.png"))
                    Assert.InRange((Expires(png) - old.AddDays(2)).TotalSeconds, -2, 2);
                using (HttpWebResponse html = host.Get("/a.html"))
                {
                    // M60 is 60 s after a modification one day ago, so Expires lies in the past
                    // and max-age is 0.
                    Assert.InRange((Expires(html) - old.AddSeconds(60)).TotalSeconds, -2, 2);
                    Assert.Equal(0, MaxAge(html));
                }
                // With ExpiresActive Off, no Expires header is sent at all.
                Assert.Null(host.Header("/off/a.html", "Expires"));
                using (HttpWebResponse env = host.Get("/off/env/a.html"))
                    Assert.InRange(MaxAge(env), 95, 100);
            }
        }
    }
}
