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

        /// <summary>
        /// File ids subscribed under one watched path.
        /// </summary>
        internal class FileNameList : List<string> {
        }

        /// <summary>
        /// Repeated subscriptions of the same id under the same path are stored once.
        /// </summary>
        public void Subscribe(string path, string fileId) {
            if(! mFiles.ContainsKey(path)) {
                mFiles[path] = new FileNameList();
            }

            if(! mFiles[path].Contains(fileId)) {
                mFiles[path].Add(fileId);
            }
        }

        /// <summary>
        /// Counts distinct paths, not file ids.
        /// </summary>
        public int SubscriptionCount {
            get {
                return mFiles.Count;
            }
        }
    }
}
