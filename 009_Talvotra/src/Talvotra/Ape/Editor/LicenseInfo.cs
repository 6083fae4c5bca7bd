namespace Talvotra.Ape.Editor
{
    /// <summary>Sites a licence code still allows (Left) and already covers (Used).</summary>
    public class LicenseInfo
    {
        public int Left;
        public int Used;
    }
}
