using System;
using System.Collections.Generic;

namespace Modules
{
    partial class ClientRecord
    {
        /// <summary>
        /// Key is the client id; count and timeout hold the rule limits for this client.
        /// </summary>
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
        /// Removes hits from the front while they are at or before aNow, which relies on the queue
        /// holding times in ascending order.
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

        private void ResetBan()
        {
            timeWhenBanEnds = DateTime.MinValue;
            banned = false;
        }

        /// <summary>
        /// An expired ban is cleared on the first check at or after its end time, then the request
        /// is allowed.
        /// </summary>
        public bool TryAllow(DateTime aNow)
        {
            if (banned && aNow >= timeWhenBanEnds)
            {
                ResetBan();
            }

            return !banned;
        }
    }
}
