/*
 * Base for request handlers that act as their own IAsyncResult. Start runs the derived Execute on
 * the caller's thread, and Execute must end by calling SignalRequestComplete. That call releases
 * anyone waiting on AsyncWaitHandle, then invokes the callback with this handler. IsCompleted and
 * CompletedSynchronously always report false, and AsyncState is null.
 */
using System;
using System.Threading;
using System.Web;
using System.Resources;
using Talvotra.Ape;

namespace Http
{
    /// <summary>
    /// Embedded module's resource request asynchronous result
    /// </summary>
    internal abstract class HandlerBase : IAsyncResult
    {
        readonly AsyncCallback _cb;
        readonly ManualResetEvent _manualResetEvent;

        /// <summary>
        /// Classes derived must implement this method.
        /// </summary>
        public abstract void Execute();

        /// <summary>
        /// Object constructor.
        /// </summary>
        /// <param name="cb">An AsyncCallback delegate that is associated with the return IAsyncResult instance.</param>
        protected HandlerBase(AsyncCallback cb)
        {
            _cb = cb;
            // Created unsignalled; only SignalRequestComplete sets it, and nothing resets it.
            _manualResetEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Runs Execute, which signals the completion (at once or when its own asynchronous work ends).
        /// </summary>
        public void Start()
        {
            Execute();
        }

        /// <summary>
        /// Signals completion of resource request processing.
        /// It will call callback provided to constructor.
        /// This method will be called from derived classes.
        /// </summary>
        /// <summary>
        /// Releases what a handler holds; the base holds nothing of its own.
        /// </summary>
        protected virtual void InternalCleanup()
        {
        }

        protected virtual void SignalRequestComplete()
        {
            _manualResetEvent.Set();
            // Runs after Set, so waiters are released before the callback. A null cb passed to the
            // constructor fails here.
            _cb(this);
        }

        /// <summary>
        /// For internal use
        /// </summary>
        public bool IsCompleted
        {
            // Stays false even after SignalRequestComplete, so completion is learned only from
            // AsyncWaitHandle or the callback.
            get { return false; }
        }

        /// <summary>
        /// For internal use
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get { return _manualResetEvent; }
        }

        /// <summary>
        /// For internal use
        /// </summary>
        public object AsyncState
        {
            get { return null; }
        }

        /// <summary>
        /// For internal use
        /// </summary>
        public bool CompletedSynchronously
        {
            get { return false; }
        }
    }
}
