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
        /// Volatile so the unlocked first null test in GetInstance reads a fully published
        /// instance.
        /// </summary>
        private static volatile AntibotMemoryStorage sCurrent;
        private static readonly object sSynchObj = new object();

        /// <summary>
        /// Double-checked creation: only the first caller's path and log sink are used; later
        /// arguments are ignored.
        /// </summary>
        public static AntibotMemoryStorage GetInstance(string anIdPath, ILogSink aLogSink)
        {
            if (sCurrent == null)
            {
                lock (sSynchObj)
                {
                    if (sCurrent == null)
                    {
                        AntibotMemoryStorage storage = new AntibotMemoryStorage(anIdPath, aLogSink);
                        // The worker is started before the instance is published, so it may wake
                        // while Instance is still null.
                        storage.LaunchWorkerThread();
                        sCurrent = storage;
                    }
                }
            }

            return sCurrent;
        }

        /// <summary>
        /// After this, Instance returns null until GetInstance builds a new storage and worker.
        /// </summary>
        internal static void Shutdown()
        {
            lock (sSynchObj)
            {
                if (sCurrent != null)
                {
                    sCurrent.StopWorker();
                    sCurrent = null;
                }
            }
        }

        public static AntibotMemoryStorage Instance
        {
            get
            {
                return sCurrent;
            }
        }

        /// <summary>
        /// Keyed by client id and guarded by mRecordsLock; every access must take that lock.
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
        /// Returns null when no record exists for the id.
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
        /// Writes specified string to the antibot log file.
        /// </summary>
        /// <param name="aString">The string to write.</param>
        public void Log(string aString, params object[] args)
        {
            mLogSink.WriteEntryWithSeparator(mLogFileFullName, true, "antibot_module", aString, args);
        }
    }
}
