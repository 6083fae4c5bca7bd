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
            LogError(value1);
            return false;
        }

        protected virtual RequestPhase GetPhase()
        {
            return RequestPhase.All;
        }

        /// <summary>
        /// A section opens: &lt;IfModule&gt; and &lt;Limit&gt; are entered (IfModule only for a loaded
        /// module); any other section is not allowed here. False skips the section's lines.
        /// </summary>
        protected virtual bool OnSection(string name, string argument)
        {
            if (name == "ifmodule")
            {
                bool negate = argument.StartsWith("!");
                return htaccessProcessor.GetProvider().IsLoaded(argument.TrimStart('!')) != negate;
            }
            if (name == "limit" || name == "limitexcept") return true;
            LogError("<" + name + "> not allowed here");
            return false;
        }

        protected virtual void OnSectionEnd(string name)
        {
        }

        /// <summary>
        /// Reads a configuration file: joins continued lines, skips comments, follows Include and
        /// sections, and hands each directive on. False when the file cannot be read.
        /// </summary>
        public bool Accepts(string file)
        {
            string error = "";
            StringBuilder content = new StringBuilder();
            this.configFileName = file;
            if (!isNotCircular(file)) return false;
            addToLoadedIncludedFiles(file);
            if (!ServerTools.ReadFileContent(file, content, ref error))
            {
                LogError(error);
                return false;
            }
            int lineNumber = 0, skipped = 0;
            StringBuilder line = new StringBuilder();
            foreach (string physical in ServerTools.SplitLines(content))
            {
                lineNumber++;
                line.Append(physical.Trim());
                if (IsLineMultiline(line)) continue;
                string text = line.ToString().Trim();
                line.Length = 0;
                this.currentLine = lineNumber;
                this.configFileName = file;
                if (text.Length == 0 || text[0] == '#') continue;
                if (text.StartsWith("</"))
                {
                    if (skipped > 0) skipped--;
                    else OnSectionEnd(text.Substring(2).TrimEnd('>').Trim().ToLowerInvariant());
                    continue;
                }
                if (text[0] == '<')
                {
                    string tag = text.Substring(1).TrimEnd('>').Trim();
                    int space = tag.IndexOfAny(new[] { ' ', '\t' });
                    string name = (space < 0 ? tag : tag.Substring(0, space)).ToLowerInvariant();
                    string argument = space < 0 ? "" : ServerTools.TrimQuotes(tag.Substring(space).Trim());
                    if (skipped > 0 || !OnSection(name, argument)) skipped++;
                    continue;
                }
                if (skipped > 0 || HandleInclude(text)) continue;
                OnDirective(text, lineNumber, "");
            }
            return true;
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
                int separatorPos = fileName.LastIndexOfAny(new[] { '\\', '/' });
                // A wildcard name without a separator (\ or /) leaves the list empty, so the include is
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
                    // register and load the file
                    htaccessProcessor.Register(item);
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
