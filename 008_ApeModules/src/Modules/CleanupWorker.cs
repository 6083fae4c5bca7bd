/*
 * Runs a lowest-priority thread that, every ten seconds, drops obsolete records from the current
 * AntibotMemoryStorage and logs the banned ones. It stops when Stop is called or the storage is
 * gone.
 */
using System.Threading;

namespace Modules
{
    class CleanupWorker
    {
        private volatile bool stopRequested;
        private readonly Thread workerThread;

        public CleanupWorker()
        {
            workerThread = new Thread(RunLoop);
            workerThread.Priority = ThreadPriority.Lowest;
        }

        private void RunLoop()
        {
            while (!stopRequested)
            {
                Thread.Sleep(10000);
                AntibotMemoryStorage storage = AntibotMemoryStorage.Instance;
                // Checked after the sleep, so a Stop or Shutdown during the sleep ends the loop
                // without another pass.
                if (stopRequested || storage == null)
                {
                    break;
                }
                storage.RemoveObsoleteRecords();
                storage.FlushRecords();
            }
        }

        public void Stop()
        {
            stopRequested = true;
        }

        /// <summary>
        /// Thread.Start throws when called a second time, so this may run only once per worker.
        /// </summary>
        public void Start2()
        {
            workerThread.Start();
        }
    }
}
