namespace Talvotra.Ape.Lib.Registrators
{
    /// <summary>
    /// The IIS Express version object handed out by IIISVersionManager (only the members called). Its COM
    /// interface id and slot layout are not in this repository, so it is declared without them: the COM
    /// activation in IisExpressMetabase cannot run here.
    /// </summary>
    internal interface IIISVersion
    {
        void ApplyManifestContext();
        void ClearManifestContext();
    }
}
