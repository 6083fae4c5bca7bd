using System;
using System.IO;
using System.Web;

using Http;

namespace Modules
{
  internal sealed partial class SendAsIsModule : HandlerBase
  {
    internal const string HandlerName = "send-as-is";

    internal static readonly string ModuleName = @"asis_module";
    private readonly System.Web.HttpContext aApache;

    public SendAsIsModule(System.Web.HttpContext apache, AsyncCallback callback) : base(callback)
    {
      aApache = apache;
    }

    public override string ToString()
    {
      return ModuleName;
    }

    /// <summary>
    /// Lines up to the first blank line are headers and the rest is the body; for example "Status:
    /// 404 Not Found" sets the code to 404 and the description to "Not Found".
    /// </summary>
    private void ParseResponse(TextReader reader)
    {
      string line;
      bool status = true;
      while ((line = reader.ReadLine()) != null)
      {
        //status and headers endded blank line
        if (status && string.IsNullOrEmpty(line))
        {
          // ok, we go it all! Any content left is the response 
          status = false;
        }
        // Check the status for this response (assuming it has one)
        else if (status)
        {
          // The line is split at most once, so a value containing colons stays whole; the value
          // keeps any space that follows the colon.
          var parts = line.Split(new char[] {':'}, 2);
          var header = parts[0] ?? "";
          var value = "";
          if (parts.Length > 1)
            value = parts[1] ?? "";

          if ("status" == header.ToLowerInvariant())
          {
            var valueParts = value.Trim().Split(new char[] {' '}, 2);
            // A status code that is not numeric, or does not fit in a short, makes Convert.ToInt16
            // throw.
            aApache.Response.StatusCode = Convert.ToInt16(valueParts[0]);
            if (valueParts.Length > 1)
              aApache.Response.StatusDescription = valueParts[1] ?? "";
          }
          else
            aApache.Response.AddHeader(header, value);
        }
        else
        {
          // this must be the start of the response - so write it
          // and all the rest of it to the client.
          aApache.Response.Write(line + "\r\n");
        }
      }
    }
  }
}
