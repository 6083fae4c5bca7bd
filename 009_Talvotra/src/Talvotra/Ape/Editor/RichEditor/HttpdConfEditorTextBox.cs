/*
 * Highlights httpd.conf text: the overrides append the red-listed directives and containers to the
 * ordinary lists and return empty red lists, so every listed name gets the ordinary colour and the
 * flag true.
 */
namespace Talvotra.Ape.Editor.RichEditor
{
    internal class HttpdConfEditorTextBox : HtaccessEditorTextBox
    {
        public HttpdConfEditorTextBox()
        {
            _isDebuggerAllowed = false;
        }

        /// <summary>
        /// The base constructor calls these overrides before this constructor's body runs; they
        /// read only static arrays, so that order works.
        /// </summary>
        protected override string[] getKeywords()
        {
            string[] keywords = new string[_keywords.Length + _unexcepted_keywords.Length];
            _keywords.CopyTo(keywords, 0);
            _unexcepted_keywords.CopyTo(keywords, _keywords.Length);
            return keywords;
        }
        protected override string[] getUnexceptedKeywords()
        {
            return new string[] { };
        }
        protected override string[] getContainers()
        {
            string[] containers = new string[_containers.Length + _unexcepted_containers.Length];
            _containers.CopyTo(containers, 0);
            _unexcepted_containers.CopyTo(containers, _containers.Length);
            return containers;
        }
        protected override string[] getUnexceptedContainers()
        {
            return new string[] { };
        }
    }
}
