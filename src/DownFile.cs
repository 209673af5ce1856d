/*
 * Downloads one episode on a background thread: the thread asks Url2Html for the file address
 * behind a play page, names the file after the given name plus that address's extension, and
 * streams the response into it while counting bytes. Callers poll the public counters and may
 * restart or cancel, and both of those first stop and join the running thread. Stopping sets a
 * volatile flag and aborts the pending request so that a blocked read ends.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace PlayInternetAudiobook
{
    /// <summary>
    /// 在自己的线程里下载一集：从播放页解析出文件地址，再保存到 目录/名称.扩展名。
    /// </summary>
    public class DownFile
    {
        private string _url;
        private string _folder;
        private string _name;
        private string _id;
        private string _filePath;
        private Thread _thread;
        private HttpWebRequest _request;
        private volatile bool _isStop;

        /// <summary>
        /// 文件总字节数
        /// </summary>
        public long TotalBytes;
        /// <summary>
        /// 已下载字节数
        /// </summary>
        public long DownBytes;
        /// <summary>
        /// 上次检查时的已下载字节数
        /// </summary>
        public long PreDownloadBytes;
        /// <summary>
        /// 下载没有进展的检查次数
        /// </summary>
        public int NoDownloadChangeTime;
        /// <summary>
        /// 是否下载完毕
        /// </summary>
        public bool Finish;

        /// <summary>
        /// 下载进度（0-100）
        /// </summary>
        public int DownProgress
        {
            // Gives a whole percent, and stays 0 while no length is known (0, or -1 when the
            // server sends none): for example, 24000 of 48000 bytes gives 50.
            get { return TotalBytes > 0 ? (int)(DownBytes * 100 / TotalBytes) : 0; }
        }

        public DownFile(string url, string folder, string name, string id)
        {
            _url = url;
            _folder = folder;
            _name = name;
            _id = id;
            startDownFile();
        }

        /// <summary>
        /// 重新下载
        /// </summary>
        public void ReDownFile()
        {
            stopDownFile();
            // Clears the no-progress count so the new attempt is judged from scratch.
            NoDownloadChangeTime = 0;
            startDownFile();
        }

        /// <summary>
        /// 取消下载，删除未下载完的文件
        /// </summary>
        public void CancelDownFile()
        {
            stopDownFile();
            try
            {
                // _filePath stays null until the thread has resolved the address, so a cancel
                // before that has nothing to delete.
                if (_filePath != null && File.Exists(_filePath))
                {
                    File.Delete(_filePath);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorLog("删除未下载完的文件错误：" + ex.Message);
            }
        }

        private void startDownFile()
        {
            _isStop = false;
            // The counters are reset before the thread starts so that a restart reports from zero;
            // FileMode.Create truncates the old file.
            TotalBytes = 0;
            DownBytes = 0;
            _thread = new Thread(downFile);
            _thread.IsBackground = true;
            _thread.Start();
        }

        private void stopDownFile()
        {
            _isStop = true;
            // The field is read once so that the null check and Abort act on the same request.
            HttpWebRequest request = _request;
            if (request != null)
            {
                // Abort makes a blocked GetResponse or Read throw, and the catch in downFile does
                // not log this because _isStop is already set.
                request.Abort();
            }
            _thread.Join();
        }

        /// <summary>
        /// 下载线程
        /// </summary>
        private void downFile()
        {
            try
            {
                string fileUrl = Url2Html.GetDownInfo(_url);
                if (fileUrl == "")
                {
                    throw new Exception("解析不到文件地址：" + _url);
                }
                Directory.CreateDirectory(_folder);
                // For example, name 第001集 and an address ending in /a/b.mp3?x give
                // folder\第001集.mp3, because AbsolutePath drops the query.
                _filePath = Path.Combine(_folder, _name + Path.GetExtension(new Uri(fileUrl).AbsolutePath));
                _request = (HttpWebRequest)WebRequest.Create(fileUrl);
                // This check comes after _request is set: a stop that came earlier found no
                // request to abort, so the thread ends here instead.
                if (_isStop)
                {
                    return;
                }
                using (HttpWebResponse response = (HttpWebResponse)_request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (FileStream fs = new FileStream(_filePath, FileMode.Create))
                {
                    TotalBytes = response.ContentLength;
                    byte[] buffer = new byte[8192];
                    int count;
                    while (!_isStop && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fs.Write(buffer, 0, count);
                        DownBytes += count;
                    }
                }
                // A download counts as finished only if it was not stopped and the byte count
                // equals the declared length, so an unknown length (-1) never counts as finished.
                Finish = !_isStop && DownBytes == TotalBytes;
            }
            catch (Exception ex)
            {
                if (!_isStop)
                {
                    Log.ErrorLog("下载文件错误：" + _id + " " + ex.Message);
                }
            }
        }
    }
}
