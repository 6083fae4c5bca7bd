namespace Ape.Web
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.IO;
    using Talvotra.Ape;
    using ApeModules;
    using Core;
    using Http;

    internal partial class HtaccessConfigLoader : LoggerBase, IFilter
    {
        /// <summary>
        /// Paths are stored lower-cased, so two spellings of one path that differ only in case
        /// count as the same include.
        /// </summary>
        private readonly List<string> alreadyLoadedIncludes = new List<string>();
        // The collection to store the include stack 
        private readonly Stack<string> includesStack = new Stack<string>();
        // the current parsed file name
        private string configFileName = "";
        // the current parsed file line
        private int currentLine;
        // whether an error occurred
        private bool errorLogged;
        private readonly RequestContext ape;
        private readonly ConfigBlock htaccessProcessor;
        private RequestPhase currentPhase = RequestPhase.All;

        public HtaccessConfigLoader(RequestContext ape, ConfigBlock htaccessProcessor)
        {
            this.ape = ape;
            this.htaccessProcessor = htaccessProcessor;
        }

        public override string ToString()
        {
            return "HtaccessLoader";
        }

        public bool Failed
        {
            get
            {
                return this.errorLogged;
            }
        }



        protected void LogError(string message)
        {
            // show the warning message
            string s = message.Replace("{", "{{").Replace("}", "}}");
            // Braces are doubled because the formatted text is passed to Log with an argument
            // array, so a literal brace in the message would otherwise be read as a format
            // placeholder.
            this.ape.Log(ELogLevel.WARN, "ConfigLoader",
                string.Format("{0}({1}): {2}", this.configFileName, this.currentLine, s), new object[0]);
        }


        #region internal simple handlers

        protected virtual bool OnDirective(string directive, long lineNumber, string value)
        {
            string value1 = "";
            // try some known directives
            if (this.htaccessProcessor.ProcessDirective(directive, ref value1)) return true;
            return false;
        }

        protected virtual RequestPhase OnPath()
        {
            return RequestPhase.All;
        }

        #endregion

        #region internal processors

        /// <summary>
        /// checks for multiline directives and strips the trailing backslash
        /// </summary>
        private static bool IsLineMultiline(StringBuilder line)
        {
            // A trailing backslash marks a continued line; it is removed from the buffer so the
            // next physical line can be appended without it.
            if (line.ToString().EndsWith("\\"))
            {
                line.Length = line.Length - 1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads the files named by an include directive
        /// </summary>
        private bool HandleInclude(string line)
        {
            if (!DirectivePatterns.Include.IsMatch(line)) return false;

            Match match = DirectivePatterns.Include.Match(line);
            string param = match.Groups[1].Value.Trim();

            param = ServerTools.TrimQuotes(param);
            string fileName = htaccessProcessor.Resolve(param);

            // An unresolvable include is reported as not handled, and nothing is registered for
            // it.
            if (string.IsNullOrEmpty(fileName)) return false;

            // The resolved name is registered before wildcard expansion, so a pattern such as
            // "conf\*.htaccess" is registered as the pattern itself, not as each matching file.
            htaccessProcessor.Register(fileName);


            string[] fileList = new string[0];
            // check if the file name contains wildcard characters
            if (-1 == fileName.IndexOfAny(new[] { '*', '?' }))
            {
                fileList = new[] { fileName };
            }
            else
            {
                // handle the wildcard characters
                // get the directory name
                int separatorPos = fileName.LastIndexOf('\\');
                // A wildcard name without a backslash leaves the list empty, so the include is
                // reported as handled while loading nothing.
                if (-1 != separatorPos)
                {
                    // The directory part keeps its trailing separator. For example,
                    // "C:\site\*.conf" splits into "C:\site\" and "*.conf".
                    string directoryName = fileName.Substring(0, separatorPos + 1);
                    string fileNameOnly = fileName.Substring(separatorPos + 1);

                    try
                    {
                        if (Directory.Exists(directoryName))
                        {
                            fileList = Directory.GetFiles(directoryName, fileNameOnly);
                        }
                    }
                    catch (Exception e)
                    {
                        // A bad directory or pattern is logged with the current file and line, and
                        // the include counts as not handled.
                        LogError(e.Message);
                        return false;
                    }
                }
            }

            // cache the old config file value 
            string oldFileName = this.configFileName;
            try
            {
                // load the include file or files if wildcard characters are specified
                foreach (string item in fileList)
                {
                    // load the file
                    if (!this.Accepts(item)) return false;
                }
            }
            catch (Exception exception)
            {
                // An exception from a nested load is logged only; the include still counts as
                // handled.
                this.ape.Log(ELogLevel.ERROR, this,
                    "Exception occured while loading includes {0}", new object[] { exception });
            }

            // return the current config file value
            this.configFileName = oldFileName;
            return true;
        }

        // this function returns whether this is a new file that hasn't used been included before
        private bool isNotCircular(string absFilePath)
        {
            if (alreadyLoadedIncludes.Contains(absFilePath.ToLowerInvariant())) return false;
            return true;
        }

        private void addToLoadedIncludedFiles(string absFilePath)
        {
            alreadyLoadedIncludes.Add(absFilePath.ToLowerInvariant());
        }
        #endregion
    }
}
