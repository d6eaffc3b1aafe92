/*
 * Ends other running copies of a program by image name, skipping the calling process, and logs
 * each failure instead of stopping.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Garmerel.AvxPrintService
{
    public static class TaskKill
    {
        /// <summary>
        /// Kills every process of the image name (e.g. "Garmerel.AvxPrintLooker.exe") except this one.
        /// </summary>
        public static void KillByName(string exeName)
        {
            int nCurrentId = Process.GetCurrentProcess().Id;
            // The extension is stripped because process names are looked up without it.
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName)))
            {
                try
                {
                    if (p.Id != nCurrentId) p.Kill();
                }
                catch (Exception ex)
                {
                    Log.LogWrite(ex.ToString());
                }
                finally
                {
                    // Each Process is disposed even when Kill throws.
                    p.Dispose();
                }
            }
        }
    }
}
