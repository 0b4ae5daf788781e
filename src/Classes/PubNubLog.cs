/*
 * Implements the PubNub logging interface by appending each message as one line to PubNubLog.txt
 * in the application base directory, prefixed with the local time in sortable format; any write
 * failure is ignored.
 */
using PubnubApi;
using System;
using System.IO;

namespace AlphaControlAgent.Classes
{
    public class PubNubLog : IPubnubLog
    {
        private static string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PubNubLog.txt");
        public void WriteToLog(string logText)
        {
            try
            {
                string logLine =
                String.Format("{0:s} {1}" + Environment.NewLine, DateTime.Now, logText);
                File.AppendAllText(logPath, logLine);
            }
            catch { }
        }
    }
}
