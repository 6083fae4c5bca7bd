using System.Collections.Generic;
using Core;
using Http;

namespace Modules
{
    internal sealed partial class DirectoryConfig : ApeModules.LoggerBase, Core.IPolicy
    {
        // Not in the first commit: written with the module.
        public string Describe(bool html) { throw new System.NotImplementedException(); }
        public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }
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
