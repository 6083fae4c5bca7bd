/*
 * Provides an .htaccess editor with syntax highlighting. The constructor registers separators and
 * highlight descriptors for comments, directive lists, variables, back-references, numbers, quoted
 * strings, bracketed flags and and/or, then turns highlighting on. The directive and container
 * lists are read through virtual getters, so a subclass can change which names are drawn red. When
 * autocomplete inserts an opening container tag, it appends " >" and sets a flag that the
 * cursor-correction override uses to step back one place. Commenting and uncommenting add or strip
 * a '#' at line starts, working on the shared _selStart/_selLength: SaveCursorPos fills them first
 * and RestoreCursorPos applies them last.
 */
#region

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Talvotra.Ape.Editor.RichEditor
{
    internal class HtaccessEditorTextBox : EditorTextBox
    {
        protected static Color ColorKeyword = Color.FromArgb(0, 0, 170);
        protected static Color ColorSpecialKeyword = Color.FromArgb(0, 0, 230);
        protected static Color ColorContainer = Color.FromArgb(0, 0, 90);
        /// <summary>
        /// Used for the two red-listed arrays; those are registered with a final flag of false,
        /// while the ordinary lists pass true.
        /// </summary>
        protected static Color colorUnexcepted = Color.Red;

        protected static readonly string[] _keywords =
			{
				"AuthName", "AuthType", "Require", "Satisfy", "SetInputFilter", "SetOutputFilter", "SetHandler",
				"ErrorDocument",
				// mod_auth_basic
				"AuthBasicProvider", "AuthBasicAuthoritative",
				//mod_auth_digest
				"AuthDigestAlgorithm", "AuthDigestDomain", "AuthDigestNonceFormat",
				"AuthDigestNonceLifetime", "AuthDigestProvider", "AuthDigestQop",
				//mod_auth_anon
				"Anonymous", "Anonymous_LogEmail", "Anonymous_MustGiveEmail", "Anonymous_NoUserID", "Anonymous_VerifyEmail",
				//mod_authn_dbd
				"AuthDBDUserPWQuery", "AuthDBDUserRealmQuery", "AuthDefaultAuthoritative",
				//mod_authn_file
				"AuthUserFile",
				//mod_authz
				"AuthzDefaultAuthoritative",
				//mod_authz_groupfile
				"AuthGroupFile", "AuthzGroupFileAuthoritative",
				//mod_authz_host
				"Allow", "Deny", "Order",
				//mod_authz_user
				"AuthzUserAuthoritative",

				//mod_proxy
				"ProxyPass", "ProxyPassMatch", "ProxyPassReverse",
				"ProxyPassReverseCookieDomain", "ProxyPassReverseCookiePath", "BalancerMember", "ProxyPreserveHost",

				//mod_rewrite 
				"RewriteBase", "RewriteCond", "RewriteEngine", "RewriteHeader", "RewriteMap", "RewriteOptions",
				"RewriteRule", "RewriteProxy", "RewriteLog", "RewriteLogLevel",

				//mod_expires
				"ExpiresActive", "ExpiresByType", "ExpiresDefault",
				//mod_headers
				"Header", "RequestHeader",
				//mod_setenvif
				"PassEnv", "SetEnv", "UnsetEnv",
				"BrowserMatch", "BrowserMatchNoCase",
				"SetEnvIf", "SetEnvIfNoCase",
				//mod_cache
				"CacheDefaultExpire", "CacheDisable", "CacheEnable", "CacheIgnoreCacheControl", "CacheIgnoreNoLastMod",
				"CacheLastModifiedFactor", "CacheMaxExpire", "CacheStoreNoStore", "CacheStorePrivate",
				"CacheIgnoreQueryString", "CacheVaryByParams", "CacheVaryByHeaders", "CacheDebugHeader",
				//mod_gzip
				"mod_gzip_on", "mod_gzip_add_header_count", "mod_gzip_min_http", "mod_gzip_minimum_file_size", "mod_gzip_maximum_file_size", "mod_gzip_item_include", "mod_gzip_item_exclude", "mod_gzip_handle_methods", "mod_gzip_send_vary", "mod_gzip_compression_level",
				//mod_deflate
				"DeflateCompressionLevel", "FilterDeclare", "FilterProvider", "FilterChain", "FilterTrace", "FilterProtocol",
				//mod_hotlink
				"HotlinkAllow", "HotlinkDeny", "HotlinkExpires", "HotlinkInvolveIP", "HotlinkProtect", "HotlinkSignature",
				//mod_dosevasive
				"DOSHashTableSize", "DOSWhiteList", "DOSPageCount", "DOSSiteCount", "DOSPageInterval",
				"DOSSiteInterval", "DOSBlockingPeriod", "DOSCloseSocket", "DOSSystemCommand",
				//mod_log_config
				"CustomLog", "LogFormat", "TransferLog",
				//mod_mime
				"AddHandler", "AddCharset", "AddEncoding", "AddInputFilter", "AddLanguage", "AddOutputFilter", "AddType",
				"DefaultLanguage", "ModMimeUsePathInfo", "MultiviewsMatch",
				"RemoveCharset", "RemoveEncoding", "RemoveHandler", "RemoveInputFilter", "RemoveLanguage", "RemoveOutputFilter",
				"RemoveType",
				//mod_linefreeze
				"LinkFreezeEngine", "LinkFreezePageSizeLimit", "LinkFreezeRule",
				//mod_headers
				"ReplaceFilterDefine", "ReplacePattern", "HeaderReplacePattern", "RequestHeaderPattern",
				//mod_speling
				"CheckCaseOnly", "CheckSpelling", "CheckBaseName",
				//mod_usertrack
				"CookieDomain", "CookieExpires", "CookieName", "CookieStyle", "CookieTracking",
				//mod_dir
				"DirectoryIndex", "DirectorySlash",
				//mod_dbd
				"DBDExptime", "DBDKeep", "DBDMax", "DBDMin", "DBDPersist", "DBDParams", "DBDPrepareSQL", "DBDPrepareProc",
				"DBDriver",
				//mod_info
				"AddModuleInfo",
				//mod_ext_rewrite
				"SeoRule", "SeoCond",
				//mod_xsendfile
				"XSendFile", "XSendFileAllowAbove", "XSendFilePath",
				//mod_antibot
				"AntibotEngine", "AntibotDebug", "AntibotCond", "AntibotRule"
			};

        /// <summary>
        /// These directives are registered bold in red; the commented "exceptions" are names from
        /// the same module that sit in _keywords and so keep the ordinary colour.
        /// </summary>
        protected static readonly string[] _unexcepted_keywords =
			{
				//mod_log_config
				"LogLevel", "ErrorLog",
				//mod_so
				"LoadModule",
				//core
				"Include", "AccessFileName", "AllowOverride", "Options",
				//mod_auth_digest
				// exceptions: "AuthDigestDomain", "AuthDigestNonceLifetime", "AuthDigestProvider", "AuthDigestQop"
				"AuthDigestNcCheck", "AuthDigestShmemSize",
				//mod_proxy
				// exceptions: "BalancerMember"
				"NoProxy", "ProxyBadHeader", "ProxyBlock", "ProxyDomain", "ProxyErrorOverride", "ProxyIOBufferSize",
				"ProxyMaxForwards", "ProxyReceiveBufferSize", "ProxyRemote", "ProxyRemoteMatch", "ProxyRequests",
				"ProxyTimeout", "ProxyVia",
				//mod_mem_cache				 
				"MCacheMaxObjectCount", "MCacheMaxObjectSize", "MCacheMaxStreamingBuffer", "MCacheMinObjectSize",
				"MCacheRemovalAlgorithm", "MCacheSize",
				//mod_disk_cache       
				"CacheDirLength", "CacheDirLevels", "CacheMinFileSize", "CacheMaxFileSize",
				//mod_cache
				"CacheRoot",
			};

        protected static readonly string[] _special_keywords =
			{
				"RegistrationCode=", "RegistrationName=", "FreeSites"
			};

        /// <summary>
        /// Registered as whole words in the control's ForeColor with no font override; the generic
        /// %{...} regex in addHtaccessDescription also covers these names.
        /// </summary>
        protected static readonly string[] _special_variables =
			{
				"%{APPL_PHYSICAL_PATH}",
				"%{AUTH_PASSWORD}",
				"%{AUTH_TYPE}",
				"%{AUTH_USER}",
				"%{CONTENT_LENGTH}",
				"%{CONTENT_TYPE}",
				"%{GATEWAY_INTERFACE}",
				"%{HTTPS}",
				"%{INSTANCE_ID}",
				"%{INSTANCE_META_PATH}",
				"%{LOCAL_ADDR}",
				"%{LOGON_USER}",
				"%{PATH_INFO}",
				"%{PATH_TRANSLATED}",
				"%{QUERY_STRING}",
				"%{REMOTE_ADDR}",
				"%{REMOTE_HOST}",
				"%{REMOTE_PORT}",
				"%{REMOTE_USER}",
				"%{REQUEST_METHOD}",
				"%{SCRIPT_NAME}",
				"%{SERVER_NAME}",
				"%{SERVER_PORT}",
				"%{SERVER_PORT_SECURE}",
				"%{SERVER_PROTOCOL}",
				"%{SERVER_SOFTWARE}",
				"%{URL}",
				"%{HTTP_CACHE_CONTROL}",
				"%{HTTP_CONNECTION}",
				"%{HTTP_KEEP_ALIVE}",
				"%{HTTP_ACCEPT}",
				"%{HTTP_ACCEPT_CHARSET}",
				"%{HTTP_ACCEPT_ENCODING}",
				"%{HTTP_ACCEPT_LANGUAGE}",
				"%{HTTP_COOKIE}",
				"%{HTTP_HOST}",
				"%{HTTP_USER_AGENT}",
				"%{HTTP_X_REWRITE_URL}",
				"%{API_VERSION}",
				"%{THE_REQUEST}",
				"%{REQUEST_URI}",
				"%{REQUEST_FILENAME}",
				"%{SCRIPT_FILENAME}",
				"%{IS_SUBREQ}",
				"%{HTTPS}",
				"%{DOCUMENT_ROOT}",
				"%{TIME_YEAR}",
				"%{TIME_MON}",
				"%{TIME_DAY}",
				"%{TIME_HOUR}",
				"%{TIME_MIN}",
				"%{TIME_SEC}",
				"%{TIME_WDAY}",
				"%{TIME}"
			};

        protected static readonly string[] _containers =
			{
				"<Files", "</Files>",
				"<FilesMatch", "</FilesMatch>",
				"<Limit", "</Limit>",
				"<LimitExcept", "</LimitExcept>",
				"<IfModule", "</IfModule>"
			};

        /// <summary>
        /// Same layout as _containers, but drawn red with the flag false; HttpdConfEditorTextBox
        /// moves these entries into the ordinary group.
        /// </summary>
        protected static readonly string[] _unexcepted_containers =
			{
				"<Location", "</Location>",
				"<LocationMatch", "</LocationMatch>",
				"<Directory", "</Directory>",
				"<DirectoryMatch", "</DirectoryMatch>",
				"<VirtualHost", "</VirtualHost>",
				"<Proxy", "</Proxy>",
				"<ProxyMatch", "</ProxyMatch>",
			};

        //==================================================================================

        private bool cursorBackward;

        /// <summary>
        /// Saved selection for the commenting helpers: SaveCursorPos fills it, SetSelections and
        /// the comment methods adjust it, and RestoreCursorPos applies it at the end.
        /// </summary>
        private int _selStart;
        private int _selLength;

        /// <summary>
        /// Descriptors are registered before EnableHighlighting is set; HttpdConfEditorTextBox
        /// clears _isDebuggerAllowed again after this constructor runs.
        /// </summary>
        public HtaccessEditorTextBox() { addHtaccessDescription(); _isDebuggerAllowed = true; EnableHighlighting = true; }

        private void addHtaccessDescription()
        {
            Separators.Add(' ');
            Separators.Add('\r');
            Separators.Add('\n');
            Separators.Add('\t');

            // comments
            AddHighlightDescriptor(DescriptorRecognition.StartsWith, "#", DescriptorType.ToEOL, Color.Gray, null, false);

            // special keywords
            addKeywords();
            // The lookbehind (?<!#.*) rejects a match that has a '#' earlier on the same line,
            // because '.' does not cross a line break, so a ${name} after a '#' is not coloured by
            // this descriptor.
            AddHighlightDescriptor(DescriptorRecognition.RegEx, "(?<!#.*)(\\${[^}]*})", DescriptorType.Word,
                                   Color.DarkGreen, null, false);
            AddHighlightDescriptor(DescriptorRecognition.RegEx, "(?<!#.*)(%{[^}]*})", DescriptorType.Word, Color.DarkGreen,
                                   null, false);
            // Matches a single digit after '$', e.g. $1 in a RewriteRule target; the next
            // descriptor does the same for '%'.
            AddHighlightDescriptor(DescriptorRecognition.RegEx, "(?<!#.*)(\\$\\d)", DescriptorType.Word, Color.DarkRed,
                                   new Font(Font, FontStyle.Bold), false);
            AddHighlightDescriptor(DescriptorRecognition.RegEx, "(?<!#.*)(%\\d)", DescriptorType.Word, Color.OrangeRed,
                                   new Font(Font, FontStyle.Bold), false);
            // Only the digits are captured, and whitespace is needed on both sides: in
            // "ErrorDocument 404 /e.html" the 404 matches, but the 301 in "R=301" does not.
            AddHighlightDescriptor(DescriptorRecognition.RegEx, "(?<!#.*)\\s(\\d+)\\s", DescriptorType.Word,
                                   Color.MediumVioletRed, null, false);

            // The quoted text must stay on one line because line breaks are excluded from the
            // class; an empty "" also matches.
            AddHighlightDescriptor(DescriptorRecognition.RegEx, "(?<!#.*)(\"[^\"\n\r]*\")", DescriptorType.Word, Color.Purple, null, false);
            AddHighlightDescriptor(DescriptorRecognition.RegEx, "(?<!#.*)('[^'\n\r]*')", DescriptorType.Word, Color.Purple, null, false);

            // Covers square-bracket spans, such as a flag list [L,R=301], from '[' to the next
            // ']'.
            AddHighlightDescriptor(DescriptorRecognition.StartsWith, "[", DescriptorType.ToCloseToken, "]", Color.Blue, null, false);

            AddHighlightDescriptor(DescriptorRecognition.WholeWord, "and", DescriptorType.Word, Color.Blue, null, false);
            AddHighlightDescriptor(DescriptorRecognition.WholeWord, "or", DescriptorType.Word, Color.Blue, null, false);
        }


        /// <summary>
        /// Each list is read through its virtual getter, so overriding a getter changes a name's
        /// colour and flag without touching these loops; one bold Font instance is shared by every
        /// bold descriptor registered here.
        /// </summary>
        protected void addKeywords()
        {
            Font boldFont = new Font(Font, FontStyle.Bold);
            foreach (string keyword in getKeywords())
            {
                AddHighlightDescriptor(DescriptorRecognition.WholeWord, keyword, DescriptorType.Word, ColorKeyword,
                                       boldFont, true);
            }
            foreach (string keyword in getUnexceptedKeywords())
            {
                AddHighlightDescriptor(DescriptorRecognition.WholeWord, keyword, DescriptorType.Word, colorUnexcepted,
                                       boldFont, false);
            }
            // The flag is false for entries ending in '=' and true otherwise, e.g. false for
            // RegistrationCode= and true for FreeSites.
            foreach (string keyword in getSpecialKeywords())
            {
                AddHighlightDescriptor(DescriptorRecognition.WholeWord, keyword, DescriptorType.Word, ColorSpecialKeyword,
                                       boldFont, !keyword.EndsWith("="));
            }
            foreach (string variable in getSpecialVariables())
            {
                AddHighlightDescriptor(DescriptorRecognition.WholeWord, variable, DescriptorType.Word, ForeColor, null, true);
            }
            foreach (string container in getContainers())
            {
                // Closing tags end with '>' and are matched as whole words; opening tags run from
                // their start token to the next '>', so all of "<Files x.txt>" is coloured.
                if (container.EndsWith(">"))
                    AddHighlightDescriptor(DescriptorRecognition.WholeWord, container, DescriptorType.Word, ColorContainer,
                                           boldFont, true);
                else
                    AddHighlightDescriptor(DescriptorRecognition.StartsWith, container, DescriptorType.ToCloseToken, ">",
                                           ColorContainer, boldFont, true);
            }
            foreach (string container in getUnexceptedContainers())
            {
                if (container.EndsWith(">"))
                    AddHighlightDescriptor(DescriptorRecognition.WholeWord, container, DescriptorType.Word, colorUnexcepted,
                                           boldFont, false);
                else
                    AddHighlightDescriptor(DescriptorRecognition.StartsWith, container, DescriptorType.ToCloseToken, ">",
                                           colorUnexcepted, boldFont, false);
            }
        }

        /// <summary>
        /// The getters return the static arrays themselves, so writing into a returned array
        /// changes it for every instance; overrides may return merged or empty arrays instead.
        /// </summary>
        protected virtual string[] getKeywords() { return _keywords; }
        protected virtual string[] getUnexceptedKeywords() { return _unexcepted_keywords; }
        protected virtual string[] getSpecialKeywords() { return _special_keywords; }
        protected virtual string[] getSpecialVariables() { return _special_variables; }
        protected virtual string[] getContainers() { return _containers; }
        protected virtual string[] getUnexceptedContainers() { return _unexcepted_containers; }


        /// <summary>
        /// An opening container such as "&lt;Files" becomes "&lt;Files &gt;", and cursorBackward is
        /// set so CorrectCursorPosition can put the caret between the space and '&gt;'. The item
        /// must be non-empty, since item[0] is read before any length check.
        /// </summary>
        protected override string CorrectAutoCompleteItem(string item)
        {
            if (item[0] == '<' && item[item.Length - 1] != '>')
            {
                cursorBackward = true;
                return item + " >";
            }
            return item;
        }
        /// <summary>
        /// Steps back once per flagged completion; at position 0 the flag stays set and applies on
        /// a later call.
        /// </summary>
        protected override void CorrectCursorPosition()
        {
            if (cursorBackward && SelectionStart > 0)
            {
                cursorBackward = false;
                SelectionStart -= 1;
            }
        }

        #region commenting
        /// <summary>
        /// Returns false only for empty text; every other path returns true. SaveCursorPos must run
        /// first because both branches work from _selStart and _selLength.
        /// </summary>
        protected override bool doCommentSelection()
        {
            if (TextLength == 0)
                return false;
            SaveCursorPos();

            if (_selLength == 0)
            {
                // With no selection, the caret line is replaced by the same line behind a '#', and
                // _selStart grows by one so the caret stays on the same character: a caret at
                // column 3 of "Allow all" ends at column 4 of "#Allow all".
                string line = Lines[GetLineFromCharIndex(_selStart)];
                string newLine = "#" + line;
                SelectionStart = GetFirstCharIndexOfCurrentLine();
                SelectionLength = line.Length;
                SelectedText = newLine;

                _selStart++;
            }
            else
            {
                // Width from the start of the first selected line to the end of the last one,
                // so whole lines are covered even when the selection starts or ends mid-line.
                int rightSelection = GetRightSelection();
                // From the second line on, the range starts one character earlier, on the line
                // break before the first selected line, so the "\n" replacement also prefixes that
                // line; the width grows by one to keep the same end.
                int selStart = GetFirstCharIndexFromLine(GetLineFromCharIndex(_selStart));
                bool onFirstLine = false;
                if (selStart > 0)
                {
                    selStart--;
                    rightSelection++;
                }
                else
                {
                    // On the first line there is no preceding line break, so the range starts at 0
                    // with length one less than the saved one and '#' is prepended by hand:
                    // selecting all of "A\nB" (start 0, length 3) takes "A\n", which becomes
                    // "#A\n#", giving "#A\n#B".
                    onFirstLine = true;
                    rightSelection = _selLength - 1;
                }

                SetSelections(selStart, rightSelection);

                string selText = SelectedText;
                int prevLength = selText.Length;
                selText = selText.Replace("\n", "\n#");
                if (onFirstLine)
                    selText = "#" + selText;
                SelectedText = selText;
                _selLength += selText.Length - prevLength;
                // Example: in "A\nBC\nD" with "C\nD" selected (start 3, length 3), the range
                // widens to start 1, length 5, "\nBC\nD", which is rewritten to "\n#BC\n#D"
                // (length 7); CorrectSelection then leaves start 2, length 6, so the restored
                // selection is "#BC\n#D".
                CorrectSelection(selStart);
            }

            RestoreCursorPos();
            return true;
        }
        protected override bool doUncommentSelection()
        {
            if (TextLength == 0)
                return false;
            SaveCursorPos();

            if (_selLength == 0)
            {
                string line = Lines[GetLineFromCharIndex(_selStart)];
                // Only a line whose first character is '#' is changed, and only that first '#' is
                // removed; otherwise nothing is edited, but true is still returned.
                if (line.Length > 0 && '#' == line[0])
                {
                    string newLine = line.Substring(1);
                    SelectionStart = GetFirstCharIndexOfCurrentLine();
                    SelectionLength = line.Length;
                    SelectedText = newLine;

                    // When the removed character was before the caret, the saved caret moves one
                    // place left.
                    if (_selStart > GetFirstCharIndexOfCurrentLine())
                        _selStart--;
                }

            }
            else
            {
                int rightSelection = GetRightSelection();
                int selStart = GetFirstCharIndexFromLine(GetLineFromCharIndex(_selStart));
                bool onFirstLine = false;
                if (selStart > 0)
                {
                    selStart--;
                    rightSelection++;
                }
                else
                {
                    onFirstLine = true;// can't decrement the beginning of line
                    rightSelection = _selLength - 1;
                }

                SetSelections(selStart, rightSelection);

                string selText = SelectedText;
                int prevLength = selText.Length;
                // Removes one '#' directly after each line break, so "##x" becomes "#x" and lines
                // without a leading '#' stay as they are; the first line is handled separately
                // below.
                selText = selText.Replace("\n#", "\n");
                if (onFirstLine && selText.Length > 0 && '#' == selText[0])
                    selText = selText.Substring(1);
                SelectedText = selText;
                _selLength += selText.Length - prevLength;
                CorrectSelection(selStart);
            }
            RestoreCursorPos();
            return true;
        }

        private void SaveCursorPos()
        {
            _selStart = SelectionStart;
            _selLength = SelectedText.Length;
        }
        private void RestoreCursorPos()
        {
            SelectionStart = _selStart;
            SelectionLength = _selLength;
        }
        /// <summary>
        /// When the range was widened to include a preceding line break, the visible selection is
        /// set to the widened range, while the post-increment and post-decrement move the saved
        /// range one right and make it one shorter, dropping that line break before
        /// RestoreCursorPos; a range starting at 0 is left unchanged.
        /// </summary>
        private void CorrectSelection(int selStart)
        {
            if (selStart != 0)
            {
                SelectionStart = _selStart++;
                SelectionLength = _selLength--;
            }
        }
        private int GetRightSelection()
        {
            int pos = _selStart + _selLength;
            int charsOnLast = GetLineFromCharIndex(pos);
            int firstCharInLine = GetFirstCharIndexFromLine(charsOnLast);

            // charsOnLast holds the last line's index, then its length, then the number of
            // characters after the selection end.
            charsOnLast = this.Lines[charsOnLast].Length;
            pos -= firstCharInLine;
            charsOnLast -= pos;

            // Selection end measured from the start of the first selected line, plus what remains
            // on the last line, gives the width up to the end of that line.
            int rightSelection = _selLength + _selStart - GetFirstCharIndexFromLine(GetLineFromCharIndex(_selStart)) + charsOnLast;
            return rightSelection;
        }
        private void SetSelections(int selStart, int selLen)
        {
            // Mono drops a selection whose end falls on the line of the old end at the start's
            // column, so the old selection is emptied first.
            SelectionLength = 0;
            SelectionStart = selStart;
            SelectionLength = selLen;
            // The widened range is also stored as the saved selection, so later length adjustments
            // start from it.
            _selStart = selStart;
            _selLength = selLen;
        }
        #endregion
    }
}
