/*
 * Keeps one balancer member's runtime figures: active requests, load factor, failure count, a
 * status with the time it changed, byte counters and an optional moving average for worker stats.
 * AppendTo writes the member back as a BalancerMember configuration line built from the owning
 * pool's key, the member name and its parameters.
 */
using System;
using System.Text;

namespace Balancer
{
    partial class BalancerMember : Workers.WorkerBase
    {
        public int ActiveRequests
        {
            get { return this.activeRequests; }
            set { this.activeRequests = value; }
        }

        public int LoadFactor
        {
            get { return this.loadFactor; }
            set { this.loadFactor = value; }
        }

        public int FailCount
        {
            get { return this.failCount; }
        }

        public Boolean HasWorkerStats
        {
            get { return null != this.workerStats; }
        }

        /// <summary>
        /// Only valid after CreateWorkerStats; check HasWorkerStats first, because workerStats
        /// starts null and reading Value would throw NullReferenceException.
        /// </summary>
        public int WorkerStatus
        {
            get { return this.workerStats.Value; }
        }

        /// <summary>
        /// Write-only; each assignment also records the local current time in statusChanged.
        /// </summary>
        public MatchFlags Status
        {
            set { this.status = value; this.statusChanged = DateTime.Now; }
        }

        public override String ToString()
        {
            return this.name;
        }

        public void AppendTo(StringBuilder b)
        {
            b.AppendFormat("BalancerMember {0} {1} {2}", this.pool.Key, this.name, this.FormatParameters());
            b.AppendLine();
        }
        /// <summary>
        /// loadfactor is always written, while route and redirect are added only when non-empty,
        /// giving text such as " loadfactor=1 route=r1".
        /// </summary>
        String FormatParameters()
        {
            StringBuilder b = new StringBuilder();
            b.AppendFormat(" loadfactor={0}", this.LoadFactor);
            if (!System.String.IsNullOrEmpty(this.route))
            {
                b.AppendFormat(" route={0}", this.route);
            }
            if (!System.String.IsNullOrEmpty(this.redirect))
            {
                b.AppendFormat(" redirect={0}", this.redirect);
            }
            return b.ToString();
        }

        /// <summary>
        /// Adds to a running 64-bit total that GetSent reads back; AddReceived and GetReceived keep
        /// the received total the same way.
        /// </summary>
        public void AddSent(long a)
        {
            this.sent += a;
        }

        public long GetSent()
        {
            return this.sent;
        }

        public void AddReceived(long a)
        {
            this.received += a;
        }

        public long GetReceived()
        {
            return this.received;
        }

        /// <summary>
        /// Replaces any earlier average with a new one, after which HasWorkerStats is true.
        /// </summary>
        internal void CreateWorkerStats()
        {
            this.workerStats = new ExponentialMovingAverage();
        }

        public static readonly MatchFlags DefaultState = (MatchFlags)240;

        readonly String name;

        readonly BalancerPool pool;

        int activeRequests;

        DateTime statusChanged;

        ExponentialMovingAverage workerStats;

        Int32 failCount;

        Int64 sent;

        Int64 received;
    }
}
