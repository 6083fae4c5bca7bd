/*
 * An ApeException subtype that passes only a message to its base.
 */
namespace Http
{
    internal class ConfigException : App.Errors.ApeException
    {
        public ConfigException(string message)
            : base(message)
        {
        }
    }
}
