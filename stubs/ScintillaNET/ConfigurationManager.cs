// Stand-in for ScintillaNET 2.x's configuration manager: reads the language settings (comment
// markers and the colours of the styles) from a ScintillaNET.xml file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ScintillaNET
{
    public class ConfigurationManager
    {
        private readonly Scintilla _owner;

        internal ConfigurationManager(Scintilla owner) { _owner = owner; }

        /// <summary>
        /// The configuration file; a relative path is taken from the working directory.
        /// </summary>
        public string CustomLocation { get; set; }

        public string Language { get; set; }

        internal Lexing Lexing { get; private set; }

        /// <summary>
        /// Applies the settings of Language from CustomLocation; a missing file or language leaves
        /// the text plain.
        /// </summary>
        public void Configure()
        {
            Lexing = null;
            if (string.IsNullOrEmpty(CustomLocation) || !File.Exists(CustomLocation))
                return;
            XElement language = XDocument.Load(CustomLocation).Root.Elements("Language")
                .FirstOrDefault(l => string.Equals((string)l.Attribute("Name"), Language, StringComparison.OrdinalIgnoreCase));
            if (language == null)
                return;
            Lexing = new Lexing(language);
            _owner.Colourise();
        }
    }

    /// <summary>
    /// One language of the configuration file: its comment markers and, for the xml lexer, the
    /// colours of its styles.
    /// </summary>
    internal class Lexing
    {
        // Scintilla's style names of the xml lexer.
        private static readonly Regex XmlPattern = new Regex(
            @"(?<COMMENT><!--[\s\S]*?-->)|(?<TAG></?[\w:.\-]+|/?>|<\?[\w:.\-]+|\?>)|(?<ATTRIBUTE>[\w:.\-]+)(?=\s*=)|(?<DOUBLESTRING>""[^""]*"")|(?<SINGLESTRING>'[^']*')");

        public Lexing(XElement language)
        {
            XElement lexer = language.Element("Lexer");
            if (lexer != null)
            {
                LineCommentPrefix = (string)lexer.Attribute("LineCommentPrefix");
                StreamCommentPrefix = (string)lexer.Attribute("StreamCommentPrefix");
                StreamCommentSuffix = (string)lexer.Attribute("StreamCommentSuffix");
            }
            Styles = new Dictionary<string, Color>();
            if (lexer != null && (string)lexer.Attribute("LexerName") == "xml" && language.Element("Styles") != null)
            {
                foreach (XElement style in language.Element("Styles").Elements("Style"))
                    Styles[(string)style.Attribute("Name")] = Color.FromName((string)style.Attribute("ForeColor"));
                Pattern = XmlPattern;
            }
        }

        public string LineCommentPrefix { get; private set; }
        public string StreamCommentPrefix { get; private set; }
        public string StreamCommentSuffix { get; private set; }
        public Dictionary<string, Color> Styles { get; private set; }
        public Regex Pattern { get; private set; }
    }
}
