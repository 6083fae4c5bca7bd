/*
 * Acts on folder requests for one location using the DirectoryIndex names and the DirectorySlash
 * flag that DirModuleNames fills in. Evaluate first checks on disk whether the request maps to a
 * directory. A folder without its trailing slash gets a redirect, and a folder with one is
 * rewritten to its first index file that exists. Attach merges another config by appending its
 * names and copying its flag.
 */
using Core;
using Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace ApeModules
{
    sealed class DirectoryConfig2 : LoggerBase, IPolicy
    {
        public string Describe(bool html)
        {
            // The html argument only picks the separator between the two lines, "<br/>" or a
            // newline.
            return "DirectoryIndex " + string.Join(" ", _indexNames.ToArray()) + (html ? "<br/>" : "\n") + "DirectorySlash " + (AllowDirectoryListing ? "On" : "Off");
        }

        /// <summary>
        /// A folder asked without its trailing slash is redirected (301) to it when DirectorySlash
        /// is on; a folder asked with it is served its first index file that exists.
        /// </summary>
        public Core.Verdict Evaluate(Core.IRequestContext context)
        {
            Ape.Web.RequestContext request = (Ape.Web.RequestContext)context;
            HttpApplication app = request.Application2;
            // A request with PathInfo, or one whose attributes cannot be read, is not treated as a
            // directory.
            if (!isDirectory(app)) return Verdict.Continue;
            string path = app.Request.FilePath;
            if (!path.EndsWith("/"))
            {
                // With the option off, a folder without its slash is passed on unchanged.
                if (!AllowDirectoryListing) return Verdict.Continue;
                // Url.Query keeps its leading "?", so "/docs?x=1" is redirected to "/docs/?x=1".
                request.EndWithError(301, path + "/" + app.Request.Url.Query, "");
                return Verdict.Done;
            }
            // Names are tried in list order and the first existing file wins; if none exists, the
            // path stays as it is.
            foreach (string name in _indexNames)
            {
                if (!File.Exists(Path.Combine(app.Request.PhysicalPath, name))) continue;
                // For example, "/docs/" with "index.html" becomes "/docs/index.html"; false keeps
                // the client path base.
                app.Context.RewritePath(path + name, false);
                break;
            }
            return Verdict.Continue;
        }
        public List<string> Entries
        {
            get
            {
                return _indexNames;
            }
        }

        /// <exclude />
        public bool AllowDirectoryListing
        {
            get
            {
                return _dirSlashState;
            }
            set
            {
                _dirSlashState.Value = value;
            }
        }

        public void Attach( IPolicy other )
        {
            // A direct cast, so a policy of any other type throws here instead of being skipped.
            DirectoryConfig2 ctx = (DirectoryConfig2)other;

            _indexNames.AddRange(ctx._indexNames);

            _dirSlashState.CopyFrom(ctx._dirSlashState);
        }

        /// <exclude/> 
        private bool isDirectory( HttpApplication app )
        {
            if (!String.IsNullOrEmpty(app.Request.PathInfo))
                return false;

            string fileName = app.Request.PhysicalPath;
            try
            {
                FileInfo fi = new FileInfo(fileName);
                // An attribute value of -1 is turned into a FileNotFoundException, which the catch
                // below logs before returning false.
                if ((FileAttributes)(-1) == fi.Attributes)
                    throw new FileNotFoundException();
                if ((fi.Attributes & FileAttributes.Directory) != FileAttributes.Directory)
                    return false;

            }
            catch (Exception ex)
            {
                LogNotice("Couldn't get attributes for {0}: {1}", new object[] { fileName, ex.Message });
                return false;
            }

            return true;
        }

        /// <exclude />
        public override string ToString()
        {
            return DirModuleNames.ModuleIdentifier;
        }

        /// <summary>
        /// The slash redirect is on unless a directive turns it off.
        /// </summary>
        private readonly BoolBox _dirSlashState = new BoolBox(true);
        private readonly List<string> _indexNames = new List<string>();
    }
}
