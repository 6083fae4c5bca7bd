using System.Collections.Generic;
using Core;
using Http;

namespace ApeModules
{
    class AuthBasicConfig : IPolicy, IModule
    {
        // Not in the first commit: written with the module.
        public string Describe(bool html) { throw new System.NotImplementedException(); }
        public Core.Verdict Evaluate(Core.IRequestContext context) { throw new System.NotImplementedException(); }
        public bool IsEnabled
        {
            get
            {
                return _authoritative;
            }
            set
            {
                _authoritative.Value = value;
            }
        }

        public void AddProvider(string provider)
        {
            _providers.Add(provider);
        }

        public List<string> GetProviders()
        {
            // The default provider is added to the list itself, so later AddProvider calls and
            // Attach calls see it too.
            if (_providers.Count == 0)
                _providers.Add(DefaultProvider);
            return _providers;
        }


        /// <exclude/> 
        public override string ToString()
        {
            return AuthBasicModule.ModuleIdentifier;
        }

        /// <exclude/> 
        public void Attach(IPolicy other)
        {
            AuthBasicConfig ctx = other as AuthBasicConfig;
            // Policies of any other type are ignored.
            if (null == ctx)
                return;

            _authoritative.CopyFrom(ctx._authoritative);
            // The other config's providers come after this one's, and duplicates are kept.
            _providers.AddRange(ctx._providers);
        }

        private readonly BoolBox _authoritative = new BoolBox(true);
        private readonly List<string> _providers = new List<string>();

        /// <exclude/> 
        public static readonly string DefaultProvider = "file";
    }
}
