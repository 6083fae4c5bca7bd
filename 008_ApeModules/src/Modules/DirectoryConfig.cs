/*
 * Holds per-directory expiry settings: an active state, a default rule and rules keyed by MIME
 * type. Evaluate applies them to responses, Attach merges a second configuration into this one,
 * and Describe prints the result as directive lines. A default taken from an attached
 * configuration is kept separately and wins over DefaultItem in both Describe and Evaluate.
 */
using System.Collections.Generic;
using Core;
using Http;

namespace Modules
{
    internal sealed partial class DirectoryConfig : ApeModules.LoggerBase, Core.IPolicy
    {
        public string Describe(bool html)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("ExpiresActive " + (State == RefreshMode.On ? "On" : "Off"));
            IRuleSettings item = defaultItemOverride ?? DefaultItem;
            if (item != null) sb.AppendLine("ExpiresDefault " + Code(item));
            foreach (KeyValuePair<string, IRuleSettings> pair in items) sb.AppendLine("ExpiresByType " + pair.Key + " " + Code(pair.Value));
            return sb.ToString();
        }

        /// <summary>
        /// Prefixes the delta with A for Exact rules and M for every other kind, e.g. an Exact rule
        /// with delta 3600 prints A3600.
        /// </summary>
        static string Code(IRuleSettings item)
        {
            return (item.Kind == MatchMode.Exact ? "A" : "M") + item.Delta;
        }

        /// <summary>
        /// With ExpiresActive On, sets Expires and Cache-Control max-age from the rule of the
        /// requested file's MIME type (else the response's), or ExpiresDefault; the expiry-delta
        /// variable (seconds from the access) switches it on unless ExpiresActive is Off.
        /// </summary>
        public Core.Verdict Evaluate(Core.IRequestContext context)
        {
            // Responses with a status from 400 through 600 inclusive get no expiry headers.
            if (IsErrorStatus(context.Response.StatusCode)) return Core.Verdict.Continue;
            string path = context.Request.PhysicalPath;
            IRuleSettings rule = defaultItemOverride ?? DefaultItem;
            string delta;
            // The delta variable replaces any configured rule, and its value is read as a plain
            // number of seconds.
            if (State != RefreshMode.Off && ((Ape.Web.RequestContext)context).Store.TryGet(ExpiresModule.ExpiryDeltaKey, out delta))
            {
                rule = new ExpiryRule();
                rule.Delta = DurationParser.ParseDuration(delta);
            }
            else if (State != RefreshMode.On)
            {
                return Core.Verdict.Continue;
            }
            else
            {
                // The type comes from the file extension; an unknown extension maps to
                // application/octet-stream, so the response's content type is used instead.
                string type = System.Web.MimeMapping.GetMimeMapping(path);
                if (type == "application/octet-stream") type = context.Response.ContentType;
                foreach (IRuleSettings item in items.Values)
                {
                    // Every item is tested, so when several patterns match, the last one in the
                    // dictionary's enumeration order wins; items with a null pattern are skipped.
                    if (item.Pattern2 != null && item.Pattern2.IsMatch(type)) rule = item;
                }
            }
            if (rule == null) return Core.Verdict.Continue;
            System.DateTime start = System.DateTime.UtcNow;
            // Rules of any kind other than Exact count from the file's last write time, so a file
            // missing on disk gets no headers.
            if (rule.Kind != MatchMode.Exact)
            {
                if (!System.IO.File.Exists(path)) return Core.Verdict.Continue;
                start = System.IO.File.GetLastWriteTimeUtc(path);
            }
            System.DateTime expires = start.AddSeconds(rule.Delta);
            // E.g. a file written two hours ago under an M3600 rule expired an hour ago; the
            // resulting negative max-age is clamped to zero.
            System.TimeSpan maxAge = expires - System.DateTime.UtcNow;
            context.Response.Cache.SetExpires(expires);
            context.Response.Cache.SetMaxAge(maxAge < System.TimeSpan.Zero ? System.TimeSpan.Zero : maxAge);
            return Core.Verdict.Continue;
        }
        private IRuleSettings defaultItemOverride;

        private bool loaded;

        private readonly Dictionary<string, IRuleSettings> items = new Dictionary<string, IRuleSettings>();

        public RefreshMode State { get; set; }

        public Dictionary<string, IRuleSettings> ItemMap
        {
            get
            {
                return items;
            }
        }

        public IRuleSettings DefaultItem { get; set; }

        public DirectoryConfig()
        {
        }

        public void Attach(Core.IPolicy handler)
        {
            DirectoryConfig other = (DirectoryConfig)handler;
            // State is copied only when the other configuration moved it off its default value; a
            // null DefaultItem likewise leaves the current override in place.
            if (other.State != default(RefreshMode))
            {
                State = other.State;
            }
            if (other.DefaultItem != null)
            {
                defaultItemOverride = other.DefaultItem;
            }
            Http.ServerTools.ListOverlapping<string, IRuleSettings>(other.ItemMap, items);
        }

        public override string ToString()
        {
            return ExpiresModule.moduleName;
        }

        private static bool IsErrorStatus(int statusCode)
        {
            return statusCode >= 400 && statusCode <= 600;
        }
    }
}
