/*
 * Tracks one key's recent hits and ban state for a rule. Each hit is stored as the time it leaves
 * the period, so the queue stays ordered and old hits are pruned from the front. Ban sets an end
 * time, which TryAllow lifts once it is reached. Callers lock the record around these members.
 */
using System;
using System.Collections.Generic;

namespace Modules
{
    partial class ClientRecord
    {
        private readonly string key;
        private readonly int count;
        private readonly TimeSpan timeout;
        private readonly TimeSpan reactionTimeout;
        private DateTime timeWhenBanEnds;
        private bool banned;

        public string Key
        {
            get
            {
                return key;
            }
        }

        public bool IsBanned
        {
            get
            {
                return banned;
            }
        }

        private long CurrentEventCount
        {
            get
            {
                return Events.Count;
            }
        }

        /// <summary>
        /// Holds expiry times, not hit times, in the order they were added.
        /// </summary>
        readonly Queue<DateTime> Events = new Queue<DateTime>();

        public ClientRecord(string aId, int aCount, TimeSpan aTimeout, TimeSpan aHoldTimeout)
        {
            key = aId;
            count = aCount;
            timeout = aTimeout;
            reactionTimeout = aHoldTimeout;
        }

        public override string ToString()
        {
            return FormatRecord(this);
        }

        /// <summary>
        /// Drops hits whose expiry is at or before aNow. Example with a 10 s period: a hit at t=0
        /// expires at t=10, so it is gone when the next hit comes at t=10.
        /// </summary>
        public void PruneHits(DateTime aNow)
        {
            while (Events.Count > 0)
            {
                DateTime evt = Events.Peek();
                if (evt > aNow)
                    break;
                Events.Dequeue();
            }
        }

        public bool IsEmpty { get; private set; }

        /// <summary>
        /// One hit, kept until the period has passed; true when the hits in the period are over
        /// the count.
        /// </summary>
        public bool AddHit(DateTime aNow)
        {
            PruneHits(aNow);
            Events.Enqueue(aNow + timeout);
            IsEmpty = false;
            return IsOver;
        }

        /// <summary>
        /// True only when the hits strictly exceed the count: with count 3, three hits pass and a
        /// fourth is over.
        /// </summary>
        public bool IsOver
        {
            get { return CurrentEventCount > count; }
        }

        public void Ban(DateTime aNow)
        {
            // A repeated Ban restarts the timeout from aNow.
            timeWhenBanEnds = aNow + reactionTimeout;
            banned = true;
        }

        /// <summary>
        /// No hit left in the period and no ban in force.
        /// </summary>
        public bool IsObsolete(DateTime aNow)
        {
            PruneHits(aNow);
            // TryAllow also lifts an ended ban, so a record whose ban ran out and whose hits all
            // expired is removed on that pass.
            IsEmpty = CurrentEventCount == 0 && TryAllow(aNow);
            return IsEmpty;
        }

        private static string FormatRecord(ClientRecord record)
        {
            // Example: key k with 4 hits and count 3, while banned, gives k=4/3 followed by
            // "banned until" and the end time.
            return string.Format("{0}={1}/{2}{3}", record.key, record.CurrentEventCount, record.count,
                record.banned ? " banned until " + record.timeWhenBanEnds.ToString("HH:mm:ss") : "");
        }

        private void ResetBan()
        {
            timeWhenBanEnds = DateTime.MinValue;
            banned = false;
        }

        public bool TryAllow(DateTime aNow)
        {
            // A ban ends exactly at its end time.
            if (banned && aNow >= timeWhenBanEnds)
            {
                ResetBan();
            }

            return !banned;
        }
    }
}
