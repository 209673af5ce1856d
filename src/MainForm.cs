/*
 * A keyword search on a background thread fills lstResult from Url2Html.GetSearchResult. A chosen
 * result is expanded into lvFileList through Url2Html.GetDownList, and selected files are copied
 * into either the play list or the download list. MainForm_Load starts worker threads that poll in
 * loops: once a second for play state (each pass also saves both lists to disk), about every 450
 * ms for download progress, and every 500 ms to start queued downloads. The download threads share
 * dictDownFile, which maps the random id stored as the third Tag field of a download row to its
 * DownFile. The check-marked row of lvPlayList is the current episode. Lists and search history
 * persist through BinaryFormatter files named by SoftConfig.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using WMPLib;

namespace PlayInternetAudiobook
{
    public partial class MainForm : Form
    {
        #region 字段
        /// <summary>
        /// 线程：检查程序是否有更新
        /// </summary>
        private Thread checkApplicationUpdateThread;

        /// <summary>
        /// 线程：检查当前正在下载的文件数量
        /// </summary>
        private Thread checkDownFileThread;

        /// <summary>
        /// 线程：更新正在下载的文件的状态
        /// </summary>
        private Thread updateDownFileStateThread;

        /// <summary>
        /// 线程：检查当前播放状态（每秒）
        /// </summary>
        private Thread checkPlayStateThread;
        
        /// <summary>
        /// 线程：搜索列表
        /// </summary>
        private Thread searchThread;

        /// <summary>
        /// 线程：显示文件列表
        /// </summary>
        private Thread showListThread;

        /// <summary>
        /// 关机操作
        /// </summary>
        private bool isShutDown;

        /// <summary>
        /// 正在下载的文件的字典
        /// </summary>
        private Dictionary<string, DownFile> dictDownFile;
        #endregion

        #region 构造函数
        /// <summary>
        /// Builds the controls and wires the events; threads and saved state are set up later, in
        /// MainForm_Load.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
        }
        #endregion

        #region 窗体事件
        /// <summary>
        /// 窗体加载
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Any failure here is only logged, so a fault part-way through leaves the later steps,
            // including the thread starts, undone.
            try
            {
                // Turns off the cross-thread check so the worker loops below can read and set
                // control properties directly; every thread method in this form relies on it.
                Control.CheckForIllegalCrossThreadCalls = false;
                // Shows the About dialog modally first, so the rest of loading waits until it is
                // closed.
                tsmiAbout_Click(sender, e);
                Text = "网络有声小说播放器 v" + Application.ProductVersion + " | 邮箱: author@mail.example | 微博: http://microblog.example/author";
                wmp.Visible = false;               
                // The player takes the slider's designer value here; from then on checkPlayState
                // copies tbVolume into the player on every tick while a medium is loaded, so the
                // 100 set next reaches the player that way.
                wmp.settings.volume = tbVolume.Value;
                tbVolume.Value = 100;
                notifyIcon.Visible = false;
                notifyIcon.Text = "当前播放：无";
                lstResult.DisplayMember = "key";
                lstResult.ValueMember = "value";
                // Restoring the lists may mark a row and start it through setPlayUrl, so this runs
                // after the player and volume are set up.
                loadPlayDownList();
                loadSearchHistory();
                // The loading label becomes an overlay over the search and file-list groups:
                // grpSearch sits at (376,12), so the label starts at (374,10) and its 410 by 320
                // size reaches down past grpFileList, which ends at y 308.
                lblLoading.Location = new Point(grpSearch.Location.X - 2, grpSearch.Location.Y - 2);
                lblLoading.Width = 410;
                lblLoading.Height = 320;
                lblLoading.BringToFront();
                lblLoading.Visible = false;
                // No history entry is preselected, so the combo box starts empty.
                cboSearch.SelectedIndex = -1;
                // The dictionary has to exist before the two download threads start, because both
                // read it on their first pass.
                dictDownFile = new Dictionary<string, DownFile>();
                // These threads are created with the default foreground setting, so
                // ExitApplication aborts them before ending the message loop.
                checkPlayStateThread = new Thread(checkPlayState);
                checkPlayStateThread.Start();
                updateDownFileStateThread = new Thread(updateDownFileState);
                updateDownFileStateThread.Start();
                checkDownFileThread = new Thread(checkDownFile);
                checkDownFileThread.Start();
                // Runs once and ends; it only asks whether a newer version exists.
                checkApplicationUpdateThread = new Thread(checkApplicationUpdate);
                checkApplicationUpdateThread.Start();
                
            }
            catch (Exception ex)
            {
                Log.ErrorLog("窗体加载错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 窗体关闭执行的事件
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // isShutDown is set by updateDownFileState after it has asked the system to shut
                // down, so in that case the form closes without asking.
                if (isShutDown)
                {
                    ExitApplication();
                }
                else
                {
                    if (MessageBox.Show(this, "确认要退出本程序吗？", "提示", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        ExitApplication();
                    }
                    else
                    {
                        // Cancelling keeps the form open; when tsmiExit_Click calls this method
                        // with its own event arguments, the flag only goes on those arguments and
                        // nothing else happens.
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorLog("窗体关闭错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 退出程序
        /// </summary>
        private void ExitApplication()
        {
            try
            {
                // The tray icon is hidden first so it does not stay in the notification area after
                // the process ends.
                notifyIcon.Visible = false;
                // The four threads started in MainForm_Load run endless loops, so they are aborted
                // before the message loop ends.
                updateDownFileStateThread.Abort();
                checkPlayStateThread.Abort();
                checkDownFileThread.Abort();
                checkApplicationUpdateThread.Abort();
                // Ends the message loop of this thread; the catch path calls it as well, so an
                // error while aborting still leads to exit.
                Application.ExitThread();
            }
            catch (Exception ex)
            {
                Log.ErrorLog("退出程序错误：" + ex.Message);
                Application.ExitThread();
            }
        }
        #endregion

        #region 系统托盘
        /// <summary>
        /// 最小化、还原窗体
        /// </summary>
        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // Only minimizing is handled: the form is hidden from the taskbar and the tray
                // icon takes its place; restoring happens through notifyIcon_DoubleClick.
                if (WindowState == FormWindowState.Minimized)
                {
                    this.Hide();
                    notifyIcon.Visible = true;
                    notifyIcon.ShowBalloonTip(0, "提示", "双击这里显示程序界面！" + "\n" + "右键显示更多功能！", ToolTipIcon.Info);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorLog("最小化到系统托盘错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 托盘中点击本系统
        /// </summary>
        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            // Also wired to the tray menu's show item; it reverses what MainForm_SizeChanged did
            // and hides the icon again.
            try
            {
                this.Show();
                this.WindowState = FormWindowState.Normal;
                this.Activate();
                notifyIcon.Visible = false;
            }
            catch (Exception ex)
            {
                Log.ErrorLog("显示界面托盘图表错误：" + ex.Message);
            }
        }
        #endregion

        #region 控制
        /// <summary>
        /// 改变进度条
        /// </summary>
        private void tbProgress_Scroll(object sender, EventArgs e)
        {
            try
            {
                // The slider works in whole seconds because checkPlayState sets its Maximum to the
                // media duration, so its value can be used as the position directly.
                wmp.Ctlcontrols.currentPosition = tbProgress.Value;
            }
            catch (Exception ex)
            {
                Log.ErrorLog("拖动播放进度条错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 播放
        /// </summary>
        private void btnPlay_Click(object sender, EventArgs e)
        {
            try
            {
                // The button text is set by SetControlsState from the last polled player state
                // ("暂停" while playing, "播放" when stopped or paused), so one button toggles between
                // play and pause.
                if (btnPlay.Text == "播放")
                {
                    wmp.Ctlcontrols.play();
                }
                else
                {
                    wmp.Ctlcontrols.pause();
                }
            }
            catch (Exception ex)
            {
                Log.ErrorLog("播放按钮错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            try
            {
                wmp.Ctlcontrols.stop();
            }
            catch (Exception ex)
            {
                Log.ErrorLog("停止按钮错误：" + ex.Message);
            }
        }
        
        /// <summary>
        /// 上一集
        /// </summary>
        private void btnPre_Click(object sender, EventArgs e)
        {
            try
            {
                // The current episode is the check-marked row, not the selected one.
                int index = getSelectIndex(lvPlayList);
                if (index < 0)
                {
                    return;
                }

                ListViewItem lviCur = lvPlayList.Items[index];
                // The current mark is cleared before moving, so that the neighbour becomes the
                // only checked row and setPlayUrl finds it through getSelectIndex.
                lviCur.Checked = false;
                // SetControlsState disables this button when the marked row is the first, so it is
                // normally enabled only when a row exists before it.
                index--;
                ListViewItem lvi = lvPlayList.Items[index];
                if (lvi == null)
                {
                    return;
                }
                else
                {
                    lvi.Checked = true;
                    // setPlayUrl locates the newly marked row again, recolours it and starts
                    // playback.
                    setPlayUrl();
                }
            }
            catch (Exception ex)
            {
                Log.ErrorLog("上一个按钮错误：" + ex.Message);
            }
        }
        
        /// <summary>
        /// 下一集
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                // Same steps as btnPre_Click, moving to the following row; checkPlayState also
                // calls this when an episode reaches its end.
                int index = getSelectIndex(lvPlayList);
                if (index < 0)
                {
                    return;
                }

                ListViewItem lviCur = lvPlayList.Items[index];
                lviCur.Checked = false;
                // SetControlsState enables this button only while the marked row is not the last
                // one.
                index++;
                ListViewItem lvi = lvPlayList.Items[index];
                if (lvi == null)
                {
                    return;
                }
                else
                {
                    lvi.Checked = true;
                    setPlayUrl();
                }
            }
            catch (Exception ex)
            {
                Log.ErrorLog("下一个按钮错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 获取列表中被选中项目的索引
        /// </summary>
        /// <param name="lv">要查找的ListView实例</param>
        private int getSelectIndex(ListView lv)
        {
            // Returns the index of the first checked item, or -1 when none is checked. For
            // example, with three items and only the second checked, the loop breaks at i = 1;
            // with none checked, it returns -1 at i = 2.
            int i = 0;
            try
            {
                for (; i < lv.Items.Count; i++)
                {
                    if (lv.Items[i].Checked)
                    {
                        break;
                    }

                    if (i == lv.Items.Count - 1)
                    {
                        return -1;
                    }
                }

                // With no items the loop never runs and i would stay 0, so the empty list is
                // mapped to -1 here.
                if (lv.Items.Count == 0)
                {
                    i = -1;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorLog("获取列表选中的索引错误：" + ex.Message);
            }

            return i;
        }
        #endregion

        #region 线程方法
        /// <summary>
        /// 检查在线的程序升级
        /// </summary>
        private void checkApplicationUpdate()
        {
            // Runs on its own thread; the message box is parented to the form through the disabled
            // cross-thread check.
            if (CheckApplicationUpdate.NeedUpdate(Application.ProductVersion))
            {
                if (MessageBox.Show(this, "检测到有最新版本，是否下载？", "提示", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // The update address from SoftConfig is handed to explorer.exe, which opens it
                    // with the default handler.
                    System.Diagnostics.Process.Start("explorer.exe", SoftConfig.ApplicationUpdateUrl);
                }
            }
        }

        /// <summary>
        /// 检查当前正在播放的状态
        /// </summary>
        private void checkPlayState()
        {
            while (true)
            {
                // The loop sleeps before each pass, so the first check comes about a second after
                // load.
                Thread.Sleep(1000);
                try
                {
                    // The play and download lists are written to disk on every tick, so the saved
                    // file is never more than about a second behind the lists.
                    SavePlayDownList();
                    // The index into this array is the numeric player state, so 1 is stopped, 2
                    // paused and 3 playing, matching the cases in SetControlsState.
                    string[] playState = {"未定义", "停止", "暂停", "播放", "快进", "快退", "正在缓冲", "等待", "媒体损坏",
                                         "正在连接", "准备就绪", "重新连接", "丢失连接"};
                    int ps = (int)wmp.playState;
                    // The buttons are refreshed even for state 0, which disables them through the
                    // default branch.
                    SetControlsState(ps);
                    

                    // State 0 means no usable medium, so the position, duration and progress reads
                    // are skipped.
                    if (ps != 0)
                    {
                        double pos = wmp.Ctlcontrols.currentPosition;
                        double duration = wmp.currentMedia.duration;
                        lblPlayState.Text = "播放状态：" + playState[ps];
                        lblPositionNow.Text = wmp.Ctlcontrols.currentPositionString;
                        lblPositionAll.Text = wmp.currentMedia.durationString;
                        // The progress slider range is the duration in whole seconds; for 300.5 s
                        // the Maximum becomes 300.
                        tbProgress.Maximum = (int)duration;
                        // The playback bar shows a percentage: at 150 s of 300.5 s, 150 / 300.5 *
                        // 100 = 49.9, which truncates to 49.
                        pbPlay.Value = (int)(pos / duration * 100);
                        pbDown.Value = wmp.network.downloadProgress;
                        wmp.settings.volume = tbVolume.Value;
                        tbProgress.Value = (int)pos;

                        // An episode counts as finished when the position is within the last
                        // second of the duration and the player still reports playing; btnNext
                        // enabled means a following row exists.
                        if (pos > (duration - 1) && ps == 3)
                        {
                            if(btnNext.Enabled)
                            {
                                btnNext_Click(new object(), new EventArgs());
                            }
                            else
                            {
                                // Without a following row, every mark and highlight is cleared, so
                                // the finished episode is no longer the current one.
                                for (int i = 0; i < lvPlayList.Items.Count; i++)
                                {
                                    lvPlayList.Items[i].Checked = false;
                                    lvPlayList.Items[i].Selected = false;
                                    lvPlayList.Items[i].BackColor = Color.FromArgb(255, 255, 255);
                                    lvPlayList.Items[i].ForeColor = Color.FromArgb(0, 0, 0);                                    
                                }                                
                            }                            
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    Log.ErrorLog("检查当前播放状态错误：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 显示文件列表
        /// </summary>
        private void showList()
        {
            try
            {
                // Runs on showListThread and reads the chosen search result's value from
                // lstResult; btnShowList_Click checks that a result is selected before starting
                // it.
                Dictionary<string, string> dictDownInfo = Url2Html.GetDownList(lstResult.SelectedValue.ToString());
                lvFileList.Items.Clear();
                // The old rows are cleared first, so a failed lookup leaves the file list empty.
                lvFileList.BeginUpdate();
                foreach (string c in dictDownInfo.Keys)
                {
                    // Blank keys are skipped, so only named entries become rows.
                    if (c.Trim() != "")
                    {
                        // The book name is the text before the first "／" of the chosen result; for
                        // "书名／作者" it is "书名".
                        string name = lstResult.Text.Split(new[] { "／" }, StringSplitOptions.RemoveEmptyEntries)[0];
                        ListViewItem lvi = new ListViewItem(name + "-" + c);
                        // The Tag keeps the name and the address joined by "|"; tsmiAddPlay_Click
                        // and tsmiAddDown_Click split it back on that character.
                        lvi.Tag = name + "|" + dictDownInfo[c];
                        lvFileList.Items.Add(lvi);
                    }
                }

                lvFileList.EndUpdate();
                // The overlay is hidden on both the success and failure paths, so the form never
                // stays covered.
                lblLoading.Visible = false;
            }
            catch (Exception ex)
            {
                Log.ErrorLog("解析文件列表错误：" + ex.Message);
                lvFileList.EndUpdate();
                lblLoading.Visible = false;
            }
        }

        /// <summary>
        /// 搜索列表
        /// </summary>
        /// <param name="keyWord">搜索关键词</param>
        private void searchList(object keyWord)
        {
            try
            {
                // Runs on searchThread with the keyword passed through Thread.Start.
                Dictionary<string,string> dictSource = Url2Html.GetSearchResult(keyWord.ToString());
                lstResult.BeginUpdate();
                // With no results the previous data source stays bound, so the list keeps the old
                // results.
                if (dictSource.Count > 0)
                {
                    // The dictionary is bound through a BindingSource, so each list item is a
                    // key/value pair, shown and read through the DisplayMember and ValueMember set
                    // in MainForm_Load.
                    BindingSource bs = new BindingSource(dictSource, null);
                    lstResult.DataSource = bs;
                }
                lstResult.EndUpdate();
                lblLoading.Visible = false;
            }
            catch (Exception ex)
            {
                Log.ErrorLog("根据关键字搜索下载列表错误：" + ex.Message);
                lstResult.EndUpdate();
                lblLoading.Visible = false;
            }
        }
        #endregion

        #region 事件
        /// <summary>
        /// 解析地址
        /// </summary>
        private void btnShowList_Click(object sender, EventArgs e)
        {
            try
            {
                if (lstResult.SelectedItem == null)
                {
                    return;
                }
                else
                {
                    // The overlay goes up before the thread starts; showList hides it when it
                    // ends.
                    lblLoading.Visible = true;
                    showListThread = new Thread(showList);
                    showListThread.Start();
                }
            }
            catch (Exception ex)
            {
                lblLoading.Visible = false;
                Log.ErrorLog("解析文件列表按钮错误：" + ex.Message);
            }
        }
        
        /// <summary>
        /// 点击搜索按钮
        /// </summary>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            try
            {
                string keyWord = cboSearch.Text;
                if (keyWord == "")
                {
                    MessageBox.Show(this, "关键字不能为空！", "提示");
                    return;
                }

                // History holds at most ten distinct keywords. A new keyword at ten entries drops
                // the oldest at index 0 before being appended, so the count stays ten; a repeated
                // keyword keeps its place.
                if (!cboSearch.Items.Contains(keyWord))
                {
                    if (cboSearch.Items.Count >= 10)
                    {
                        cboSearch.Items.RemoveAt(0);
                    }

                    cboSearch.Items.Add(keyWord);
                }

                // History is written before the search starts, so it survives even if the search
                // fails.
                saveSearchHistory();                
                // The file list is cleared because its rows belong to the previous result set.
                lvFileList.Items.Clear();
                lblLoading.Visible = true;
                searchThread = new Thread(searchList);
                searchThread.Start(keyWord);
            }
            catch (Exception ex)
            {
                Log.ErrorLog("搜索按钮错误：" + ex.Message);
                lblLoading.Visible = false;
            }
        }

        /// <summary>
        /// 播放列表双击播放项目
        /// </summary>
        private void lvPlayList_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                // Any previously marked row is unmarked first, so that the double-clicked row
                // becomes the first checked row that setPlayUrl picks up.
                int index = getSelectIndex(lvPlayList);
                if (index >= 0)
                {
                    lvPlayList.Items[index].Checked = false;
                }

                ((ListView)sender).SelectedItems[0].Checked = true;
                // Playback starts from the mark, not from the selection.
                setPlayUrl();
            }
            catch (Exception ex)
            {
                Log.ErrorLog("双击播放项目错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 解析播放地址
        /// </summary>
        private void setPlayUrl()
        {
            try
            {
                // Plays the check-marked row; with no marked row nothing changes.
                int index = getSelectIndex(lvPlayList);
                if (index < 0)
                {
                    return;
                }

                ListViewItem lvi = lvPlayList.Items[index];
                // Every row is unmarked and reset to black on white; after this the chosen row is
                // the only marked and highlighted one.
                for (int i = 0; i < lvPlayList.Items.Count; i++)
                {
                    lvPlayList.Items[i].Checked = false;
                    lvPlayList.Items[i].Selected = false;
                    lvPlayList.Items[i].BackColor = Color.FromArgb(255, 255, 255);
                    lvPlayList.Items[i].ForeColor = Color.FromArgb(0, 0, 0);
                }
                
                lvi.Checked = true;
                lvi.BackColor = Color.FromArgb(0, 128, 255);
                lvi.ForeColor = Color.FromArgb(255, 128, 0);
                // Scrolls the list so the current episode stays in view.
                lvi.EnsureVisible();
                // A play row's Tag holds the address part copied from the file list, which
                // Url2Html.GetDownInfo turns into a media URL.
                string keyUrl = lvi.Tag.ToString();

                if (keyUrl.Trim() == "")
                {
                    return;
                }

                string url = Url2Html.GetDownInfo(keyUrl);
                // An empty URL leaves the row marked and highlighted but changes neither the
                // player nor the label.
                if (url != "")
                {
                    wmp.URL = url;
                    lblPlayNow.Text = "当前播放：" + lvi.Text;
                    wmp.Ctlcontrols.play();
                }
            }
            catch (Exception ex)
            {
                Log.ErrorLog("设置播放地址并播放错误：" + ex.Message);
            }
        }
        #endregion

        #region 程序托盘菜单事件
        /// <summary>
        /// 关于程序
        /// </summary>
        private void tsmiAbout_Click(object sender, EventArgs e)
        {
            // Shown modally, so the caller waits until the dialog closes; MainForm_Load relies on
            // this.
            AboutForm ab = new AboutForm();
            ab.ShowDialog();
        }

        /// <summary>
        /// 清理历史搜索
        /// </summary>
        private void tsmiClearHistory_Click(object sender, EventArgs e)
        {
            try
            {
                // The cleared list is saved at once, so the empty history is also what the next
                // start loads.
                cboSearch.Items.Clear();
                saveSearchHistory();
                cboSearch.Text = "";
                MessageBox.Show(this, "历史搜索信息清理完毕！", "提示");
            }
            catch (Exception ex)
            {
                Log.ErrorLog("清理历史搜索信息错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 打开下载文件路径
        /// </summary>
        private void tsmiOpenDownLoadFileDir_Click(object sender, EventArgs e)
        {
            // Opens the download folder from SoftConfig in Explorer; no check that the folder
            // exists is made first.
            System.Diagnostics.Process.Start("explorer.exe", SoftConfig.DownPath);
        }

        /// <summary>
        /// 退出程序
        /// </summary>
        private void tsmiExit_Click(object sender, EventArgs e)
        {
            try
            {
				// Runs through the same confirm-and-exit path as closing the window.
				MainForm_FormClosing(sender, new FormClosingEventArgs(CloseReason.None, false));
			}
			catch(Exception ex)
			{
			    Log.ErrorLog("托盘退出程序错误：" + ex.Message);
			}
        }
        #endregion

        #region 添加播放、下载列表菜单事件
        /// <summary>
        /// 全选，全否，反选，文件列表右键菜单
        /// </summary>
        private void tsmiChoose_Click(object sender, EventArgs e)
        {
            try
            {
                // The clicked item's text selects the action, so renaming a menu item changes what
                // it does.
                ToolStripMenuItem tsmi = (ToolStripMenuItem) sender;
                string strChoose = tsmi.Text;
                for (int i = 0; i < lvFileList.Items.Count; i++)
                {
                    ListViewItem lvi = lvFileList.Items[i];
                    // "全部选择" selects every row, "全部不选" clears every row, and any other text, here
                    // "反向选择", inverts each row's selection.
                    lvi.Selected = strChoose == "全部选择" || (strChoose != "全部不选" && !lvi.Selected);
                }
            }
            catch(Exception ex)
            {
                Log.ErrorLog("全选，全否，反选，文件列表右键菜单错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 添加到播放列表，文件列表右键菜单
        /// </summary>
        private void tsmiAddPlay_Click(object sender, EventArgs e)
        {
            try
            {
                // Nothing is done without a selection, so BeginUpdate is never left open on that
                // path.
                if (lvFileList.SelectedItems.Count < 1)
                {
                    return;
                }
                lvPlayList.BeginUpdate();
                for (int i = 0; i < lvFileList.SelectedItems.Count; i++)
                {
                    ListViewItem lvi = lvFileList.SelectedItems[i];
                    // Rows are de-duplicated by their display text, which SavePlayDownList uses as
                    // the key.
                    if (getListViewItemByText(lvPlayList, lvi.Text) == null)
                    {
                        ListViewItem lviPlay = new ListViewItem(lvi.Text);
                        // The file row Tag is "name|address"; the play row keeps only the address
                        // as its Tag.
                        string[] split = lvi.Tag.ToString().Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                        lviPlay.Tag = split[1];
                        lvPlayList.Items.Add(lviPlay);
                    }
                }
                lvPlayList.EndUpdate();
            }
            catch(Exception ex)
            {
                Log.ErrorLog("添加到播放列表，文件列表右键菜单错误：" + ex.Message);
                lvPlayList.EndUpdate();
            }
        }

        /// <summary>
        /// 添加到下载列表，文件列表右键菜单
        /// </summary>
        private void tsmiAddDown_Click(object sender, EventArgs e)
        {
            try
            {
                if (lvFileList.SelectedItems.Count < 1)
                {
                    return;
                }
                lvDownList.BeginUpdate();
                for (int i = 0; i < lvFileList.SelectedItems.Count; i++)
                {
                    ListViewItem lvi = lvFileList.SelectedItems[i];
                    // Duplicates are checked by display text, as for the play list, because
                    // SavePlayDownList also keys the download list by text.
                    if (getListViewItemByText(lvDownList, lvi.Text) == null)
                    {
                        ListViewItem lviDown = new ListViewItem(lvi.Text);
                        string[] split = lvi.Tag.ToString().Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                        // A download row's Tag becomes "address|name|id": the address and name are
                        // swapped compared with the file row, and a fresh 32-character code from
                        // SoftConfig identifies the row in dictDownFile.
                        lviDown.Tag = split[1] + "|" + split[0] + "|" + SoftConfig.GenerateCheckCode(32);
                        // The size, progress and state columns start as placeholders;
                        // updateDownFileState fills them once checkDownFile has started the
                        // download.
                        lviDown.SubItems.AddRange(new[] {"未知", "0%", "等待中"});
                        lvDownList.Items.Add(lviDown);
                    }
                }

                lvDownList.EndUpdate();
            }
            catch (Exception ex)
            {
                Log.ErrorLog("添加到下载列表，文件列表右键菜单错误：" + ex.Message);
                lvDownList.EndUpdate();
            }
        }

        /// <summary>
        /// 全选，全否，反选，播放列表右键菜单
        /// </summary>
        private void tsmiPlayChoose_Click(object sender, EventArgs e)
        {
            try
            {
                ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
                string strChoose = tsmi.Text;
                for (int i = 0; i < lvPlayList.Items.Count; i++)
                {
                    ListViewItem lvi = lvPlayList.Items[i];
                    // Uses the same text-driven rule as tsmiChoose_Click, applied to the play
                    // list.
                    lvi.Selected = (strChoose == "全部选择" || (strChoose != "全部不选" && !lvi.Selected));
                }

                MessageBox.Show(this, "下载列表保存完毕！", "提示");
            }
            catch (Exception ex)
            {
                Log.ErrorLog("全选，全否，反选，播放列表右键菜单错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 移除选中项，播放列表右键菜单
        /// </summary>
        private void tsmiRemove_Click(object sender, EventArgs e)
        {
            try
            {
                // Walks backwards because removing a row also removes it from SelectedItems; with
                // three selected, entries 2, 1 and 0 are taken in turn without skipping any.
                for (int i = lvPlayList.SelectedItems.Count - 1; i >= 0; i--)
                {
                    ListViewItem lvi = lvPlayList.SelectedItems[i];
                    lvPlayList.Items.Remove(lvi);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorLog("移除选中项，播放列表右键菜单错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 移除所有，播放列表右键菜单
        /// </summary>
        private void tsmiRemoveAll_Click(object sender, EventArgs e)
        {
            try
            {
                // Only the rows are removed; the player keeps the current medium.
                lvPlayList.Items.Clear();
            }
            catch (Exception ex)
            {
                Log.ErrorLog("移除所有，播放列表右键菜单错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 全选，全否，反选，下载列表右键菜单
        /// </summary>
        private void tsmiDownChoose_Click(object sender, EventArgs e)
        {
            try
            {
                ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
                string strChoose = tsmi.Text;
                for (int i = 0; i < lvDownList.Items.Count; i++)
                {
                    ListViewItem lvi = lvDownList.Items[i];
                    // Uses the same text-driven rule as tsmiChoose_Click, applied to the download
                    // list.
                    lvi.Selected = (strChoose == "全部选择" || (strChoose != "全部不选" && !lvi.Selected));
                }
            }
            catch (Exception ex)
            {
                Log.ErrorLog("全选，全否，反选，下载列表右键菜单错误：" + ex.Message);
            }
        }
        
        /// <summary>
        /// 移除选中项，下载列表右键菜单
        /// </summary>
        private void tsmiRemoveD_Click(object sender, EventArgs e)
        {
            try
            {
                // Backwards for the same reason as tsmiRemove_Click; each row also has its running
                // download cancelled by removeDownList.
                for (int i = lvDownList.SelectedItems.Count - 1; i >= 0; i--)
                {
                    ListViewItem lvi = lvDownList.SelectedItems[i];
                    removeDownList(lvi);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorLog("移除选中项，下载列表右键菜单错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 移除所有，下载列表右键菜单
        /// </summary>
        private void tsmiRemoveAllD_Click(object sender, EventArgs e)
        {
            try
            {
                // Every row goes through removeDownList, so running downloads are cancelled and
                // not only removed from view.
                for (int i = lvDownList.Items.Count - 1; i >= 0; i--)
                {
                    ListViewItem lvi = lvDownList.Items[i];
                    removeDownList(lvi);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorLog("移除所有，下载列表右键菜单错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 根据ListViewItem移除下载List
        /// </summary>
        /// <param name="lvi"></param>
        private void removeDownList(ListViewItem lvi)
        {
            // A row without a third Tag field yields an empty id, which matches no entry, so only
            // the row is removed.
            string id = getItemRandomId(lvi);
            if (dictDownFile.ContainsKey(id))
            {
                DownFile df = dictDownFile[id];
                // The download is cancelled before its entry leaves the dictionary.
                df.CancelDownFile();
                df = null;
                // checkDownFile and updateDownFileState change the dictionary on their own
                // threads, so every change takes its lock.
                lock (dictDownFile)
                {
                    dictDownFile.Remove(id);
                }
            }
            // The row goes last, so checkDownFile cannot find a row whose download was already
            // removed and start it again before removal.
            lvDownList.Items.Remove(lvi);

        }
        #endregion

        #region 保存加载播放、下载列表
        /// <summary>
        /// 保存播放下载列表
        /// </summary>
        private void SavePlayDownList()
        {
            FileStream fs = null;
            try
            {
                Dictionary<string, string> dictPlayInfo = new Dictionary<string, string>();
                Dictionary<string, string> dictDownInfo = new Dictionary<string, string>();
                // Rows are keyed by display text; tsmiAddPlay_Click and tsmiAddDown_Click keep
                // those texts unique.
                for (int i = 0; i < lvPlayList.Items.Count; i++)
                {
                    ListViewItem lvi = lvPlayList.Items[i];
                    dictPlayInfo.Add(lvi.Text, lvi.Tag.ToString());
                }
                for (int i = 0; i < lvDownList.Items.Count; i++)
                {
                    ListViewItem lvi = lvDownList.Items[i];
                    dictDownInfo.Add(lvi.Text, lvi.Tag.ToString());
                }

                // The marked row's index is saved so that loading can mark and start the same
                // episode again.
                int index = getSelectIndex(lvPlayList);
                // FileMode.Create truncates an existing file, so each save replaces the previous
                // one.
                fs = new FileStream(SoftConfig.PlayDownListFilePath, FileMode.Create);
                BinaryFormatter formatter = new BinaryFormatter();
                // The progress slider value, in seconds, is saved as the last play position.
                formatter.Serialize(fs, new PlayDownList(dictPlayInfo, dictDownInfo, index, tbProgress.Value));
                fs.Close();
            }
            catch (Exception ex)
            {
                Log.ErrorLog("保存播放下载列表错误：" + ex.Message);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// 加载播放下载列表
        /// </summary>
        private void loadPlayDownList()
        {
            Dictionary<string, string> playList = new Dictionary<string, string>();
            Dictionary<string, string> downList = new Dictionary<string, string>();
            int index = -1;
            FileStream fs = null;
            try
            {
                // OpenOrCreate makes an empty file on first run; deserializing it throws, the
                // error is logged and both lists start empty.
                fs = new FileStream(SoftConfig.PlayDownListFilePath, FileMode.OpenOrCreate);
                BinaryFormatter formatter = new BinaryFormatter();
                PlayDownList pdl = (PlayDownList)formatter.Deserialize(fs);
                fs.Close();
                playList = pdl.PlayList;
                downList = pdl.DownList;
                lvPlayList.Items.Clear();
                lvPlayList.BeginUpdate();
                foreach (string key in playList.Keys)
                {
                    ListViewItem lvi = new ListViewItem(key);
                    lvi.Tag = playList[key];
                    lvPlayList.Items.Add(lvi);
                }
                lvPlayList.EndUpdate();

                lvDownList.Items.Clear();
                lvDownList.BeginUpdate();
                foreach (string key in downList.Keys)
                {
                    ListViewItem lvi = new ListViewItem(key);
                    lvi.Tag = downList[key];
                    // Restored download rows show "未知" as their state until updateDownFileState
                    // writes fresh values; their Tags still carry the id, so checkDownFile treats
                    // them as queued.
                    lvi.SubItems.AddRange(new[] { "未知", "0%", "未知" });
                    lvDownList.Items.Add(lvi);
                }
                lvDownList.EndUpdate();

                // A saved index of -1 means no row was marked, so nothing starts playing.
                index = pdl.LastPlayIndex;
                if (index >= 0)
                {
                    lvPlayList.Items[index].Checked = true;
                    // Playback of the restored episode starts during loading.
                    setPlayUrl();
                }
                // Only the slider value is restored here; the player is not seeked to it.
                tbProgress.Value = pdl.LastPlayProcess;
            }
            catch (Exception ex)
            {
                Log.ErrorLog("加载播放、下载列表错误：" + ex.Message);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// 加载(缓存)播放下载列表
        /// </summary>
        private void LoadPlayDownList()
        {
            FileStream fs = null;
            try
            {
                // Does the same restore as loadPlayDownList, and additionally ends both list
                // updates in its catch path.
                fs = new FileStream(SoftConfig.PlayDownListFilePath, FileMode.OpenOrCreate);
                BinaryFormatter formatter = new BinaryFormatter();
                PlayDownList pdl = (PlayDownList)formatter.Deserialize(fs);
                fs.Close();
                Dictionary<string, string> playList = pdl.PlayList;
                Dictionary<string, string> downList = pdl.DownList;
                lvPlayList.Items.Clear();
                lvPlayList.BeginUpdate();
                foreach (string key in playList.Keys)
                {
                    ListViewItem lvi = new ListViewItem(key);
                    lvi.Tag = playList[key];
                    lvPlayList.Items.Add(lvi);
                }
                lvPlayList.EndUpdate();

                lvDownList.Items.Clear();
                lvDownList.BeginUpdate();
                foreach (string key in downList.Keys)
                {
                    ListViewItem lvi = new ListViewItem(key);
                    lvi.Tag = downList[key];
                    lvi.SubItems.AddRange(new[] { "未知", "0%", "未知" });
                    lvDownList.Items.Add(lvi);
                }
                lvDownList.EndUpdate();

                int index = pdl.LastPlayIndex;
                if (index >= 0)
                {
                    lvPlayList.Items[index].Checked = true;
                    setPlayUrl();
                }
                tbProgress.Value = pdl.LastPlayProcess;
            }
            catch (Exception ex)
            {
                Log.ErrorLog("加载播放下载列表错误：" + ex.Message);
                lvPlayList.EndUpdate();
                lvDownList.EndUpdate();
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
        #endregion

        #region 保存加载搜索历史
        /// <summary>
        /// 保存搜索历史
        /// </summary>
        private void saveSearchHistory()
        {
            FileStream fs = null;
            try
            {
                // Items are saved in combo-box order, so the oldest keyword stays first and
                // btnSearch_Click's RemoveAt(0) keeps dropping the oldest.
                List<string> searchList = new List<string>();
                for (int i = 0; i < cboSearch.Items.Count; i++)
                {
                    searchList.Add(cboSearch.Items[i].ToString());
                }
                // Create overwrites the previous history file entirely.
                fs = new FileStream(SoftConfig.SearchHistoryFilePath, FileMode.Create);
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(fs, new SearchHistory(searchList));
                fs.Close();
            }
            catch (Exception ex)
            {
                Log.ErrorLog("保存搜索历史错误：" + ex.Message);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// 加载搜索历史
        /// </summary>
        private void loadSearchHistory()
        {
            FileStream fs = null;
            try
            {
                // OpenOrCreate makes an empty file on first run; the failed deserialize is logged
                // and the combo box stays empty.
                fs = new FileStream(SoftConfig.SearchHistoryFilePath, FileMode.OpenOrCreate);
                BinaryFormatter formatter = new BinaryFormatter();
                SearchHistory sh = (SearchHistory)formatter.Deserialize(fs);
                fs.Close();
                List<string> searchList = sh.SearchHistoryList;
                // The list is cleared first, so loading replaces the items rather than adding to
                // them.
                cboSearch.Items.Clear();
                cboSearch.BeginUpdate();
                for (int i = 0; i < searchList.Count; i++)
                {
                    cboSearch.Items.Add(searchList[i]);
                }
                cboSearch.EndUpdate();
            }
            catch (Exception ex)
            {
                Log.ErrorLog("加载搜索历史错误：" + ex.Message);
                cboSearch.EndUpdate();
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
        #endregion

        #region 下载文件管理
        /// <summary>
        /// 更新正在下载的文件的状态
        /// </summary>
        private void updateDownFileState()
        {       
            // Each pass takes about 450 ms; the loop ends only through the shutdown branch below.
            while (true)
            {
                try
                {                    
                    if (dictDownFile.Count > 0)
                    {
                        // The key snapshot is sized by the spinner's Maximum of 10; checkDownFile
                        // adds entries only while the count is below the spinner value, so the
                        // dictionary stays within that size.
                        int maxCount = (int)numDownloadCount.Maximum;
                        string[] keys = new string[maxCount];
                        dictDownFile.Keys.CopyTo(keys, 0);
                        for(int i = 0; i < maxCount; i ++)
                        {
                            string id = keys[i];
                            // Slots past the dictionary count are unused; with three entries,
                            // keys[0] to keys[2] are handled and i = 3 stops the loop.
                            if (i >= dictDownFile.Keys.Count || id == "")
                            {
                                break;
                            }

                            DownFile df = dictDownFile[id];
                            // A download whose row has already been removed is skipped.
                            ListViewItem lvi = getListViewItemByRandomId(id);
                            if (lvi != null)
                            {
                                if (df.Finish)
                                {
                                    df = null;
                                    // The row goes first, so checkDownFile never sees it without its
                                    // download and starts it again.
                                    lvDownList.Items.Remove(lvi);
                                    // The entry is removed under the dictionary's lock, like every
                                    // other change to it.
                                    lock (dictDownFile)
                                    {
                                        dictDownFile.Remove(id);
                                    }
                                    string strFile = SoftConfig.DownLoadCompleteFilePath;
                                    // The completion sound plays only if its file exists and the
                                    // option is checked; a separate player is used so the episode
                                    // in wmp keeps playing.
                                    if (File.Exists(strFile) && chkPlayWmv.Checked)
                                    {
                                        WindowsMediaPlayer player = new WindowsMediaPlayerClass();
                                        player.settings.volume = 100;
                                        player.URL = strFile;
                                        player.controls.play();
                                    }
                                }
                                else
                                {
                                    // Bytes become whole kilobytes by integer division: 1,536,000
                                    // bytes shows as "1500 KB".
                                    lvi.SubItems[1].Text = (df.TotalBytes/1024).ToString() + " KB";
                                    lvi.SubItems[2].Text = df.DownProgress.ToString() + "%";
                                    lvi.SubItems[3].Text = "下载中";
                                    // A pass with no new bytes counts one more stalled tick.
                                    if (df.DownBytes <= df.PreDownloadBytes)
                                    {
                                        df.NoDownloadChangeTime += 1;
                                    }

                                    // Past SoftConfig's stall limit, counted in ticks of about 450
                                    // ms, the download is restarted through ReDownFile.
                                    if (df.NoDownloadChangeTime > SoftConfig.DownLoadOverTime)
                                    {
                                        df.ReDownFile();
                                    }
                                    else
                                    {
                                        // The byte count is remembered only while under the limit,
                                        // for the next pass's comparison.
                                        df.PreDownloadBytes = df.DownBytes;
                                    }
                                    
                                    
                                }
                            }
                        }
                        
                    }
                    else
                    {
                        // With automatic shutdown checked, the loop ends whenever the dictionary
                        // is empty.
                        if (chkShutDown.Checked)
                        {
                            break;
                        }
                    }

                    Thread.Sleep(450);
                }
                catch (Exception ex)
                {
                    Log.ErrorLog("检查正在下载的文件状态错误：" + ex.Message);
                    cboSearch.EndUpdate();
                }
            }
            // The shutdown request is made first; the flag then lets MainForm_FormClosing close
            // without asking.
            ShutDown.DoExitWin(1);
            isShutDown = true;
        }

        /// <summary>
        /// 检查当前正在下载的文件数量
        /// </summary>
        private void checkDownFile()
        {
            while (true)
            {
                try
                {
                    // A new download starts only while fewer are running than the spinner allows.
                    if (lvDownList.Items.Count >= 1 && dictDownFile.Count < numDownloadCount.Value)
                    {
                        for(int i=0;i<lvDownList.Items.Count;i++)
                        {
                            ListViewItem lvi = lvDownList.Items[i];
                            string[] split = lvi.Tag.ToString().Split(new[] {"|"}, StringSplitOptions.RemoveEmptyEntries);
                            // The id in the Tag's third field ties the row to its dictionary
                            // entry, so rows that already have a DownFile are passed over.
                            if (!dictDownFile.ContainsKey(split[2]))
                            {
                                // The DownFile gets the address, a target path of the download
                                // folder plus "/" plus the book name, the row title and the id.
                                DownFile df = new DownFile(split[0],SoftConfig.DownPath + "/" +  split[1],lvi.Text,split[2]);
                                lock (dictDownFile)
                                {
                                    dictDownFile.Add(split[2],df);
                                }
                                // At most one download starts per pass; with a limit of 3 and five
                                // queued rows, three are running after three passes, about 1.5 s,
                                // and the rest wait for a finished entry to be removed.
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A row removed by another thread during the pass ends only this pass.
                    Log.ErrorLog("检查正在下载的文件数量错误：" + ex.Message);
                }
                // The sleep sits outside the try, so a failed pass still waits before retrying.
                Thread.Sleep(500);
            }
        }
        #endregion

        #region 其他辅助方法
        /// <summary>
        /// 获取列表项的随机ID
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private string getItemRandomId(ListViewItem item)
        {
            // Empty pieces are dropped by the split, so an empty field moves the later ones
            // forward.
            string[] itemTag = item.Tag.ToString().Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            // Play rows and malformed tags have fewer than three fields; the empty string they
            // return matches no dictionary key.
            if (itemTag.Length < 3)
            {
                return "";
            }

            return itemTag[2];
        }

        /// <summary>
        /// 根据listviewItem的随机ID获取listviewItem
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private ListViewItem getListViewItemByRandomId(string id)
        {
            // Linear scan of the download rows; null when no row carries the id, for example after
            // removeDownList took the row away.
            foreach(ListViewItem lvi in lvDownList.Items)
            {
                string lviID = getItemRandomId(lvi);
                if (lviID == id)
                {
                   
                    return lvi;
                }
            }

            return null;
        }

        /// <summary>
        /// 根据关键字获取listview中的item
        /// </summary>
        private ListViewItem getListViewItemByText(ListView lv, string key)
        {
            // Returns the first row whose text matches exactly, or null; the add handlers use this
            // to keep row texts unique.
            try
            {
                for (int i = 0; i < lv.Items.Count; i++)
                {
                    ListViewItem lvItem = lv.Items[i];
                    if (key == lvItem.Text)
                    {
                        return lvItem;
                    }
                }
            }
            catch(Exception ex)
            {
                Log.ErrorLog("根据关键字获取listview中的item错误：" + ex.Message);
                return null;
            }

            return null;
        }

        /// <summary>
        /// 设置控件状态
        /// </summary>
        private void SetControlsState(int state)
        {
            try
            {
                // The cases follow the numeric player states: 1 stopped, 2 paused, 3 playing;
                // every other state disables all controls.
                switch (state)
                {
                    case 1:
                    btnPlay.Enabled = true;
                    btnPlay.Text = "播放";
                    btnStop.Enabled = false;
                    tbVolume.Enabled = true;
                    tbProgress.Enabled = true;
                    tsmiPlay.Enabled = true;
                    tsmiPlay.Text = "播放";
                    // Previous is enabled only when the marked row has a row before it, next only
                    // when it has one after it; with no marked row, getSelectIndex returns -1, so
                    // previous is off and next is on whenever the list has items.
                    btnPre.Enabled = getSelectIndex(lvPlayList) > 0;
                    btnNext.Enabled = getSelectIndex(lvPlayList) < (lvPlayList.Items.Count - 1);
                    tsmiPre.Enabled = getSelectIndex(lvPlayList) > 0;
                    tsmiNext.Enabled = getSelectIndex(lvPlayList) < (lvPlayList.Items.Count - 1);
                    break;
                    case 2:
                    btnPlay.Enabled = true;
                    btnPlay.Text = "播放";
                    btnStop.Enabled = true;
                    tbVolume.Enabled = true;
                    tbProgress.Enabled = true;
                    tsmiPlay.Enabled = true;
                    tsmiPlay.Text = "播放";
                    btnPre.Enabled = getSelectIndex(lvPlayList) > 0;
                    btnNext.Enabled = getSelectIndex(lvPlayList) < (lvPlayList.Items.Count - 1);
                    tsmiPre.Enabled = getSelectIndex(lvPlayList) > 0;
                    tsmiNext.Enabled = getSelectIndex(lvPlayList) < (lvPlayList.Items.Count - 1);
                    break;
                    case 3:
                    btnPlay.Enabled = true;
                    btnPlay.Text = "暂停";
                    btnStop.Enabled = true;
                    tbVolume.Enabled = true;
                    tbProgress.Enabled = true;
                    tsmiPlay.Text = "暂停";
                    btnPre.Enabled = getSelectIndex(lvPlayList) > 0;
                    btnNext.Enabled = getSelectIndex(lvPlayList) < (lvPlayList.Items.Count - 1);
                    tsmiPre.Enabled = getSelectIndex(lvPlayList) > 0;
                    tsmiNext.Enabled = getSelectIndex(lvPlayList) < (lvPlayList.Items.Count - 1);
                    break;
                    default:
                    btnPlay.Enabled = false;
                    btnStop.Enabled = false;
                    btnNext.Enabled = false;
                    btnPre.Enabled = false;
                    tbVolume.Enabled = false;
                    tbProgress.Enabled = false;
                    break;
                }

                // The tray menu copies the buttons after the switch, so it matches them in every
                // state, including the default one.
                tsmiPlay.Enabled = btnPlay.Enabled;
                tsmiPlay.Text = btnPlay.Text;
                tsmiStop.Enabled = btnStop.Enabled;
                tsmiPre.Enabled = btnPre.Enabled;
                tsmiNext.Enabled = btnNext.Enabled;
            }
            catch (Exception ex)
            {
                Log.ErrorLog("设置控件状态错误：" + ex.Message);
            }
        }
        #endregion
    }
}
