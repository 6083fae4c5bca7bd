namespace Talvotra.Manager.Lib
{
    /// <summary>
    /// One node of the manager's IIS tree as the plug-ins see it (the newer form of the Ape
    /// manager's ITreeNode). Paths and site names are resolved by walking up to the parent.
    /// </summary>
    public interface IIISNode
    {
        IisNodeBase Parent { get; }

        string getSiteName();

        string getVirtualPath();

        string getApplicationVirtualPath();

        string getPhysicalPath();

        string getWebConfigPhysicalPath();

        bool IsApplication();
    }
}
