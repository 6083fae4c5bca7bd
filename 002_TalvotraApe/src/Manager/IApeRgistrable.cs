/*
 * Contract for registering, upgrading, unregistering and checking registration per site and path,
 * plus schema registration and install directory setup.
 */
namespace Talvotra.Ape.Manager
{
    public interface IApeRgistrable
    {
        void Register(string siteName, string path, string version);
        void Upgrade(string siteName, string path, string version);
        void UnRegister(string siteName, string path);

        ApeRegistrationStatus GetApeStatus(string siteName, string applicationName);
        void RegisterApeSchema();
        void SetInstallDir(string installDir);
    }
}
