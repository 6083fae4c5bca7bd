using System.Text.RegularExpressions;
using f;
using g;

namespace Modules
{
    internal sealed class FormBodyResolver
    {
        private readonly IRequestContext context;

        public FormBodyResolver(IRequestContext context)
        {
            this.context = context;
        }

        public string ResolveFormBody(Match match)
        {
            string body = ConfigParser.GetRequest(context).Form.ToString();
            context.FormRead = true;
            return body;
        }
    }
}
