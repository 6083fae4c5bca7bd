using Http;
using Core;

namespace ApeModules {
    /// <summary>
    /// Buffered text stream that carries the link rewriting of a response.
    /// </summary>
    internal partial class RewriteHandler : TextBufferedStream {
        public RewriteHandler(IRequestContext ctx, long cost)
            : base(ctx, cost) {
        }

        /// <summary>
        /// Link attributes (href, src, action) of the tags SeoRule's link types name: 1-3 the
        /// value in double, single or no quotes.
        /// </summary>
        internal static readonly System.Text.RegularExpressions.Regex Links = new System.Text.RegularExpressions.Regex(
            "<(?<tag>a|area|base|form|frame|iframe|img|input|link|script|embed)\\b[^>]*?\\b(?:href|src|action)\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s\"'>]+))",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Each link of the held page goes through the first SeoRule of its link type that matches it.
        /// </summary>
        protected override void Finish() {
            Ape.Web.ConfigBlock block = ((Ape.Web.RequestContext)context).Primary;
            RuleSet rules = block.GetNode(SeoModule.ModuleTag) as RuleSet;
            if (buffer.Length == 0L || rules == null) return;
            string text = Links.Replace(ReadText(), match => {
                string tag = match.Groups["tag"].Value.ToLowerInvariant();
                ResponseOptionFlags type = (ResponseOptionFlags)System.Enum.Parse(typeof(ResponseOptionFlags), tag == "base" ? "basehref" : tag == "embed" ? "embedded" : tag);
                foreach (RewriteRule2 rule in rules.Rules) {
                    string link;
                    if ((rule.LinkTypes & type) != 0 && rule.TryApplyRule(context, block, new System.Collections.Generic.List<RewriteMap>(), match, out link)) return link;
                }
                return match.Value;
            });
            WriteText(text);
        }

        public override string ModuleName {
            get {
                return SeoModule.DefaultModuleName;
            }
        }

        public override int ModuleVersion {
            get {
                // Fixed version reported for this module.
                return 5;
            }
        }
    }
}
