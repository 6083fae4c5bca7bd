using System;
using System.Collections.Generic;
using System.Text;
using Core;

namespace ApeModules
{
    partial class FilterConfig
    {
        /// <summary>
        /// FilterChain [+=-@!]name...: a bare or + name goes at the end of the chain, @ at the
        /// start, - removes it, = makes it the only one, ! alone empties the chain.
        /// </summary>
        public Boolean SetChain(List<String> arguments)
        {
            foreach (String argument in arguments)
            {
                Char action = argument.Length > 0 && "+=-@!".IndexOf(argument[0]) >= 0 ? argument[0] : '+';
                String name = action == argument[0] ? argument.Substring(1) : argument;
                if (action == '!' || action == '=') this.filterDeclares.Clear();
                if (action == '-') this.filterDeclares.Remove(name);
                else if (action == '@') this.filterDeclares.Insert(0, name);
                else if (action != '!') this.filterDeclares.Add(name);
            }
            return true;
        }

        /// <summary>
        /// FilterProtocol: the flags (change, byteranges, proxy, cache with yes/no/1:1) are taken
        /// when well formed; the host recomputes the headers they guard after the filters.
        /// </summary>
        public Boolean SetProtocol(String filterName, String providerName, String flags)
        {
            foreach (String flag in flags.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!System.Text.RegularExpressions.Regex.IsMatch(flag, "^(change=(yes|no|1:1)|byteranges=no|proxy=(no|transform)|cache=no)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) return false;
            }
            return true;
        }

        public string Describe(bool html)
        {
            StringBuilder text = new StringBuilder();
            if (this.declaration != null) text.AppendLine("FilterDeclare " + this.declaration.Name + " " + this.declaration.Type);
            foreach (FilterProviders group in this.providersByFilter.Values)
                foreach (FilterProvider provider in group.Providers) text.AppendLine(provider.Describe());
            if (this.filterDeclares.Count > 0) text.AppendLine("FilterChain " + String.Join(" ", this.filterDeclares.ToArray()));
            return html ? System.Web.HttpUtility.HtmlEncode(text.ToString()).Replace("\n", "<br/>") : text.ToString();
        }

        /// <summary>
        /// At the output, each filter of the chain adds its first provider whose match holds.
        /// </summary>
        public Verdict Evaluate(IRequestContext context)
        {
            foreach (String name in this.filterDeclares)
            {
                FilterProviders group = this.FindProviders(name);
                if (group == null) continue;
                foreach (FilterProvider provider in group.Providers)
                {
                    if (!provider.Matches(context)) continue;
                    ((Ape.Web.RequestContext)context).Session.Exists(provider.Name);
                    break;
                }
            }
            return Verdict.Continue;
        }
    }

    partial class FilterProviders
    {
        public List<FilterProvider> Providers
        {
            get { return this.providers; }
        }
    }

    partial class FilterProvider
    {
        // The value a provider tests: a request header (req=), environment variable (env=),
        // response header (resp=) or the response content type.
        private String GetRequestHeader(IRequestContext context)
        {
            return context.Request.Headers[this.dispatch.Substring("req=".Length)];
        }

        private String GetEnvironmentVariable(IRequestContext context)
        {
            String value;
            return ((Ape.Web.RequestContext)context).Store.TryGet(this.dispatch.Substring("env=".Length), out value) ? value : null;
        }

        private String GetResponseHeader(IRequestContext context)
        {
            return context.Response.Headers[this.dispatch.Substring("resp=".Length)];
        }

        private static String GetContentType(IRequestContext context)
        {
            return context.Response.ContentType;
        }
    }
}
