/*
 * Carries the full path of a changed file or folder to Changed handlers; the path is set once, at
 * construction.
 */
using System;

namespace Ape.Web {
    internal class FileChangedArgs : EventArgs {
        private readonly string mPath;

        public FileChangedArgs(string fileOrDir) {
            this.mPath = fileOrDir;
        }

        public string Path {
            get {
                return mPath;
            }
        }
    }
}
