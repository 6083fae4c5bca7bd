/*
 * Turns a request into the text of one log field per function, all with the same signature. Where
 * level is non-null, several of them produce a braced item named by level.Name instead of their
 * own value. Byte counts come from what logio_module put in the context items.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Web;
using Core;
using Http;

namespace ApeModules
{
    /// <summary>
    /// The log format items (mod_log_config) the format table names.
    /// </summary>
    static partial class RequestFormatter
    {
        static TimeSpan Elapsed()
        {
            // Local time minus the current HttpContext's timestamp, so it needs a current
            // HttpContext on the calling thread.
            return DateTime.Now - HttpContext.Current.Timestamp;
        }

        static public string RemoteIPAddress( IRequestContext context, RequestLevel level )
        {
            return context.Request.UserHostAddress;
        }

        static public string LocalIPAddress( IRequestContext context, RequestLevel level )
        {
            return context.GetServerVariable( "LOCAL_ADDR" );
        }

        static public string ExecutionTimeInMicroseconds( IRequestContext context, RequestLevel level )
        {
            // A tick is 100 ns, so dividing by 10 gives microseconds: 25000 ticks give "2500".
            return ( Elapsed().Ticks / 10 ).ToString( CultureInfo.InvariantCulture );
        }

        static public string ExecutionTimeInSecondFrac( IRequestContext context, RequestLevel level )
        {
            // %{NAME}e (the format table's handler form).
            if( level != null ) return EnvironmentVariable( context, level );
            // Fractional seconds in invariant form, such as "0.25".
            return Elapsed().TotalSeconds.ToString( CultureInfo.InvariantCulture );
        }

        static public string ExecutionTimeInSeconds( IRequestContext context, RequestLevel level )
        {
            // %{Header}o: a response header.
            if( level != null ) return context.Response.Headers[level.Name] ?? "-";
            // The cast truncates, so 1.9 seconds logs as "1".
            return ( (long)Elapsed().TotalSeconds ).ToString( CultureInfo.InvariantCulture );
        }

        static public string Filename( IRequestContext context, RequestLevel level )
        {
            return context.Request.PhysicalPath;
        }

        static public string RemoteHost( IRequestContext context, RequestLevel level )
        {
            return context.Request.UserHostName;
        }

        static public string ProtocolOfTheRequest( IRequestContext context, RequestLevel level )
        {
            return context.GetServerVariable( "SERVER_PROTOCOL" );
        }

        static public string RequestMethod( IRequestContext context, RequestLevel level )
        {
            return context.Request.HttpMethod;
        }

        static public string ServerPort( IRequestContext context, RequestLevel level )
        {
            return context.GetServerVariable( "SERVER_PORT" );
        }

        static public string ProcessIDAndThreadID( IRequestContext context, RequestLevel level )
        {
            // Gives "process:thread", where the thread number is the managed thread ID.
            return Process.GetCurrentProcess().Id.ToString( CultureInfo.InvariantCulture ) + ":" + Thread.CurrentThread.ManagedThreadId.ToString( CultureInfo.InvariantCulture );
        }

        static public string QueryString( IRequestContext context, RequestLevel level )
        {
            // Includes the leading "?", and is empty when there is no query.
            return context.Request.Url.Query;
        }

        static public string RedirectedStatus( IRequestContext context, RequestLevel level )
        {
            // An error's answer is made after the log line: its HttpException's status, else 500.
            Exception error = ( (Ape.Web.RequestContext)context ).Application2.Context.Error;
            // An HttpException for 404 logs "404", any other error "500", and no error the
            // response's own status.
            return ( error == null ? context.Response.StatusCode : error is HttpException ? ( (HttpException)error ).GetHttpCode() : 500 ).ToString( CultureInfo.InvariantCulture );
        }

        static public string RemoteUser( IRequestContext context, RequestLevel level )
        {
            // %{note}n: a note of the request's modules.
            string note;
            // A note that is missing logs "-".
            if( level != null ) return ( (Ape.Web.RequestContext)context ).StringValues.TryGetValue( level.Name, out note ) ? note : "-";
            return context.GetServerVariable( "REMOTE_USER" );
        }

        static public string RequestURLPath( IRequestContext context, RequestLevel level )
        {
            // %{Header}i: a request header.
            if( level != null ) return context.Request.Headers[level.Name] ?? "-";
            return context.Request.Path;
        }

        static public string ServerName( IRequestContext context, RequestLevel level )
        {
            // %{name}C: a request cookie.
            if( level != null ) return context.Request.Cookies[level.Name] == null ? "-" : context.Request.Cookies[level.Name].Value;
            return context.GetServerVariable( "SERVER_NAME" );
        }

        /// <summary>
        /// %{NAME}e: the request's environment variable, empty when unset.
        /// </summary>
        static public string EnvironmentVariable( IRequestContext context, RequestLevel level )
        {
            string value;
            ( (Ape.Web.RequestContext)context ).Store.TryGet( level.Name, out value );
            return value ?? "";
        }

        /// <summary>
        /// Sum of the two byte counts logio_module stored for the request; "-" without them.
        /// </summary>
        static string FormatBytes( string bodyKey, string headersKey, IRequestContext context )
        {
            System.Collections.Generic.Dictionary<string, object> items = ( (Ape.Web.RequestContext)context ).ContextItems;
            // Only the body key is checked, so the headers key is expected whenever the body key
            // is present; 1200 and 300 log "1500".
            if( !items.ContainsKey( bodyKey ) ) return "-";
            return ( Convert.ToInt64( items[bodyKey] ) + Convert.ToInt64( items[headersKey] ) ).ToString( CultureInfo.InvariantCulture );
        }

        /// <summary>
        /// %B/%b: bytes of the response body (logio_module's count); %b gives "-" for none.
        /// </summary>
        static string FormatFlag( IRequestContext context, bool flagged )
        {
            object size;
            ( (Ape.Web.RequestContext)context ).ContextItems.TryGetValue( Modules.LogIoModule.HttpOutputSizeKey, out size );
            // A missing count leaves size null, and Convert.ToInt64 turns null into 0, so %b logs
            // "-" and %B logs "0".
            long bytes = Convert.ToInt64( size );
            return flagged && bytes == 0 ? "-" : bytes.ToString( CultureInfo.InvariantCulture );
        }
    }
}
