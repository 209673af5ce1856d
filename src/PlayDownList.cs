/*
 * Holds the play list, the download list and the last play index and position; the constructor and
 * properties only store and return what they are given, so the dictionaries are shared with the
 * caller rather than copied. Because [Serializable] stores the private fields by name, renaming
 * them changes what a saved file contains.
 */
using System;
using System.Collections.Generic;

namespace PlayInternetAudiobook
{
    /// <summary>
    /// 播放、下载列表及最后播放位置，整体序列化保存到 PlayDownListFilePath。
    /// </summary>
    [Serializable()]
    public class PlayDownList
    {
        private Dictionary<string, string> _playList;
        private Dictionary<string, string> _downList;
        private int _lastPlayIndex;
        private int _lastPlayProcess;

        public PlayDownList(Dictionary<string, string> playList, Dictionary<string, string> downList, int lastPlayIndex, int lastPlayProcess)
        {
            _playList = playList;
            _downList = downList;
            _lastPlayIndex = lastPlayIndex;
            _lastPlayProcess = lastPlayProcess;
        }
        public Dictionary<string, string> PlayList
        {
            get { return _playList; }
            set { _playList = value; }
        }
        public Dictionary<string, string> DownList
        {
            get { return _downList; }
            set { _downList = value; }
        }
        public int LastPlayIndex
        {
            get { return _lastPlayIndex; }
            set { _lastPlayIndex = value; }
        }
        public int LastPlayProcess
        {
            get { return _lastPlayProcess; }
            set { _lastPlayProcess = value; }
        }
    }
}
