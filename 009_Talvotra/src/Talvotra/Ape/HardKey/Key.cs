/*
 * Gives the partial Key class an empty public parameterless constructor.
 */
namespace Talvotra.Ape.HardKey
{
    internal partial class Key
    {
        public Key()
        {
        }
    }
}
