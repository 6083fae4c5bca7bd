/*
 * Gives derived classes one helper per log level, each forwarding its message with a fixed
 * ELogLevel. Overloads taking a request context route to that context's Log, passing this object
 * as the source, and drop the message when the context is null. DEBUG-only hooks break into or
 * launch the debugger, and two loop helpers repeat a condition up to an iteration cap.
 */
namespace ApeModules {
    internal abstract partial class LoggerBase {
        protected void LogError(string format, params object[] args) {
            Log(Talvotra.Ape.ELogLevel.Error, format, args);
        }
        protected void LogWarning(string format, params object[] args) {
            Log(Talvotra.Ape.ELogLevel.Warning, format, args);
        }
        protected void LogTrace(string format, params object[] args) {
            Log(Talvotra.Ape.ELogLevel.Trace, format, args);
        }
        protected void LogCritical(string format, params object[] args) {
            Log(Talvotra.Ape.ELogLevel.Critical, format, args);
        }
        public void LogVerbose(string format, params object[] args) {
            Log(Talvotra.Ape.ELogLevel.Verbose, format, args);
        }
        protected void LogNotice(string format, params object[] args) {
            Log(Talvotra.Ape.ELogLevel.Notice, format, args);
        }
        protected void LogDebug(string format, params object[] args) {
            Log(Talvotra.Ape.ELogLevel.Debug, format, args);
        }
        protected void LogInfo(string format, params object[] args) {
            Log(Talvotra.Ape.ELogLevel.Info, format, args);
        }
        protected void LogError(Core.IRequestContext context, string format, params object[] args) {
            Log(context, Talvotra.Ape.ELogLevel.Error, format, args);
        }
        protected void LogWarning(Core.IRequestContext context, string format, params object[] args) {
            Log(context, Talvotra.Ape.ELogLevel.Warning, format, args);
        }
        protected void LogTrace(Core.IRequestContext context, string format, params object[] args) {
            Log(context, Talvotra.Ape.ELogLevel.Trace, format, args);
        }
        protected void LogCritical(Core.IRequestContext context, string format, params object[] args) {
            Log(context, Talvotra.Ape.ELogLevel.Critical, format, args);
        }
        public void LogVerbose(Core.IRequestContext context, string format, params object[] args) {
            Log(context, Talvotra.Ape.ELogLevel.Verbose, format, args);
        }
        protected void LogNotice(Core.IRequestContext context, string format, params object[] args) {
            Log(context, Talvotra.Ape.ELogLevel.Notice, format, args);
        }
        protected void LogDebug(Core.IRequestContext context, string format, params object[] args) {
            Log(context, Talvotra.Ape.ELogLevel.Debug, format, args);
        }
        protected void LogInfo(Core.IRequestContext context, string format, params object[] args) {
            Log(context, Talvotra.Ape.ELogLevel.Info, format, args);
        }
        /// <summary>
        /// A null context is not an error here; the message is silently discarded.
        /// </summary>
        private void Log(Core.IRequestContext context, Talvotra.Ape.ELogLevel level, string format, params object[] args) {
            if (context == null) return;
            context.Log(level, this, format, args);
        }

        /// <summary>
        /// Calls to Conditional("DEBUG") methods, argument evaluation included, are skipped
        /// entirely in builds without the DEBUG symbol.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        protected void TraceDebug(string format, params object[] args) {
        }
        [System.Diagnostics.Conditional("DEBUG")]
        internal static void DebugLog(object source, string format, params object[] args) {
        }
        [System.Diagnostics.Conditional("DEBUG")]
        protected internal static void BreakInDebugger() {
            System.Diagnostics.Debugger.Break();
        }
        [System.Diagnostics.Conditional("DEBUG")]
        protected internal static void LaunchDebugger() {
            System.Diagnostics.Debugger.Launch();
        }
        /// <summary>
        /// Calls condition until it returns false, checking the cap after every true result, so
        /// with limit 2 the third true result (count 2) throws. A limit of 0 throws on the first
        /// true result, and a condition that is false at the outset returns without throwing. All
        /// work must happen inside the condition, since the loop body is only the check.
        /// </summary>
        protected static void RepeatWhileLimited(LoopCondition condition, int limit) {
            for (int count = 0; condition(); count++)
                if (count >= limit) throw new System.Exception("Infinite loop!");
        }
        /// <summary>
        /// Same as RepeatWhileLimited with a cap of 10000, so the 10001st true result throws.
        /// </summary>
        protected static void RepeatWhile(LoopCondition condition) {
            RepeatWhileLimited(condition, 10000);
        }
        /// <summary>
        /// Signature for the conditions above: returns true to keep looping.
        /// </summary>
        protected delegate bool LoopCondition();
    }
}
