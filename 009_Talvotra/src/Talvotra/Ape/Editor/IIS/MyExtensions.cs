/*
 * Declares contracts only, with no implementations: enums for IIS version and license type, and
 * interfaces for site listing, Python installation and engine queries, autocomplete form movement,
 * registration and file access, spread over several namespaces. ISnapinService joins the
 * file-system, registration and Zoo worker contracts into one interface and adds GetPathType.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Principal;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Talvotra.Ape.Editor.RichEditor;


namespace Talvotra.Ape.Editor.IIS
{
    /// <summary>
    /// None is explicitly 0, so a default-initialized IISVersion is None, and IIS6 and IIS7 follow
    /// as 1 and 2.
    /// </summary>
    public enum IISVersion { None=0, IIS6, IIS7 } 

    public interface IISManagement
    {
        /// <summary>
        /// Sites are keyed by a long, and a Dictionary cannot hold two entries with the same key.
        /// </summary>
        Dictionary<long, SiteInfo> GetSiteList();
    }
   
}
namespace  Talvotra.Ape.Editor.Zoo
{
    public interface IZooEngineWorker
    {
        string GetPythonInstallations();       
        string GetPythonEngines();     
    }
}

namespace Talvotra.Ape.Editor.RichEditor
{
    public interface IMovingAutocompleteForm
    {
        void MoveAutocompleteForm();
    }
}


namespace Talvotra.Ape.Editor
{
    public interface IRegistratorService
    {
        bool IsFreeInstallation();

        bool GetPerSiteLicensingMode();
        void SetPerSiteLicensingMode(bool mode);

        string CreateRegistrationData( string name, string code );
        bool IsRegisteredForServer(string name, string code );
        int CheckTrial();

        string GetServerRegistartion();
        void SaveServerRegistration(string name, string code);
        
        string GetSitesRegistartion( string xmlSites );
        void SaveSitesRegistartion(string xmlSites );

        string GetXmlSiteList();
    }
 }

namespace Talvotra.Ape.Editor
{
    public interface IFileSystemWorker
    {
        bool IsLocal { get; }
        bool Exists(string filename);

        string GetFileEncoding(string filename);

        long GetFileSize(string filname);
        int GetFileAttributes(string filename);


        string ReadFile(string filename, string enc);
        void   WriteFile(string filename, string enc, string str, bool makeHidden);
    }
}



namespace Talvotra.Ape.Editor.Snapin
{
    /// <summary>
    /// Inherits every member of the three base interfaces, so an implementer must supply all of
    /// them plus GetPathType.
    /// </summary>
    public interface ISnapinService : IFileSystemWorker, IRegistratorService, Zoo.IZooEngineWorker
    {
        int GetPathType();
    } 
}


namespace Talvotra.Ape.HardKey
{
    public enum LicenseType
    {
        /// <summary>
        /// SERVER is first and so has value 0, making it the default of an uninitialized
        /// LicenseType.
        /// </summary>
        SERVER,
        SITE,
    }
}
