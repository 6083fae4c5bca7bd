using System;

namespace Talvotra.Manager.Lib
{
    public class FileWatcherEventsArgs : EventArgs
    {
        public FileWatcherEventsArgs(string message)
        {
            Message = message;
            Processed = true;
        }

        /// <summary>
        /// The text to show the user about the change.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Set by the handler; false means stop watching until the next Start.
        /// </summary>
        public bool Processed { get; set; }
    }
}
