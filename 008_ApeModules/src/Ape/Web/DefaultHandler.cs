#if !MONO
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Resources;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using Talvotra.Ape;
using Http;

namespace Ape.Web
{
    /// <summary>
    /// Embedded module's resource request asynchronous result
    /// </summary>
    class DefaultHandler : HandlerBase
    {
        readonly HttpContext _context;

        public DefaultHandler(HttpContext context, AsyncCallback cb)
            : base(cb)
        {
            _context = context;
        }

        public override void Execute()
        {
            string requestUrl = _context.Request.RawUrl;
            //remove "/_ape_embedded_/";
            requestUrl = requestUrl.Remove(0, EmbeddedModule.UrlPrefix.Length);

            //construct resource name
            requestUrl = requestUrl.Replace("/", "_");
            requestUrl = requestUrl.Replace(".", "_");


            object resource = ApeDeveloperResources.ResourceManager.GetObject(requestUrl) as object;
            if (resource != null)
            {
                string mimeType = "text/plain";
                byte[] byteContent = null;
                if (requestUrl.EndsWith("_js"))
                {
                    mimeType = "application/x-javascript";
                    byteContent = System.Text.Encoding.UTF8.GetBytes((string)resource);
                }
                else if (requestUrl.EndsWith("_css"))
                {
                    mimeType = "text/css";
                    byteContent = Encoding.UTF8.GetBytes((string)resource);
                }
                else if (requestUrl.EndsWith("_html"))
                {
                    mimeType = "text/html";
                    byteContent = Encoding.UTF8.GetBytes((string)resource);
                }
                else if (requestUrl.EndsWith("_ico"))
                {
                    mimeType = "image/ico";
                    Icon icon = (Icon)resource;
                    MemoryStream ms = new MemoryStream();
                    icon.Save(ms);
                    byteContent = ms.ToArray();
                    icon.Dispose();
                    ms.Close();
                }
                else if (requestUrl.EndsWith("_png"))
                {
                    mimeType = "image/png";
                    Bitmap bmp = (Bitmap)resource;
                    MemoryStream ms = new MemoryStream();
                    bmp.Save(ms, ImageFormat.Png);
                    byteContent = ms.ToArray();
                    bmp.Dispose();
                    ms.Close();

                }

                if (byteContent != null)
                {
                    _context.Response.AddHeader("Cache-Control", "public, max-age=3600");
                    _context.Response.OutputStream.Write(byteContent, 0, byteContent.Length);
                    _context.Response.ContentType = mimeType;
                }
                else
                {
                    string str, content;
                    HttpResponses.BuildErrorResponse(HttpStatus.InternalServerError, "", "", "", out str, out content);
                    _context.Response.Status = str;
                }
            }
            else
            {
                string str, content;
                HttpResponses.BuildErrorResponse(HttpStatus.NotFound, requestUrl, "", "", out str, out content);
                byte[] data = Encoding.UTF8.GetBytes(content);
                _context.Response.OutputStream.Write(data, 0, data.Length);
                _context.Response.Status = str;
            }

            SignalRequestComplete();
        }
    }
}
#endif
