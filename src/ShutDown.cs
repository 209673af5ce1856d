/*
 * Ends the Windows session by starting shutdown.exe with arguments chosen from a flag, and logs
 * the error instead of throwing if the process cannot start.
 */
using System;
using System.Diagnostics;

namespace PlayInternetAudiobook
{
    /// <summary>
    /// 结束Windows会话（关机、重启、注销）
    /// </summary>
    public class ShutDown
    {
        /// <summary>
        /// 按 ExitWindowsEx 的标志结束会话：0 注销，1 关机，2 重启
        /// </summary>
        /// <param name="flg"></param>
        public static void DoExitWin(int flg)
        {
            try
            {
                // Bit 2 takes precedence over bit 1, and a flag with neither bit set logs off: flg
                // 3 gives "-r -t 0", 1 gives "-s -t 0" and 0 gives "-l".
                string args = (flg & 2) == 2 ? "-r -t 0" : (flg & 1) == 1 ? "-s -t 0" : "-l";
                ProcessStartInfo psi = new ProcessStartInfo("shutdown.exe", args);
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                Log.ErrorLog("关机错误：" + ex.Message);
            }
        }
    }
}
