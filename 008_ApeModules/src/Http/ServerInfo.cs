using System;
using System.Web;

namespace Http
{
    /// <summary>
    /// gathers useful constants
    /// </summary>
    internal class ServerInfo
    {
        #region public
        /// <summary>
        /// handler name property
        /// </summary>
        static public readonly string HandlerExtension = ".apehandler";

        /// <summary>
        /// handler name environment variable
        /// </summary>
        static public readonly string HandlerTypeVariable = "TALVOTRA_APE_HANDLER_TYPE";

        /// <summary>
        /// gets api version number
        /// </summary>
        static public string ModuleVersion
        {
            get
            {
                return ApiVersionNumberValue;
            }
        }

        /// <summary>
        /// gets machine name and server port
        /// </summary>
        static public string ServerAddress
        {
            get
            {
                HttpContext context = HttpContext.Current;

                if( context != null && context.Request != null )
                {
                    // The machine name is used rather than the Host header, so the result does not
                    // depend on what a client sent.
                    string serverNameAndPort = String.Format( "{0}:{1}", context.Server.MachineName, context.Request.ServerVariables["SERVER_PORT"] );
                    return serverNameAndPort;
                }

                // Outside of a request, for example during startup or on a background thread, this
                // value is returned as a fallback.
                return "localhost";
            }
        }

        /// <summary>
        /// gets server software
        /// </summary>
        static public string ServerSoftware
        {
            get
            {
                // The value is cached only after a non-empty read, so calls made without a request
                // context keep retrying instead of fixing a null for good.
                if( String.IsNullOrEmpty( serverSoftwareValue ) )
                {
                    try
                    {
                        // HttpContext.Current is null outside a request; the resulting exception
                        // is swallowed and null is returned.
                        serverSoftwareValue = HttpContext.Current.Request.ServerVariables["SERVER_SOFTWARE"];
                    }
                    catch( Exception )
                    {
                        // The failure is ignored on purpose so that callers never see an exception
                        // from this property.
                        ;
                    }
                }

                return serverSoftwareValue;
            }
        }

        /// <summary>
        /// gets product version number
        /// </summary>
        static public string ProductVersion
        {
            get
            {
                return "2.2.8";
            }
        }

        /// <summary>
        /// gets assembly version number
        /// </summary>
        static public string AssemblyVersion
        {
            get
            {
                // The version is looked up through reflection on first use and then reused;
                // concurrent first calls may both compute it and store the same value.
                if( String.IsNullOrEmpty( assemblyVersionValue ) )
                {
                    assemblyVersionValue = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }

                return assemblyVersionValue;
            }
        }

        /// <summary>
        /// maximal entry size
        /// </summary>
        static public int MaxEntrySize
        {
            get
            {
                return 100000;
            }
        }

        /// <summary>
        /// maximal entry count
        /// </summary>
        static public int MaxEntryCount
        {
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// default timeout
        /// </summary>
        static public TimeSpan Timeout
        {
            get
            {
                // Five seconds.
                return new TimeSpan( 0, 0, 5 );
            }
        }

        /// <summary>
        /// file name looked for in file tree
        /// </summary>
        static public string AccessFileName
        {
            get
            {
                return ".htaccess";
            }
        }

        #endregion //public

        #region nonpublic

        /// <summary>
        /// API version number
        /// </summary>
        static private readonly string ApiVersionNumberValue = "1.1";

        /// <summary>
        /// server version
        /// </summary>
        static private string serverSoftwareValue;

        /// <summary>
        /// assembly version number
        /// </summary>
        static private string assemblyVersionValue;

        /// <summary>
        /// date format used with HTTP date header
        /// </summary>
        static private readonly string DateFormat = "dd MMM yyyy HH:mm:ss";

        #endregion //nonpublic
    }
}
