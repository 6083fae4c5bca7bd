/*
 * Extends the IIS 7 metabase registrator so that each request for an admin manager runs inside an
 * IIS manifest context. The COM version manager is created from its ProgID, the version object for
 * "7.5" is fetched and its manifest context applied, the base class then builds the manager, and
 * the context is cleared afterwards whether or not that build succeeds.
 */
using System;
using Talvotra.Ape.Manager;
using AppHostAdminLibrary;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace Talvotra.Ape.Lib.Registrators
{
    public class IisExpressMetabase : Iis7Metabase
    {
        /// <summary>
        /// Shared by the apply and clear steps; it is set only while one manager request is in
        /// progress and reset to null afterwards.
        /// </summary>
        IIISVersion _iisVersion;
        void ApplyManifestContext()
        {
            //get the VersionManager
            Type iisverManagerTyp = System.Type.GetTypeFromProgID("Microsoft.IIS.VersionManager");
            //get the VersionManager interface
            IIISVersionManager iisVerMgr =
                        (IIISVersionManager)Activator.CreateInstance(iisverManagerTyp);
            _iisVersion =
                iisVerMgr.GetVersionObject("7.5", 2);

            // apply manifest context
            _iisVersion.ApplyManifestContext();
        }

        void ClearManifestContext()
        {
            // The null check matters when ApplyManifestContext throws before the field is
            // assigned, because the finally block still calls this method.
            if(_iisVersion!=null)
                _iisVersion.ClearManifestContext();
            _iisVersion = null;
        }

        public override IAppHostAdminManager GetAppHostAdminManager()
        {
            // The finally block clears the context whether the base call returns or throws.
            try
            {
                ApplyManifestContext();
                return base.GetAppHostAdminManager();
            }
            finally
            {
                ClearManifestContext();
            }
        }

        public override AppHostWritableAdminManager GetAppHostWritableAdminManager(string confPath)
        {
            try
            {
                ApplyManifestContext();
                return base.GetAppHostWritableAdminManager(confPath);
            }
            finally
            {
                ClearManifestContext();
            }
        }
    }


    /// <summary>
    /// COM import of the version manager interface, called through IUnknown; the attribute GUID
    /// must match the registered interface for the cast in ApplyManifestContext to succeed.
    /// </summary>
    [GuidAttribute("9CDA0717-2EB5-42b3-B5B0-16F4941B2029"),
    InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    internal interface IIISVersionManager
    {
        [return :MarshalAs(UnmanagedType.Interface)]
        IIISVersion GetVersionObject(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrVersion,
            [In, MarshalAs(UnmanagedType.I4)] int productType);

        [return: MarshalAs(UnmanagedType.SafeArray, 
            SafeArraySubType=VarEnum.VT_VARIANT)]
        IIISVersion[] GetAllVersionObjects();
    }
}
