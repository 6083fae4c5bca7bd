namespace ApeModules {
    internal abstract partial class LoggerBase {
        /// <summary>
        /// Logs into the current request, like the context overloads; outside a request the
        /// message is dropped.
        /// </summary>
        protected void Log(Talvotra.Ape.ELogLevel level, string format, params object[] args) {
            Log(Ape.Web.RequestContext.Current, level, format, args);
        }
    }
}
