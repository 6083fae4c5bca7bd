/*
 * Holds the HttpApplicationState lock for the span of a using block: the constructor locks and
 * Dispose unlocks.
 */
using System;
using System.Web;

namespace Capture
{
	/// <summary>
	/// Helper class for HttpApplicationState
	/// </summary>
	internal sealed class ApplicationLock : IDisposable
	{
		private readonly HttpApplicationState State;

		public ApplicationLock(HttpApplicationState state)
		{
			State = state;
			State.Lock();
		}

		public void Dispose()
		{
			State.UnLock();
		}
	}
}
