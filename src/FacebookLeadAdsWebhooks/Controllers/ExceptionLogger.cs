/*
 * Writes the controllers' trace and error messages: each LogWrite appends one time-stamped line
 * to log.txt in the application's folder.
 */
using System;
using System.IO;

namespace FacebookLeadAdsWebhooks.Controllers
{
    public class ExceptionLogger
    {
        private static readonly object LogLock = new object();

        public void LogWrite(string message)
        {
            lock (LogLock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }
    }
}
