/*
 * Wraps one FileSystemWatcher on a root folder and its subfolders, and forwards only events whose
 * full path has been subscribed. It forwards them to ConfigWatcher.RaiseChanged. Subscribe records
 * each path together with the distinct ids that asked for it.
 */
using System;
using System.IO;
using System.Collections.Generic;

using ApeModules;

namespace Ape.Web {
    internal class FilesWatcher : LoggerBase {
        public override string ToString() {
            return "FilesWatcher";
        }

        private readonly ConfigWatcher mConfigWatcher;
        private readonly FileSystemWatcher mWatcher;
        private readonly Dictionary<string, FileNameList> mFiles;

        internal class FileNameList : List<string> {
        }

        /// <summary>
        /// Watches the folder and its subfolders; a change of a subscribed path is passed to the
        /// config watcher.
        /// </summary>
        public FilesWatcher(ConfigWatcher configWatcher, string root) {
            mConfigWatcher = configWatcher;
            mFiles = new Dictionary<string, FileNameList>();
            mWatcher = new FileSystemWatcher(root);
            mWatcher.IncludeSubdirectories = true;
            // Changed, Created, Deleted and Renamed all share one handler. For a rename, FullPath
            // in RenamedEventArgs is the new name.
            mWatcher.Changed += OnChanged;
            mWatcher.Created += OnChanged;
            mWatcher.Deleted += OnChanged;
            mWatcher.Renamed += OnChanged;
            // Raising starts only after all four handlers are attached.
            mWatcher.EnableRaisingEvents = true;
        }

        private void OnChanged(object sender, FileSystemEventArgs e) {
            // This is an exact, case-sensitive key lookup: a path must be subscribed spelled
            // exactly as the watcher reports FullPath, or its events are dropped.
            if(mFiles.ContainsKey(e.FullPath)) {
                mConfigWatcher.RaiseChanged(new FileChangedArgs(e.FullPath));
            }
        }

        public void Subscribe(string path, string fileId) {
            if(! mFiles.ContainsKey(path)) {
                mFiles[path] = new FileNameList();
            }

            if(! mFiles[path].Contains(fileId)) {
                mFiles[path].Add(fileId);
            }
        }

        /// <summary>
        /// Counts distinct subscribed paths, not ids.
        /// </summary>
        public int SubscriptionCount {
            get {
                return mFiles.Count;
            }
        }
    }
}
