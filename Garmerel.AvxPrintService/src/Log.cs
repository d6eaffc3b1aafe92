using System;
using System.Diagnostics;
using System.IO;

namespace Garmerel.AvxPrintService
{
    public static class Log
    {
        private static readonly object m_lock = new object();

        /// <summary>
        /// Appends a time-stamped line to the running program's log file in the temp folder.
        /// </summary>
        public static void LogWrite(string strMessage)
        {
            string strPath = Path.Combine(Path.GetTempPath(), Process.GetCurrentProcess().ProcessName + ".log");
            lock (m_lock)
            {
                File.AppendAllText(strPath, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff ") + strMessage + Environment.NewLine);
            }
        }
    }
}
