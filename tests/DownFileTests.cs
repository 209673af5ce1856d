/*
 * xUnit tests that drive MainForm's download queue against a local site started by Site, queuing
 * episodes through the same menu handlers a user clicks. The tests then pump messages until rows
 * leave the list, files appear, or the DownFile objects in the form's dictDownFile reach a given
 * state. They check the names, folder and sizes of the downloaded files, the limit on concurrent
 * downloads, cancellation without leftover files, the restart of stalled downloads, a single
 * shutdown call after the last download, and opening the download folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PlayInternetAudiobook.Tests
{
    public class DownFileTests
    {
        /// <summary>Queues the episodes of the first search result through the file list's menu.</summary>
        private static ListView Queue(App app, string keyWord)
        {
            // Passes the tsmiAllTrue item as sender, so tsmiChoose_Click runs as if that item had
            // been clicked, and then queues the result with tsmiAddDown_Click.
            SiteTests.ShowList(app, keyWord);
            app.Click("tsmiChoose_Click", app.Get<ToolStripMenuItem>("tsmiAllTrue"));
            app.Click("tsmiAddDown_Click");
            return app.Get<ListView>("lvDownList");
        }

        private static string[] Row(ListViewItem row)
        {
            // Collects the texts of every column of a row, the first included, so that a whole row
            // can be compared at once.
            return row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
        }

        [Fact]
        public void QueuedEpisodesDownloadIntoTheBookFolderAndTheSoundPlays()
        {
            App.Run(() =>
            {
                TextWriter console = Console.Out;
                StringWriter output = new StringWriter();
                using (new Site())
                using (App app = new App())
                {
                    Console.SetOut(output);
                    try
                    {
                        ListView down = Queue(app, "山海");
                        // Queuing the same episodes a second time still leaves three rows, so
                        // adding does not duplicate them.
                        app.Click("tsmiAddDown_Click");
                        Assert.Equal(3, down.Items.Count);
                        // A fresh row reads 未知, 0% and 等待中 after its title, before any download
                        // has reported.
                        Assert.Equal(new[] { "山海奇谈-第001集", "未知", "0%", "等待中" }, Row(down.Items[0]));

                        // Rows leave the list as their downloads finish, and the wait is capped at
                        // 20 seconds.
                        Assert.True(App.WaitFor(() => down.Items.Count == 0, 20));
                        // A finished row leaves with its download: none is started again.
                        App.WaitFor(() => false, 1);
                        Assert.Empty(app.Get<Dictionary<string, DownFile>>("dictDownFile"));
                        string folder = Path.Combine(SoftConfig.DownPath, "山海奇谈");
                        // Each file is saved in DownPath under a folder named after the book and
                        // is named after its row text plus the extension of the file address; each
                        // size must match exactly, so no file is truncated or appended to.
                        Assert.Equal(48000, new FileInfo(Path.Combine(folder, "山海奇谈-第001集.mp3")).Length);
                        Assert.Equal(64000, new FileInfo(Path.Combine(folder, "山海奇谈-第002集.mp3")).Length);
                        Assert.Equal(40000, new FileInfo(Path.Combine(folder, "山海奇谈-第003集.mp3")).Length);
                        // The player writes 播放： and the path to the console, so this shows the
                        // form asked it to play DownLoadCompleteFilePath.
                        Assert.Contains("播放：" + SoftConfig.DownLoadCompleteFilePath, output.ToString());
                    }
                    finally
                    {
                        // The console is restored even when an assertion fails, so later tests
                        // write to the real output.
                        Console.SetOut(console);
                    }
                }
            });
        }

        [Fact]
        public void DownloadsRunUpToTheLimitAndRemovingCancelsThemWithoutPartialFiles()
        {
            App.Run(() =>
            {
                using (new Site(rate: 16000))
                using (App app = new App())
                {
                    // The limit is set to two before queuing, so the third episode has to wait.
                    app.Get<NumericUpDown>("numDownloadCount").Value = 2;
                    ListView down = Queue(app, "山海");
                    Dictionary<string, DownFile> running = app.Get<Dictionary<string, DownFile>>("dictDownFile");
                    int most = 0;
                    // Samples the running count for two seconds and keeps its peak, which must be
                    // exactly the limit.
                    App.WaitFor(() => { most = Math.Max(most, running.Count); return false; }, 2);
                    Assert.Equal(2, most);
                    Assert.Equal("下载中", down.Items[1].SubItems[3].Text);
                    Assert.Equal("等待中", down.Items[2].SubItems[3].Text);
                    // Every running download has received bytes but is not finished, so the
                    // removals below cancel downloads in progress.
                    Assert.True(running.Values.All(df => df.DownBytes > 0 && !df.Finish));

                    down.Items[0].Selected = true;
                    // Removing the selected first row keeps the other rows in their order.
                    app.Click("tsmiRemoveD_Click");
                    Assert.Equal(new[] { "山海奇谈-第002集", "山海奇谈-第003集" }, down.Items.Cast<ListViewItem>().Select(i => i.Text));
                    app.Click("tsmiRemoveAllD_Click");
                    Assert.Empty(down.Items);
                    Assert.Empty(running);
                    // No file, partial or complete, may remain anywhere under DownPath, although
                    // empty folders may.
                    Assert.Empty(Directory.GetFiles(SoftConfig.DownPath, "*", SearchOption.AllDirectories));
                }
            });
        }

        [Fact]
        public void AGrowingDownloadIsNotRestartedAndABrokenOneIsRestartedAndFinishes()
        {
            App.Run(() =>
            {
                // Lowered for this test only and set back in finally, because SoftConfig is static
                // and later tests share it.
                SoftConfig.DownLoadOverTime = 3;
                try
                {
                    using (Site site = new Site(rate: 16000))
                    using (App app = new App())
                    {
                        ListView down = Queue(app, "苏远");
                        Dictionary<string, DownFile> running = app.Get<Dictionary<string, DownFile>>("dictDownFile");
                        Assert.True(App.WaitFor(() => running.Count == 2));
                        DownFile big = running.Values.First(), small = running.Values.Last();

                        // Over three seconds the 1 MB episode keeps growing: no stalled pass is counted.
                        App.WaitFor(() => false, 3);
                        Assert.Equal(0, big.NoDownloadChangeTime);
                        Assert.True(big.DownBytes > 40000);

                        // Killing the site halts the downloads, and the small download must be
                        // counted as stalled at least once before the site returns.
                        site.Stop();
                        Assert.True(App.WaitFor(() => small.NoDownloadChangeTime > 0));
                        // The site restarts on the same Port, so the restarted download can
                        // finish; its file must reach the full 96000 bytes while one row remains.
                        site.Start();
                        string file = Path.Combine(SoftConfig.DownPath, "江湖夜雨", "江湖夜雨-第002集.mp3");
                        Assert.True(App.WaitFor(() => down.Items.Count == 1 && File.Exists(file), 30));
                        Assert.Equal(96000, new FileInfo(file).Length);
                        // Cancels the remaining download before the form and the site are
                        // disposed.
                        app.Click("tsmiRemoveAllD_Click");
                    }
                }
                finally
                {
                    // Restores the value that the other tests run with.
                    SoftConfig.DownLoadOverTime = 60;
                }
            });
        }

        [Fact]
        public void ShutDownRunsOnceWhenTheLastDownloadIsDone()
        {
            App.Run(() =>
            {
                using (Recorder recorder = new Recorder())
                using (new Site(rate: 16000))
                using (App app = new App())
                {
                    ListView down = Queue(app, "星河");
                    // Removes the middle row directly from the ListView rather than through a
                    // handler, which leaves two episodes to download.
                    down.Items[1].Remove();
                    Assert.True(App.WaitFor(() => app.Get<Dictionary<string, DownFile>>("dictDownFile").Count == 2));
                    // Set only after both downloads have started, and no shutdown.exe call may
                    // have been recorded yet.
                    app.Get<CheckBox>("chkShutDown").Checked = true;
                    Assert.Null(recorder.Calls("shutdown.exe"));
                    Assert.True(App.WaitFor(() => down.Items.Count == 0, 15));
                    Assert.True(App.WaitFor(() => recorder.Calls("shutdown.exe") != null));
                    // The Recorder appends one line per call, so after one more second an exact
                    // "-s -t 0" shows a single shutdown call with flag 1.
                    App.WaitFor(() => false, 1);
                    Assert.Equal("-s -t 0", recorder.Calls("shutdown.exe"));
                    // Once shut down, closing ends the program without asking.
                    app.Form.Close();
                    // Dialogs holds only the About dialog answered at start.
                    Assert.Empty(App.Dialogs.Skip(1));
                    // The form's checkPlayStateThread must end within five seconds of closing.
                    Assert.True(app.Get<System.Threading.Thread>("checkPlayStateThread").Join(5000));
                }
            });
        }

        [Fact]
        public void OpenDownloadFolderRunsExplorerOnIt()
        {
            App.Run(() =>
            {
                using (Recorder recorder = new Recorder())
                using (App app = new App(false))
                {
                    // App(false) neither shows the form nor answers the About dialog, and
                    // explorer.exe must receive exactly DownPath as its arguments.
                    app.Click("tsmiOpenDownLoadFileDir_Click");
                    Assert.True(App.WaitFor(() => recorder.Calls("explorer.exe") == SoftConfig.DownPath));
                }
            });
        }
    }
}
