/*
 * Reads the newest entries of a named Windows event log into one formatted string, and can save
 * that string to a file as UTF-8. SaveEventLogToFile calls GetEventLog and writes its result only
 * when it is not empty.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Management;
using System.Diagnostics;
using System.IO;
using Talvotra.Ape.Common;

namespace App.SiteTree
{
    internal class EventLogReader
    {
        public static   void SaveEventLogToFile(string Log, int numOfEntries, string fileName)
        {
            String log = GetEventLog(Log, numOfEntries);

            // With no entries, or with numOfEntries of zero or less, the string is empty and no
            // file is created or overwritten.
            if (String.IsNullOrEmpty(log) == false)
            {
                // Open the stream and write it to it    
                FileStream fs = File.Create(fileName);
                try
                {
                    Byte[] info = Encoding.UTF8.GetBytes(log);
                    fs.Write(info, 0, info.Length);
                    fs.Close();
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
            }
        }


        public static string GetEventLog(string Log, int numOfEntries)
        {
            StringBuilder sb = new StringBuilder();

            // The second constructor argument is read from StringTable.
            EventLog ap = new EventLog(Log, (string)StringTable.ReadText218Len2());


            int eventsCount = ap.Entries.Count;

            if (eventsCount > 0)
            {
                // The loop walks from newest to oldest. For example, with 10 entries and
                // numOfEntries 3, i runs 9, 8, 7. With 2 entries and numOfEntries 5, the i >= 0
                // test stops it after indexes 1 and 0.
                for (int i = eventsCount - 1; i >= eventsCount - numOfEntries && i >= 0; i--)
                {
                    EventLogEntry elinfo = ap.Entries[i];

                    // The format string from StringTable receives four arguments in this order:
                    // entry type, time generated, source and message.
                    sb.AppendFormat((string)StringTable.ReadText3060Len532(),
                                    elinfo.EntryType,
                                    elinfo.TimeGenerated,
                                    elinfo.Source,
                                    elinfo.Message);
                    sb.AppendLine();
                    sb.AppendLine();

                }
            }
            return sb.ToString();
        }
    }

}
