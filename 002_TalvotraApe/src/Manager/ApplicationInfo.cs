/*
 * Adds the application pool name and pipeline mode to virtual directory data; SetError flags the
 * entry as failed and keeps a message that only subclasses can read.
 */
namespace Talvotra.Ape.Manager
{
    public class ApplicationInfo : VirtualDirInfo
    {
        public ApplicationInfo(string virtualPath, string appPoolName, string physicalPath)
            : base (virtualPath, physicalPath)
        {
            ApplicationPoolName = appPoolName;
        }

        public string ApplicationPoolName { get; set; }
        public bool IsIntegratedMode {get; set; }
        private string _message;

        public void SetError(string message)
        {
            IsError = true;
            _message = message;
        }
        protected string Message
        {
            get { return _message; }
        }
        protected bool IsError { get; set; }
    }
}
