// 替身（stand-in）：代替 Windows Media Player ActiveX 控件的 AxWMPLib 包装，
// 把 MainForm 调用到的成员转给 WMPLib.WindowsMediaPlayerClass 替身。
using System.ComponentModel;
using System.Windows.Forms;
using WMPLib;

namespace AxWMPLib
{
    public class AxWindowsMediaPlayer : Control, ISupportInitialize
    {
        private readonly WindowsMediaPlayerClass ocx = new WindowsMediaPlayerClass();

        /// <summary>
        /// Only stored here; the real AxHost control restores its saved properties from this state.
        /// </summary>
        public AxHost.State OcxState { get; set; }

        public string URL
        {
            get { return ocx.URL; }
            set { ocx.URL = value; }
        }

        public Settings settings { get { return ocx.settings; } }
        public Controls Ctlcontrols { get { return ocx.controls; } }
        public int playState { get { return ocx.playState; } }
        public Media currentMedia { get { return ocx.currentMedia; } }
        public Network network { get { return ocx.network; } }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
