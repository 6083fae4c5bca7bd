/*
 * Implements X-Sendfile: when a handler sets the X-Sendfile header, the response body is replaced
 * with the named file. ExpiresModuleNames is the rule set: Build makes an XSendFileConfig per
 * context, and HandleDirective sets its two switches from the XSendFile and XSendFileAllowAbove
 * directives. Attach copies a parent's switches, and Describe prints them back as directives.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.IO;
using Core;
using Http;
using Talvotra.Ape;

namespace ApeModules
{
    internal class ExpiresModuleNames : LoggerBase, IRuleSet
    { 
        internal static readonly string moduleId = "xsendfile_module";
        internal static readonly string SendFileHeader = "X-Sendfile";

        /// <summary>
        /// Both directives take a single on/off flag.
        /// </summary>
        readonly ApeOption[] directives_ = new ApeOption[]{
           new ApeOption("XSendFile", ContentCategory.FLAG, FileAccessFlags.Always, EAllowOverride.FileInfo, "Enables or disables header processing"),
           new ApeOption("XSendFileAllowAbove", ContentCategory.FLAG, FileAccessFlags.Always, EAllowOverride.FileInfo, "Allows or disallows sending files above Request path"),
        };
        public ApeOption[] Directives
        {
            get { return directives_; }
        }

        public string ModuleName
        {
            get { return moduleId; }
        }

        public string SourceFile
        {
            get
            {
                return string.Empty;
            }
        }

        public CachePolicyFlags Kind
        {
            get
            {
                return CachePolicyFlags.XSendFileModule;
            }
        }

        public IPolicy Build(IUrlContext context)
        {
            return new XSendFileConfig();
        }

        public bool HandleDirective(IUrlContext context, IPolicy data, string directive, List<string> args, ELimit limit)
        {
            XSendFileConfig data2 = (XSendFileConfig)data;
            switch(directive)
            {
                // Only "on", in any case, enables; Off or any other word disables. args[0] must
                // exist.
                case "xsendfile":data2.SendFileEnabled=(string.Compare("on",args[0],StringComparison.OrdinalIgnoreCase)==0);return true;
                case "xsendfileallowabove":data2.SendFileAboveEnabled=(string.Compare("on",args[0],StringComparison.OrdinalIgnoreCase)==0);return true;
            }
            return false;
        }
    }

    internal class XSendFileConfig : LoggerBase, IPolicy
    {
        /// <summary>
        /// After the handler: a response carrying X-Sendfile gets the named file (relative to the
        /// requested file's folder; above it only with XSendFileAllowAbove) as its body, and the
        /// header is dropped.
        /// </summary>
        public Core.Verdict Evaluate(Core.IRequestContext context)
        {
            HttpResponse response = context.Response;
            string file = response.Headers[ExpiresModuleNames.SendFileHeader];
            // When the module is disabled, the header is left on the response untouched.
            if (!SendFileEnabled || string.IsNullOrEmpty(file)) return Verdict.Continue;
            // The header is removed before the checks, so a 403 or 404 response carries no header
            // either.
            response.Headers.Remove(ExpiresModuleNames.SendFileHeader);
            string folder = Path.GetDirectoryName(context.Request.PhysicalPath);
            // GetFullPath folds .. segments, and an absolute header value replaces the folder in
            // Combine, so the check below sees the real target. Example: folder C:\site\a with
            // ..\b.txt becomes C:\site\b.txt.
            string path = Path.GetFullPath(Path.Combine(folder, file));
            // The appended separator keeps a sibling such as C:\site\ab from passing as inside
            // C:\site\a. The example above fails this test and gets 403 unless XSendFileAllowAbove
            // is on.
            if (!SendFileAboveEnabled && !path.StartsWith(folder + Path.DirectorySeparatorChar))
            {
                context.EndWithError(403, "");
                return Verdict.Done;
            }
            if (!File.Exists(path))
            {
                context.EndWithError(404, "");
                return Verdict.Done;
            }
            // Clears the content the handler wrote; headers other than X-Sendfile are kept.
            response.ClearContent();
            response.WriteFile(path);
            return Verdict.Continue;
        }
        /// <summary>
        /// BoolBox values convert to bool when read, which the getters and Describe rely on.
        /// </summary>
        readonly BoolBox sendFileEnabled_ = new BoolBox(false);
        readonly BoolBox sendFileAboveEnabled_ = new BoolBox(false);

        public bool SendFileEnabled
        {
            get {return sendFileEnabled_;}
            set{sendFileEnabled_.Value=value;}
        }
        public bool SendFileAboveEnabled
        {
            get { return sendFileAboveEnabled_; }
            set { sendFileAboveEnabled_.Value = value; }
        }

		public void Attach(IPolicy Data)
		{
			XSendFileConfig m=(XSendFileConfig)Data;
			// The parent must be an XSendFileConfig; each of its boxes is passed to CopyFrom on
			// the matching box here.
			sendFileEnabled_.CopyFrom(m.sendFileEnabled_);
			sendFileAboveEnabled_.CopyFrom(m.sendFileAboveEnabled_);
		}

		public string Describe(bool list_dir_and_subdir)
		{
			StringBuilder code = new StringBuilder();
			code.AppendFormat("XSendFile {0}\r\n",sendFileEnabled_?"On":"Off");
			code.AppendFormat("XSendFileAllowAbove {0}\r\n",sendFileAboveEnabled_?"On":"Off");
			return code.ToString();
		}
    }
}
