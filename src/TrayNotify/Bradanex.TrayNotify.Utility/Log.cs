/*
 * Appends timestamped error lines to error.log in the program folder. The lock keeps writes from
 * different threads of this process from interleaving.
 */
using System;
using System.IO;

namespace Bradanex.TrayNotify.Utility
{
    /// <summary>
    /// 日志
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// 记录错误，写入程序目录下的 error.log
        /// </summary>
        /// <param name="message"></param>
        public static void Error(string message)
        {
            lock (_lock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "error.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }
    }
}
