/*
 * Constructs a DirectoryConfig, giving each per-context setting its own new holder.
 */
using System.Collections.Generic;
using Core;
using Ape.Web;
using Http;
using Talvotra.Ape;

namespace ApeModules
{
    internal partial class DirectoryConfig
    {
        /// <summary>
        /// A context's core settings, all unset: one limit flag per HTTP method.
        /// </summary>
        public DirectoryConfig( IUrlContext context )
        {
            _rootPath = new StringBox();
            _limits = new List<KeyValueBox<string, ELimit>>();
            // One flag per entry of HttpMethods, at the same index as the method, so the array
            // grows with that list.
            _flagSettings = new BoolBox[ HttpResponses.HttpMethods.Count ];
            for( int i = 0; i < _flagSettings.Length; i++ )
                _flagSettings[ i ] = new BoolBox();
            _errorDocumentMap = new StringMapValue();
            // Log level starts at warn and the handler kind at Default.
            _logLevel = new ObjectBox( ELogLevel.warn );
            _options = new OptionsValue();
            _addedOptions = new OptionsValue();
            _removedOptions = new OptionsValue();
            _secondaryPath = new StringBox();
            _primaryPath = new StringBox();
            _isEnabled = new BoolBox();
            _handlerKind = new ObjectBox( EHandlerType.Default );
            _extraPath = new StringBox();
            _handlers = new List<string>();
            _rewriteRules = new List<string>();
            // A plain value rather than a box; every context starts allowing all overrides.
            _allowOverride = EAllowOverride.All;
        }
    }
}
