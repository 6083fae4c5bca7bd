/*
 * Calls Initialize with the first request context that reaches EvaluateOnce and caches the outcome
 * in a static status shared by every caller. A double-checked lock means that once a status is
 * set, later calls return it without locking or initializing again. A NullReferenceException from
 * Initialize still counts as Success, and any other exception records DontCare. Two helpers wrap a
 * context as a header collection and a server-variable collection.
 */
using System;
using System.Collections.Specialized;
using Core;

namespace Ape.Web
{
    internal partial class RequestStatusGuard
    {
        public static RequestKind EvaluateOnce(IRequestContext ctx)
        {
            if (_returnStatus == RequestKind.NotDone)
            {
                lock (_sync)
                {
                    // Rechecked under the lock so a thread that waited behind the initializing
                    // thread returns its result instead of initializing a second time.
                    if (_returnStatus == RequestKind.NotDone)
                    {
                        try
                        {
                            Initialize(ctx);

                            _returnStatus = RequestKind.Success;
                        }
                        catch (NullReferenceException)
                        {
                            _returnStatus = RequestKind.Success;
                        }
                        catch
                        {
                            _returnStatus = RequestKind.DontCare;
                        }
                    }
                }
            }

            return _returnStatus;
        }



        private static NameValueCollection Headers(IRequestContext ctx)
        {
            return new ResponseHeaderCollection(ctx);
        }


        private static NameValueCollection ServerVariablesCollection(IRequestContext ctx)
        {
            return new ServerVariableCollection(ctx);
        }

        private static RequestKind _returnStatus = RequestKind.NotDone;
        private static readonly object _sync = new object();
    }
}
