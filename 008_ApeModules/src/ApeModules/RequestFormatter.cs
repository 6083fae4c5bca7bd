/*
 * Supplies small log-field formatters that all take a request context and a level and return the
 * text for one field. The two byte formatters pass a pair of LogIoModule size keys to FormatBytes:
 * input size with request headers, or output size with response headers. The flag pair passes
 * false or true to FormatFlag. FormatDash always gives a "-" placeholder, and FormatRaw returns
 * ServerTools' raw request text.
 */
using ApeModules; using App.States; using Attributes; using Core; using Ape.Web; using Http; using App.Errors; using System; using System.IO; using System.Xml; using System.Text; using System.Data.OracleClient; using System.Xml.XPath; using System.Reflection; using System.Diagnostics; using System.Collections; using System.Security.Cryptography; using System.Security.Principal; using System.Runtime.InteropServices; using System.Text.RegularExpressions; using System.Security.AccessControl; using System.Security.Authentication.ExtendedProtection.Configuration; 

namespace ApeModules
{
    static partial class RequestFormatter
    {
	    static public string FormatDefault( IRequestContext context, RequestLevel level )
        {
		    return FormatBytes( Modules.LogIoModule.HttpInputSizeKey, Modules.LogIoModule.RequestHeadersSizeKey, context );
	    }
	    static public string FormatAlternate( IRequestContext context, RequestLevel level )
        {
		    return FormatBytes( Modules.LogIoModule.HttpOutputSizeKey, Modules.LogIoModule.ResponseHeadersSizeKey, context );
	    }
	    static public string FormatDash( IRequestContext context, RequestLevel level )
        {
		    return "-";
	    }
	    static public string FormatRaw( IRequestContext context, RequestLevel level )
        {
            return ServerTools.GetRawRequest(context);
        }
	    static public string FormatUnflagged( IRequestContext context, RequestLevel level )
        {
		    return FormatFlag( context, false );
	    }
	    static public string FormatFlagged( IRequestContext context, RequestLevel level )
        {
		    return FormatFlag( context, true );
	    }

    }
}
