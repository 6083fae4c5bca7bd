/*
 * Watches configuration files and raises Changed when a subscribed file changes. Watch picks a
 * root folder for each file: the block's DisplayName when the file path starts with it, otherwise
 * the file's own folder. It keeps one FilesWatcher per root, creating it on first use and reusing
 * it after that. The file is then subscribed under the block's LowerName. A FilesWatcher reports
 * changes back through RaiseChanged.
 */
using System;
using System.IO;
using System.Collections.Generic;

using ApeModules;

namespace Ape.Web {
    internal class ConfigWatcher : LoggerBase {
        public override string ToString() {
            return "ConfigWatcher";
        }

        public event NotifyHandler Changed;

        public void RaiseChanged(FileChangedArgs arg) {
            // The delegate is copied to a local so that a handler removed between the null test
            // and the call can't lead to a call on null.
            NotifyHandler handler = Changed;
            if(handler != null) {
                handler(this, arg);
            }
        }

        private readonly Dictionary<string, FilesWatcher> mWatchers = new Dictionary<string, FilesWatcher>();

        /// <summary>
        /// Raises Changed when the file changes.
        /// </summary>
        public void Watch(ConfigBlock key, string file) {
            string root = GetWatchRoot(key, file);
            FilesWatcher watcher;
            if(! mWatchers.TryGetValue(root, out watcher)) {
                watcher = new FilesWatcher(this, root);
                mWatchers[root] = watcher;
            }
            watcher.Subscribe(file, key.LowerName);
        }

        public void ClearEntries() {
            mWatchers.Clear();
        }

        private static string GetWatchRoot(ConfigBlock key, string arg) {
            // This is a plain string prefix test that ignores case. Example: with DisplayName
            // "C:\site", the file "C:\site\conf\a.cfg" gives the root "C:\site", while
            // "D:\x\a.cfg" gives "D:\x".
            if(arg.StartsWith(key.DisplayName, StringComparison.OrdinalIgnoreCase)) {
                return key.DisplayName;
            }
            return System.IO.Path.GetDirectoryName(arg);
        }
    }
}
