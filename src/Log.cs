using System;
using System.IO;
using System.Text;

namespace PlayInternetAudiobook
{
    /// <summary>
    /// 错误日志：每天一个文件，写在 SoftConfig.LogFilePath 目录下。
    /// </summary>
    public class Log
    {
        private static readonly object locker = new object();

        /// <summary>
        /// 记录错误日志
        /// </summary>
        /// <param name="message"></param>
        public static void ErrorLog(string message)
        {
            try
            {
                // EditFile reports its own failures here, so the log is written directly to avoid
                // a loop when the folder cannot be written.
                lock (locker)
                {
                    Directory.CreateDirectory(SoftConfig.LogFilePath);
                    File.AppendAllText(SoftConfig.LogFilePath + @"\" + DateTime.Now.ToString("yyyy-MM-dd") + ".log",
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch
            {
                // 日志写不了就放弃，不能再报错
            }
        }
    }
}
