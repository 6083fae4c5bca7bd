/*
 * Forwards file-system, licensing, registration and site and Python queries from the management
 * client to a server-side module service. Each call hands ModuleServiceProxy.Invoke a name string
 * read from StringTable and an object array of arguments, then casts the returned object to the
 * interface's return type. The class holds no fields, so each call is a single independent round
 * trip. Most methods catch the exception from Invoke and rethrow its InnerException, so callers
 * see the server-side exception itself. CallServiceMethod, GetFileEncoding and GetFileSize let
 * Invoke's exception pass through unchanged.
 */
using System;
using App.Popup;
using Microsoft.Web.Management.Client;
using NineRays.Obfuscator;

namespace Talvotra.Ape.Editor.Snapin
{
    using zoo = Talvotra.Ape.Editor.Zoo;

    [NotObfuscate]
    class SnapinServiceProxy : ModuleServiceProxy, ISnapinService, IFileSystemWorker, IRegistratorService, zoo.IZooEngineWorker
    {
        #region Public Members

        public string CallServiceMethod(string trialURL, string name, string enterpriseName, string licenseNumber)
        {
            // Arguments are matched by position, so the array order must match the parameter order
            // of the service-side method. A null result passes through the string cast as null.
            return (string)this.Invoke((string)StringTable.DecodeAt17874Len40(), new object[] { trialURL, name, enterpriseName, licenseNumber });
        }
        #endregion

        #region IFileSystemWorker Members
        public bool IsLocal
        {
            // Always false, because every file operation in this class runs on the server through
            // Invoke rather than on the local disk.
            get { return false; }
        }

        [NotObfuscate]
        public bool Exists(string filename)
        {
            try
            {
                // Unboxing to bool throws if the service returns null or a non-bool value. That
                // happens inside the try block, so the catch below sees it; it has no inner
                // exception and is rethrown as is.
                return (bool)this.Invoke((string)StringTable.DecodeAt17236Len12(), new object[] { filename });
            }
            catch (Exception ex)
            {
                // Invoke wraps exceptions raised on the service side, so throwing the inner one
                // gives callers the original exception type to catch, such as a file-not-found
                // error.
                if (ex.InnerException != null) throw ex.InnerException;
                // With no inner exception, a bare throw rethrows the original exception and keeps
                // its stack trace.
                throw;
            }
        }

        [NotObfuscate]
        public string GetFileEncoding(string filename)
        {
            // There is no try/catch here, so callers receive Invoke's exception without
            // unwrapping.
            return (string)this.Invoke((string)StringTable.DecodeAt9258Len30(), new object[] { filename });
        }


        public long GetFileSize(string filname)
        {
            // The service result must be a boxed Int64 exactly. An Int32 result would make this
            // unbox throw InvalidCastException. As there is no catch, that exception reaches the
            // caller directly.
            return (long)this.Invoke((string)StringTable.DecodeAt16916Len22(), new object[] { filname });
        }

        [NotObfuscate]
        public int GetFileAttributes(string filename)
        {
            try
            {
                // The service's int result is returned without interpretation; its bit meanings
                // are not decoded here.
                return (int)this.Invoke((string)StringTable.DecodeAt16704Len34(), new object[] { filename });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }

        [NotObfuscate]
        public string ReadFile(string filename, string enc)
        {
            try
            {
                return (string)this.Invoke((string)StringTable.DecodeAt16370Len16(), new object[] { filename, enc });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }

        [NotObfuscate]
        public void WriteFile(string filename, string enc, string str, bool makeHidden)
        {
            try
            {
                // All four values travel in this order, including makeHidden. There is no return
                // value, so success is signalled only by the absence of an exception.
                this.Invoke((string)StringTable.DecodeAt16184Len18(), new object[] { filename, enc, str, makeHidden});
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }
        #endregion

        #region IRegistratorService Members

        [NotObfuscate]
        public bool IsFreeInstallation()
        {
            try
            {
                // An empty array is passed because the service-side method takes no parameters.
                return (bool)this.Invoke((string)StringTable.DecodeAt15872Len36(), new object[] { });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }

        [NotObfuscate]
        public bool GetPerSiteLicensingMode()
        {
            try
            {
                return (bool)this.Invoke((string)StringTable.DecodeAt15446Len46(), new object[] { });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }

        [NotObfuscate]
        public void SetPerSiteLicensingMode(bool mode)
        {
            try
            {
                // The bool is boxed into the argument array and sent as the new mode; nothing is
                // cached locally, so GetPerSiteLicensingMode always asks the service again.
                this.Invoke((string)StringTable.DecodeAt15102Len46(), new object[] { mode });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }

        [NotObfuscate]
        public string CreateRegistrationData(string name, string code)
        {
            try
            {
                // The name and code are sent as given, with no checking on this side. The service
                // builds the returned string.
                return (string)this.Invoke((string)StringTable.DecodeAt6370Len44(), new object[] { name, code });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }

        [NotObfuscate]
        public bool IsRegisteredForServer(string name, string code)
        {
            try
            {
                return (bool)this.Invoke((string)StringTable.DecodeAt14138Len42(), new object[] { name, code });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }

        [NotObfuscate]
        public int CheckTrial()
        {
            try
            {
                // The int must come back as a boxed Int32 for this cast to succeed. Its values are
                // passed to the caller without interpretation.
                return (int)this.Invoke((string)StringTable.DecodeAt5226Len20(), new object[] { });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }

        [NotObfuscate]
        public string GetServerRegistartion()
        {
            try
            {
                return (string)this.Invoke((string)StringTable.DecodeAt13392Len42(), new object[] { });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }

        [NotObfuscate]
        public void SaveServerRegistration(string name, string code)
        {
            try
            {
                this.Invoke((string)StringTable.DecodeAt12702Len44(), new object[] { name, code });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }

        [NotObfuscate]
        public string GetSitesRegistartion(string xmlSites)
        {
            try
            {
                // The XML text is forwarded as an opaque string, and the returned string is not
                // parsed here.
                return (string)this.Invoke((string)StringTable.DecodeAt12150Len40(), new object[] { xmlSites });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }

        [NotObfuscate]
        public void SaveSitesRegistartion(string xmlSites)
        {
            try
            {
                // This is a write with no result, so any failure on the service side surfaces only
                // as the unwrapped exception.
                this.Invoke((string)StringTable.DecodeAt11424Len42(), new object[] { xmlSites });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }
        #endregion
        #region IZooWorker Members

        public string GetXmlSiteList()
        {
            try
            {
                // The site list arrives as XML text, and callers parse it themselves.
                return (string)this.Invoke((string)StringTable.DecodeAt11088Len28(), new object[] { });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }
        #endregion
        #region IZooEngineWorker Members

        public int GetPathType()
        {
            try
            {
                // The path type is returned as a raw int, with no mapping to named values in this
                // class.
                return (int)this.Invoke((string)StringTable.DecodeAt10754Len22(), new object[] { });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }

        #endregion

        #region IZooEngineWorker Members


        public string GetPythonInstallations()
        {
            try
            {
                // The installation list comes back as a single string in whatever format the
                // service produces. It is neither split nor validated here.
                return (string)this.Invoke((string)StringTable.DecodeAt10420Len44(), new object[] { });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }

        public string GetPythonEngines()
        {
            try
            {
                // This follows the same unwrap-and-rethrow pattern as the other calls, so an empty
                // or null string from the service is returned unchanged.
                return (string)this.Invoke((string)StringTable.DecodeAt9862Len32(), new object[] { });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null) throw ex.InnerException;
                throw;
            }
        }
        #endregion
    }
}
