/*
 * Watches a single file through a FileSystemWatcher. Init sets it up for the file's folder and
 * name, and Start records the file's text and turns events on. Each event is parked in _pending
 * while a one-shot timer is pushed back 500 ms, and OnTimer then raises the parked event on a
 * thread-pool thread only if the text now differs from the last known text. Watcher events, the
 * timer and the caller's Stop or Reset run on different threads, so all state is guarded by _lock.
 * Init must precede Start, and calling Init again switches to another file.
 */
using System;
using System.IO;
using System.Threading;

namespace Talvotra.Manager.Lib
{
    /// <summary>
    /// Watches one file and tells of changes made outside the program. File system events are
    /// gathered for half a second and raised once, on a worker thread; an event that leaves the
    /// file as it was at Start or at the last notice is dropped.
    /// </summary>
    public class FileWatcherNotificator
    {
        public delegate void FileWatcherEvent(object sender, FileWatcherEventsArgs e);

        public event FileWatcherEvent Changed;
        public event FileWatcherEvent Deleted;
        public event FileWatcherEvent Renamed;

        private const int DELAY = 500;

        private readonly object _lock = new object();
        private FileSystemWatcher _watcher;
        private Timer _timer;
        private string _path;
        private string _knownText;
        private FileWatcherEvent _pending;
        private string _pendingMessage;
        private bool _raising;

        public FileWatcherNotificator(string targetName)
        {
            TargetName = targetName;
            // Created with no due time, so it fires only once Notice schedules it.
            _timer = new Timer(OnTimer);
        }

        /// <summary>
        /// Names the watched thing in the messages, e.g. "The file".
        /// </summary>
        public string TargetName { get; set; }

        public void Init(string path)
        {
            Close();
            _path = path;
            string dir = Path.GetDirectoryName(path);
            // With no folder there is no watcher, and Start, Stop and Notice then do nothing.
            if (!Directory.Exists(dir))
                return;
            _watcher = new FileSystemWatcher(dir, Path.GetFileName(path));
            _watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size;
            _watcher.Changed += delegate { Notice(Changed, "modified"); };
            // A file that is created again is reported as a change, not as a new file.
            _watcher.Created += delegate { Notice(Changed, "modified"); };
            _watcher.Deleted += delegate { Notice(Deleted, "deleted"); };
            _watcher.Renamed += delegate { Notice(Renamed, "renamed"); };
        }

        public void Start()
        {
            if (_watcher == null)
                return;
            lock (_lock)
            {
                // The text is read before events are enabled, so OnTimer's first comparison is
                // against the file as it was at Start.
                _knownText = ReadFile(_path);
                _watcher.EnableRaisingEvents = true;
            }
        }

        public void Stop()
        {
            if (_watcher == null)
                return;
            lock (_lock)
            {
                _watcher.EnableRaisingEvents = false;
                Reset();
            }
        }

        /// <summary>
        /// Drops the notice not raised yet.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _pending = null;
                _pendingMessage = null;
            }
        }

        public void Close()
        {
            Stop();
            if (_watcher != null)
            {
                _watcher.Dispose();
                _watcher = null;
            }
        }

        private void Notice(FileWatcherEvent handler, string what)
        {
            lock (_lock)
            {
                if (_watcher == null || !_watcher.EnableRaisingEvents)
                    return;
                // A deletion or rename is not overwritten by the change events that follow it.
                if (_pending == null || handler != Changed)
                {
                    _pending = handler;
                    _pendingMessage = String.Format("{0} has been {1} outside the program.", TargetName, what);
                }
                // Each event restarts the 500 ms countdown: events 100 ms apart keep pushing it
                // back, so a burst ends in one notice 500 ms after its last event.
                _timer.Change(DELAY, Timeout.Infinite);
            }
        }

        private void OnTimer(object state)
        {
            FileWatcherEvent handler;
            FileWatcherEventsArgs args;
            lock (_lock)
            {
                // While a handler is still running, the notice waits another 500 ms rather than
                // starting a second handler beside it.
                if (_raising)
                {
                    _timer.Change(DELAY, Timeout.Infinite);
                    return;
                }
                handler = _pending;
                string text = ReadFile(_path);
                // A missing or unreadable file reads as null, so a deletion raises a notice unless
                // the known text was already null.
                if (handler == null || text == _knownText)
                {
                    Reset();
                    return;
                }
                _knownText = text;
                args = new FileWatcherEventsArgs(_pendingMessage);
                Reset();
                _raising = true;
            }
            // The handler runs outside the lock, so watcher events arriving meanwhile can still be
            // parked in _pending.
            try
            {
                handler(this, args);
            }
            finally
            {
                lock (_lock)
                {
                    _raising = false;
                    // A handler that leaves Processed false turns the watcher off, and events stay
                    // ignored until Start is called again.
                    if (!args.Processed && _watcher != null)
                        _watcher.EnableRaisingEvents = false;
                }
            }
        }

        private static string ReadFile(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
