namespace Talvotra.Manager.Lib
{
    /// <summary>
    /// One IIS access mode of the manager; the tree nodes reach IIS through it.
    /// </summary>
    public interface IisManager
    {
        string GetModeName();

        /// <summary>
        /// The server-level configuration file (applicationHost.config).
        /// </summary>
        string ServerConfigPhysicalPath();
    }
}
