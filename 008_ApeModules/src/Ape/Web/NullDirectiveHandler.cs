/*
 * An output writer that ignores every Write, WriteLine and Flush call.
 */
namespace Ape.Web
{
    internal class NullDirectiveHandler : Core.IOutputWriter
    {
        public void Write(string value) { }
        public void Flush() { }
        public void WriteLine(string value) { }
    }
}
