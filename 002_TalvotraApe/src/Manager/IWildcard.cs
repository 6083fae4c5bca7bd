/*
 * Contract for checking whether a site and path has a wildcard mapping, and for enabling or
 * removing that mapping.
 */
using System.Security.Principal;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.DirectoryServices;
using System.Security.Permissions;


namespace Talvotra.Ape.Manager
{
    public interface IWildcard
    {
        bool IsWildcardMapped(string siteName, string path);
        void EnableWildcardMappig(string siteName, string path);
        void RemoveWildcardMappig(string siteName, string path);
    }
}
