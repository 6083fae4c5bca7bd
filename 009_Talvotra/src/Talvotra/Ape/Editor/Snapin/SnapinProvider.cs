/*
 * Registers an IIS Manager module. The provider names SnapinService as its service type. It
 * describes a module definition that points at SnapinModule and enables it at server, site and
 * application scope.
 */
using System;
using System.DirectoryServices;
using System.Security.Cryptography;
using Talvotra.Ape.Editor;
namespace Talvotra.Ape.Editor.Snapin
{
    [NineRays.Obfuscator.NotObfuscate]
    public class SnapinProvider : Microsoft.Web.Management.Server.ModuleProvider
    {
        public override Type ServiceType
        {
            get { return typeof(SnapinService); }
        }
        public override Microsoft.Web.Management.Server.ModuleDefinition GetModuleDefinition(Microsoft.Web.Management.Server.IManagementContext context)
        {
            // Pairs the provider's Name with the module's assembly-qualified type name so the type
            // can be located by name.
            return new Microsoft.Web.Management.Server.ModuleDefinition(Name, typeof(SnapinModule).AssemblyQualifiedName);
        }
        public override bool SupportsScope(Microsoft.Web.Management.Server.ManagementScope scope)
        {
            // Any other scope returns false.
            return scope == Microsoft.Web.Management.Server.ManagementScope.Application ||
                   scope == Microsoft.Web.Management.Server.ManagementScope.Site ||
                   scope == Microsoft.Web.Management.Server.ManagementScope.Server;
        }
    }
}
