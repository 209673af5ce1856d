// 替身（stand-in）：代替 Windows Media Player 的 WMPLib，只有 MainForm 调用到的成员。
// 不发声：设置 URL 后在后台读取媒体（http 地址经默认代理，或本地文件），
// 时长按 128 kbit/s 计算（字节数 / 16000 秒），播放位置随时钟前进。
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace WMPLib
{
    public interface WindowsMediaPlayer
    {
        Settings settings { get; }
        string URL { get; set; }
        Controls controls { get; }
    }

    public class Settings
    {
        public int volume { get; set; } = 50;
    }

    public class Controls
    {
        private readonly WindowsMediaPlayerClass player;

        internal Controls(WindowsMediaPlayerClass player)
        {
            this.player = player;
        }

        public void play() { player.Play(); }
        public void pause() { player.Pause(); }
        public void stop() { player.Stop(); }

        public double currentPosition
        {
            get { return player.Position; }
            set { player.Seek(value); }
        }

        public string currentPositionString
        {
            get { return WindowsMediaPlayerClass.ToTimeString(player.Position); }
        }
    }

    public class Media
    {
        private readonly WindowsMediaPlayerClass player;

        internal Media(WindowsMediaPlayerClass player)
        {
            this.player = player;
        }

        public double duration { get { return player.Duration; } }

        public string durationString { get { return WindowsMediaPlayerClass.ToTimeString(player.Duration); } }
    }

    public class Network
    {
        private readonly WindowsMediaPlayerClass player;

        internal Network(WindowsMediaPlayerClass player)
        {
            this.player = player;
        }

        public int downloadProgress { get { return player.DownloadProgress; } }
    }

    public class WindowsMediaPlayerClass : WindowsMediaPlayer
    {
        /// <summary>Bytes a second of a 128 kbit/s medium.</summary>
        private const double BytesPerSecond = 16000;
        /// <summary>Seconds a finished medium stays at its end before it turns to stopped.</summary>
        private const double EndHoldSeconds = 2;

        private readonly object locker = new object();
        private string url;
        private int generation;
        private long length;
        private long readBytes;
        private int state;
        private double startPosition;
        private DateTime playingSince;

        public WindowsMediaPlayerClass()
        {
            settings = new Settings();
            controls = new Controls(this);
            currentMedia = new Media(this);
            network = new Network(this);
        }

        public Settings settings { get; private set; }
        public Controls controls { get; private set; }
        public Media currentMedia { get; private set; }
        public Network network { get; private set; }

        public string URL
        {
            get { lock (locker) return url ?? ""; }
            set
            {
                int gen;
                lock (locker)
                {
                    gen = ++generation;
                    url = value;
                    length = 0;
                    readBytes = 0;
                    startPosition = 0;
                    // Setting a URL here only readies the medium (state 10) while it is read in
                    // the background; the real player, whose autoStart setting is on by default,
                    // goes on to play it.
                    state = 10;
                }
                // This console line and the one in Play belong to the stub only; the real player
                // writes nothing to the console.
                Console.WriteLine("[WMPLib 替身] 打开：" + value);
                new Thread(() => read(value, gen)) { IsBackground = true }.Start();
            }
        }

        public int playState
        {
            get { lock (locker) { update(); return state; } }
        }

        internal double Duration
        {
            get { lock (locker) return length / BytesPerSecond; }
        }

        internal double Position
        {
            get { lock (locker) { update(); return state == 3 ? Math.Min(elapsed(), length / BytesPerSecond) : startPosition; } }
        }

        internal int DownloadProgress
        {
            get { lock (locker) return length > 0 ? (int)(readBytes * 100 / length) : 0; }
        }

        /// <summary>
        /// Play sets playing (3) at once, even before any bytes are read; the real player passes
        /// through transitioning or buffering first.
        /// </summary>
        internal void Play()
        {
            lock (locker)
            {
                update();
                if (url == null || state == 3)
                {
                    return;
                }
                playingSince = DateTime.Now;
                state = 3;
            }
            Console.WriteLine("[WMPLib 替身] 播放：" + url);
        }

        internal void Pause()
        {
            lock (locker)
            {
                update();
                if (state == 3)
                {
                    startPosition = Math.Min(elapsed(), length / BytesPerSecond);
                    state = 2;
                }
            }
        }

        internal void Stop()
        {
            lock (locker)
            {
                if (url != null)
                {
                    startPosition = 0;
                    state = 1;
                }
            }
        }

        internal void Seek(double position)
        {
            lock (locker)
            {
                startPosition = Math.Max(0, position);
                playingSince = DateTime.Now;
            }
        }

        internal static string ToTimeString(double seconds)
        {
            int s = (int)seconds;
            return (s / 60).ToString("00") + ":" + (s % 60).ToString("00");
        }

        /// <summary>Seconds played: the position at the last play or seek, plus the time since.</summary>
        private double elapsed()
        {
            return startPosition + (DateTime.Now - playingSince).TotalSeconds;
        }

        /// <summary>A medium played past its end, and held there, turns to stopped at position 0.</summary>
        private void update()
        {
            // The real player reports media ended (8) before stopped, while this stub goes
            // straight from playing (3) to stopped (1).
            if (state == 3 && length > 0 && elapsed() >= length / BytesPerSecond + EndHoldSeconds)
            {
                startPosition = 0;
                state = 1;
            }
        }

        private void read(string address, int gen)
        {
            try
            {
                if (!address.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    long size = new FileInfo(address).Length;
                    lock (locker)
                    {
                        if (gen == generation) { length = size; readBytes = size; }
                    }
                    return;
                }
                using (WebResponse response = WebRequest.Create(address).GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    lock (locker)
                    {
                        if (gen == generation) length = response.ContentLength;
                    }
                    byte[] buffer = new byte[8192];
                    int count;
                    while (gen == generation && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        lock (locker)
                        {
                            if (gen == generation) readBytes += count;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[WMPLib 替身] 读取失败：" + address + " " + ex.Message);
            }
        }
    }
}
