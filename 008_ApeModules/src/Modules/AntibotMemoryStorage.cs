/*
 * Keeps the hit records of all antibot rules in one process-wide dictionary, created once by
 * GetInstance and dropped by Shutdown. Rules reach it through Instance to fetch or create a record
 * per key, and then lock that record while counting. A CleanupWorker thread, started with the
 * instance, calls RemoveObsoleteRecords and FlushRecords on each pass. Every message goes through
 * the ILogSink into mod_antibot.log under the given path, and ParseTimeSpan turns the period and
 * timeout texts of rules into TimeSpans.
 */
using System.Collections.Generic;
using System.IO;

namespace Modules
{
    class AntibotMemoryStorage
    {
        public const int CleanupIntervalMs = 10 * 1000; // 10 sec

        private const string kLogFileName = "mod_antibot.log";
        private readonly ILogSink mLogSink;
        private readonly CleanupWorker mRecordCleanupWorker;
        private readonly string mLogFileFullName;
        /// <summary>
        /// Volatile, so the unlocked reads in GetInstance and Instance see a fully built storage
        /// once another thread publishes it.
        /// </summary>
        private static volatile AntibotMemoryStorage sCurrent;
        private static readonly object sSynchObj = new object();

        public static AntibotMemoryStorage GetInstance(string anIdPath, ILogSink aLogSink)
        {
            if (sCurrent == null)
            {
                lock (sSynchObj)
                {
                    if (sCurrent == null)
                    {
                        // The worker is started before the instance is published. Its loop sleeps
                        // first and then stops if it finds Instance null.
                        AntibotMemoryStorage storage = new AntibotMemoryStorage(anIdPath, aLogSink);
                        storage.LaunchWorkerThread();
                        sCurrent = storage;
                    }
                }
            }

            return sCurrent;
        }

        internal static void Shutdown()
        {
            // After Shutdown the worker quits at its next wake-up, and a later GetInstance builds
            // a fresh, empty storage.
            lock (sSynchObj)
            {
                if (sCurrent != null)
                {
                    sCurrent.StopWorker();
                    sCurrent = null;
                }
            }
        }

        /// <summary>
        /// Null until GetInstance has run, and null again after Shutdown. Register dereferences it
        /// directly.
        /// </summary>
        public static AntibotMemoryStorage Instance
        {
            get
            {
                return sCurrent;
            }
        }

        /// <summary>
        /// Keys are the rule pattern, a colon and the expanded key, so one client counted by two
        /// rules has two records.
        /// </summary>
        readonly Dictionary<string, ClientRecord> mRecords = new Dictionary<string, ClientRecord>();
        readonly object mRecordsLock = new object();

        private AntibotMemoryStorage(string aIdPath, ILogSink aLogSink)
        {
            mLogSink = aLogSink;
            mLogFileFullName = Path.Combine(aIdPath, kLogFileName);
            mRecordCleanupWorker = new CleanupWorker();
            Log("--== AntibotMemoryStorage started, RecordCleanupWorker thread started ==--");
        }

        internal void StopWorker()
        {
            if (mRecordCleanupWorker != null)
            {
                mRecordCleanupWorker.Stop();
            }
        }

        private void LaunchWorkerThread()
        {
            mRecordCleanupWorker.Start2();
        }

        /// <summary>
        /// Returns null when no record has the key.
        /// </summary>
        public ClientRecord FindEntry(string aIp)
        {
            ClientRecord r;
            lock (mRecordsLock)
            {
                r = null;
                mRecords.TryGetValue(aIp, out r);
            }
            return r;
        }

        /// <summary>
        /// The record of the key, made with the rule's count, period and timeout when new.
        /// </summary>
        public ClientRecord GetOrAdd(string aId, int aCount, System.TimeSpan aPeriod, System.TimeSpan aTimeout)
        {
            // Only the lookup and insertion run under the dictionary lock; callers lock the
            // returned record themselves before changing it. An existing record keeps its own
            // count, period and timeout even when a rule passes other values.
            lock (mRecordsLock)
            {
                ClientRecord r;
                if (!mRecords.TryGetValue(aId, out r))
                {
                    r = new ClientRecord(aId, aCount, aPeriod, aTimeout);
                    mRecords.Add(aId, r);
                }
                return r;
            }
        }

        /// <summary>
        /// Drops the records with no hit in their period and no ban (the cleanup worker's pass).
        /// </summary>
        internal void RemoveObsoleteRecords()
        {
            System.DateTime now = System.DateTime.Now;
            lock (mRecordsLock)
            {
                // The keys are copied so entries can be removed while looping. Here the dictionary
                // lock is taken before each record lock, and the record is locked as Register
                // locks it.
                foreach (string key in new List<string>(mRecords.Keys))
                {
                    ClientRecord r = mRecords[key];
                    lock (r)
                    {
                        if (r.IsObsolete(now)) mRecords.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Logs the banned records still kept.
        /// </summary>
        internal void FlushRecords()
        {
            List<ClientRecord> banned = new List<ClientRecord>();
            lock (mRecordsLock)
            {
                // Banned records are collected under the lock and logged after it, so file writes
                // do not hold up GetOrAdd.
                foreach (ClientRecord r in mRecords.Values)
                    if (r.IsBanned) banned.Add(r);
            }
            foreach (ClientRecord r in banned) Log("{0}", r);
        }

        /// <summary>
        /// Writes specified string to the antibot log file.
        /// </summary>
        /// <param name="aString">The string to write.</param>
        public void Log(string aString, params object[] args)
        {
            // Each entry is tagged with the module name and a colon separator. The text goes
            // through string.Format, so braces in a message without args must still be escaped.
            mLogSink.WriteEntryWithSeparator(mLogFileFullName, true, "antibot_module", aString, args);
        }
    }

    /// <summary>
    /// Log lines appended to a file, each with its time and source.
    /// </summary>
    class FileLogSink : ILogSink
    {
        public void WriteEntryWithSeparator(string fileName, bool separator, string source, string format, params object[] args)
        {
            // Example: source antibot_module, separator true, and format "{0} banned" with "k"
            // give the bracketed time, then "antibot_module: k banned", then a newline.
            string line = string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}{2}{3}", System.DateTime.Now, source, separator ? ": " : " ", string.Format(format, args)) + System.Environment.NewLine;
            // The lock only serializes appends made through this sink object.
            lock (this) File.AppendAllText(fileName, line);
        }
    }
}

namespace Http
{
    static partial class ServerTools
    {
        /// <summary>
        /// "10", "10 seconds", "2 minutes", "1 hour", "1 day" (also s, m, h, d); seconds without a unit.
        /// </summary>
        public static System.TimeSpan ParseTimeSpan(string text)
        {
            // Quotes and spaces around the text are trimmed, then digits and an optional letter
            // unit are taken, case-insensitively.
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(text.Trim('"', ' '), @"^(\d+)\s*([a-z]*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!m.Success) throw new System.FormatException("bad time: " + text);
            // A digit string too large for int throws OverflowException rather than
            // FormatException.
            int value = int.Parse(m.Groups[1].Value);
            switch (m.Groups[2].Value.ToLowerInvariant())
            {
                // Examples: "90" and "90s" give 90 seconds, "2 minutes" gives 120 seconds, and "1
                // day" gives 24 hours.
                case "": case "s": case "sec": case "second": case "seconds": return System.TimeSpan.FromSeconds(value);
                case "m": case "min": case "minute": case "minutes": return System.TimeSpan.FromMinutes(value);
                case "h": case "hour": case "hours": return System.TimeSpan.FromHours(value);
                case "d": case "day": case "days": return System.TimeSpan.FromDays(value);
            }
            // Reached for a unit that is not listed, such as "weeks".
            throw new System.FormatException("bad time unit: " + text);
        }
    }
}
