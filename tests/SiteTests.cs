/*
 * Exercises the player's main window end to end: searching and the search history, the episode
 * list and its selection menu, the play list and playback controls, saving and reloading across a
 * restart, the update check, exiting from the tray menu, and download-address parsing. Each test
 * runs its body through App.Run and opens the window as an App, mostly inside a Site scope.
 * Handlers are invoked by name through app.Click or app.Call, and controls are fetched by name
 * with app.Get. Work that finishes later is awaited with App.WaitFor, whose result is asserted
 * true. Restart tests keep app.Dir and open a second App on that directory to check what was
 * saved.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AxWMPLib;
using Xunit;

namespace PlayInternetAudiobook.Tests
{
    public class SiteTests
    {
        /// <summary>Searches the keyword and opens the first result's episode list.</summary>
        internal static ListView ShowList(App app, string keyWord)
        {
            ListBox lst = app.Get<ListBox>("lstResult");
            app.Get<ComboBox>("cboSearch").Text = keyWord;
            app.Click("btnSearch_Click");
            // Both conditions are needed before selecting: a non-empty list alone could still be
            // mid-load while the loading label shows.
            Assert.True(App.WaitFor(() => lst.Items.Count > 0 && !app.Get<Label>("lblLoading").Visible));
            lst.SelectedIndex = 0;
            app.Click("btnShowList_Click");
            ListView files = app.Get<ListView>("lvFileList");
            Assert.True(App.WaitFor(() => files.Items.Count > 0));
            return files;
        }

        /// <summary>Puts the episodes of the first result into the play list through the file list's menu.</summary>
        internal static ListView FillPlayList(App app, string keyWord)
        {
            ShowList(app, keyWord);
            // The all-true entry selects every episode first, so the add command copies the whole
            // list.
            app.Click("tsmiChoose_Click", app.Get<ToolStripMenuItem>("tsmiAllTrue"));
            app.Click("tsmiAddPlay_Click");
            return app.Get<ListView>("lvPlayList");
        }

        /// <summary>
        /// Clearing the selection first leaves only the target row selected, so the double-click
        /// handler acts on that row alone.
        /// </summary>
        private static void DoubleClick(App app, ListView list, int index)
        {
            list.SelectedItems.Clear();
            list.Items[index].Selected = true;
            app.Click("lvPlayList_DoubleClick", list);
        }

        private static string[] Texts(ListView list)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        [Fact]
        public void SearchListsTheBooksAndTheKeywordComesBackAfterARestart()
        {
            App.Run(() =>
            {
                using (new Site())
                {
                    string dir;
                    using (App app = new App())
                    {
                        // The directory is kept so the second App can read what the first one
                        // stored there.
                        dir = app.Dir;
                        ListBox lst = app.Get<ListBox>("lstResult");
                        app.Get<ComboBox>("cboSearch").Text = "林默";
                        app.Click("btnSearch_Click");
                        Assert.True(App.WaitFor(() => lst.Items.Count == 2));
                        // Each result is a key/value pair: the key is the shown text and the value
                        // is the book page address, and the first result is selected.
                        Assert.Equal(new[] { "山海奇谈／林默／老陈", "星河旧事／林默／晓雯" },
                            lst.Items.Cast<KeyValuePair<string, string>>().Select(p => p.Key));
                        Assert.Equal("http://www.ysts8.com/Yshtml/Ys101.html", lst.SelectedValue);
                    }
                    using (App again = new App(false, dir))
                    {
                        // History is loaded by calling loadSearchHistory explicitly, and it holds
                        // the single keyword searched before the restart.
                        again.Call("loadSearchHistory");
                        Assert.Equal(new object[] { "林默" }, again.Get<ComboBox>("cboSearch").Items.Cast<object>());
                    }
                }
            });
        }

        [Fact]
        public void SearchHistoryRejectsAnEmptyKeywordKeepsTenAndCanBeCleared()
        {
            App.Run(() =>
            {
                using (App app = new App(false))
                {
                    ComboBox cbo = app.Get<ComboBox>("cboSearch");
                    // The OK answer is set before the click that raises the empty-keyword message,
                    // and nothing is added to the history.
                    App.Answer("OK");
                    cbo.Text = "";
                    app.Click("btnSearch_Click");
                    Assert.Equal(new[] { "关键字不能为空！" }, App.Dialogs);
                    Assert.Empty(cbo.Items);

                    // Eleven keywords, k0 to k10, go in. With room for ten, k0 is dropped, and
                    // searching k10 again adds no second row, leaving k1 to k10 in that order.
                    for (int i = 0; i <= 10; i++)
                    {
                        cbo.Text = "k" + i;
                        app.Click("btnSearch_Click");
                    }
                    cbo.Text = "k10";
                    app.Click("btnSearch_Click");
                    Assert.Equal(Enumerable.Range(1, 10).Select(i => "k" + i), cbo.Items.Cast<string>());

                    App.Answer("OK");
                    // Clearing empties both the box and the stored history, so reloading
                    // afterwards still gives nothing.
                    app.Click("tsmiClearHistory_Click");
                    Assert.Equal("历史搜索信息清理完毕！", App.Dialogs.Last());
                    Assert.Empty(cbo.Items);
                    app.Call("loadSearchHistory");
                    Assert.Empty(cbo.Items);
                }
            });
        }

        [Fact]
        public void EpisodeListAndItsMenuFillThePlayList()
        {
            App.Run(() =>
            {
                using (new Site())
                using (App app = new App())
                {
                    ListView files = ShowList(app, "山海");
                    Assert.Equal(new[] { "山海奇谈-第001集", "山海奇谈-第002集", "山海奇谈-第003集" }, Texts(files));
                    // A file-list row's Tag joins the book name and the episode page address with
                    // a bar.
                    Assert.Equal("山海奇谈|http://www.ysts8.com/play_101_1.html", files.Items[0].Tag);

                    app.Click("tsmiChoose_Click", app.Get<ToolStripMenuItem>("tsmiAllTrue"));
                    Assert.Equal(3, files.SelectedItems.Count);
                    app.Click("tsmiChoose_Click", app.Get<ToolStripMenuItem>("tsmiAllFalse"));
                    Assert.Empty(files.SelectedItems);
                    // With only row 0 selected, reversing the selection leaves rows 1 and 2.
                    files.Items[0].Selected = true;
                    app.Click("tsmiChoose_Click", app.Get<ToolStripMenuItem>("tsmiReversion"));
                    Assert.Equal(new[] { 1, 2 }, files.SelectedIndices.Cast<int>());

                    app.Click("tsmiAddPlay_Click");
                    ListView play = app.Get<ListView>("lvPlayList");
                    Assert.Equal(new[] { "山海奇谈-第002集", "山海奇谈-第003集" }, Texts(play));
                    // In the play list the Tag holds only the page address, without the book name.
                    Assert.Equal("http://www.ysts8.com/play_101_2.html", play.Items[0].Tag);
                }
            });
        }

        [Fact]
        public void DoubleClickPlaysAndTheNextEpisodeFollowsAndTheControlsWork()
        {
            App.Run(() =>
            {
                using (new Site())
                using (App app = new App())
                {
                    ListView play = FillPlayList(app, "星河");
                    AxWindowsMediaPlayer wmp = app.Get<AxWindowsMediaPlayer>("wmp");
                    Label now = app.Get<Label>("lblPlayNow");
                    Button btnPlay = app.Get<Button>("btnPlay");

                    DoubleClick(app, play, 0);
                    // StartsWith is used because the address ends in a query part whose numbers
                    // vary from call to call.
                    Assert.StartsWith("http://www.ysts8.com/mp3/103/1.mp3?", wmp.URL);
                    Assert.Equal("当前播放：星河旧事-上部", now.Text);
                    // Playback state and progress change after the click returns, so they are
                    // polled rather than read at once.
                    Assert.True(App.WaitFor(() => app.Get<Label>("lblPlayState").Text == "播放状态：播放" && app.Get<ProgressBar>("pbPlay").Value > 0));
                    Assert.True(App.WaitFor(() => app.Get<ProgressBar>("pbDown").Value == 100));
                    // 上部 lasts two seconds; at its end 下部 starts by itself.
                    Assert.True(App.WaitFor(() => now.Text == "当前播放：星河旧事-下部" && btnPlay.Text == "暂停"));
                    // The row of the episode now playing is checked.
                    Assert.True(play.Items[1].Checked);

                    app.Click("btnPlay_Click");
                    Assert.True(App.WaitFor(() => btnPlay.Text == "播放" && app.Get<Label>("lblPlayState").Text == "播放状态：暂停"));
                    TrackBar progress = app.Get<TrackBar>("tbProgress");
                    progress.Value = 7;
                    app.Click("tbProgress_Scroll");
                    // The third argument is decimal precision, so the position must equal 7 when
                    // both are rounded to one place.
                    Assert.Equal(7, wmp.Ctlcontrols.currentPosition, 1);
                    // The position label uses minutes and seconds, so 7 seconds reads 00:07.
                    Assert.True(App.WaitFor(() => app.Get<Label>("lblPositionNow").Text == "00:07"));
                    app.Get<TrackBar>("tbVolume").Value = 30;
                    Assert.True(App.WaitFor(() => wmp.settings.volume == 30));
                    // This click resumes from the pause at 158.
                    app.Click("btnPlay_Click");
                    Assert.Equal(3, wmp.playState);
                    app.Click("btnStop_Click");
                    Assert.True(App.WaitFor(() => app.Get<Label>("lblPlayState").Text == "播放状态：停止"));
                    // Stopping also resets the position to zero.
                    Assert.Equal(0, wmp.Ctlcontrols.currentPosition);

                    // Next moves from 下部 to 尾声, and Previous goes back to 下部 and leaves the player
                    // in the same state as after resuming.
                    app.Click("btnNext_Click");
                    Assert.Equal("当前播放：星河旧事-尾声", now.Text);
                    app.Click("btnPre_Click");
                    Assert.Equal("当前播放：星河旧事-下部", now.Text);
                    Assert.Equal(3, wmp.playState);
                }
            });
        }

        [Fact]
        public void PlayListMenuAndTheListsComeBackAfterARestart()
        {
            App.Run(() =>
            {
                using (new Site())
                {
                    string dir;
                    using (App app = new App())
                    {
                        dir = app.Dir;
                        ListView play = FillPlayList(app, "山海");
                        // Adding the same episodes again keeps one row each, so the lists can be saved.
                        app.Click("tsmiAddPlay_Click");
                        Assert.Equal(3, play.Items.Count);
                        // An OK answer is set before each choose command on the play list.
                        App.Answer("OK");
                        app.Click("tsmiPlayChoose_Click", app.Get<ToolStripMenuItem>("tsmiChooseAll"));
                        Assert.Equal(3, play.SelectedItems.Count);
                        App.Answer("OK");
                        app.Click("tsmiPlayChoose_Click", app.Get<ToolStripMenuItem>("tsmiChooseZero"));
                        Assert.Empty(play.SelectedItems);
                        // Rows 0 and 1 are selected, so inverting leaves only row 2, and removing
                        // deletes the third episode.
                        play.Items[0].Selected = true;
                        play.Items[1].Selected = true;
                        App.Answer("OK");
                        app.Click("tsmiPlayChoose_Click", app.Get<ToolStripMenuItem>("tsmiChooseBack"));
                        Assert.Equal(new[] { 2 }, play.SelectedIndices.Cast<int>());
                        app.Click("tsmiRemove_Click");
                        Assert.Equal(new[] { "山海奇谈-第001集", "山海奇谈-第002集" }, Texts(play));

                        // Playing row 1 should leave it checked, and the player's address should
                        // point at episode 2 after the restart.
                        DoubleClick(app, play, 1);
                        // The play loop saves the lists every second.
                        App.WaitFor(() => false, 2);
                    }
                    using (App again = new App(false, dir))
                    {
                        // Lists are not loaded on their own here and are read by calling
                        // loadPlayDownList.
                        again.Call("loadPlayDownList");
                        ListView play = again.Get<ListView>("lvPlayList");
                        Assert.Equal(new[] { "山海奇谈-第001集", "山海奇谈-第002集" }, Texts(play));
                        Assert.True(play.Items[1].Checked);
                        Assert.StartsWith("http://www.ysts8.com/mp3/101/2.mp3?", again.Get<AxWindowsMediaPlayer>("wmp").URL);
                        again.Click("tsmiRemoveAll_Click");
                        Assert.Empty(play.Items);
                    }
                }
            });
        }

        [Fact]
        public void UpdateCheckPromptsForANewerVersionAndOpensTheUpdatePage()
        {
            App.Run(() =>
            {
                // The recorder spans every version scope so the external program call made by the
                // update prompt can be read.
                using (Recorder recorder = new Recorder())
                {
                    using (new Site("1.0.1"))
                    using (App app = new App(false))
                    {
                        // With the site giving 1.0.1, a current 1.0.0 needs an update.
                        Assert.True(CheckApplicationUpdate.NeedUpdate("1.0.0"));
                        App.Answer("Yes");
                        app.Call("checkApplicationUpdate");
                        Assert.Equal(new[] { "检测到有最新版本，是否下载？" }, App.Dialogs);
                        // The recorded call to explorer.exe must carry the configured update
                        // address.
                        Assert.True(App.WaitFor(() => recorder.Calls("explorer.exe") == SoftConfig.ApplicationUpdateUrl));
                    }
                    using (new Site("2.0"))
                    {
                        // Compared part by part: 2.0 is newer than 1.10.
                        Assert.True(CheckApplicationUpdate.NeedUpdate("1.10"));
                    }
                    using (new Site("1.0.0"))
                    {
                        Assert.False(CheckApplicationUpdate.NeedUpdate("1.0.0"));
                    }
                    // A version with a non-numeric part gives false rather than prompting.
                    using (new Site("1.x"))
                    {
                        Assert.False(CheckApplicationUpdate.NeedUpdate("1.0.0"));
                    }
                }
            });
        }

        [Fact]
        public void ExitFromTheTrayMenuAsksFirst()
        {
            App.Run(() =>
            {
                using (App app = new App())
                {
                    // The title gains " v" and the version once startup finishes, so the test
                    // waits for it before exiting.
                    Assert.True(App.WaitFor(() => app.Form.Text.Contains(" v")));
                    System.Threading.Thread loop = app.Get<System.Threading.Thread>("checkPlayStateThread");
                    App.Answer("No");
                    app.Click("tsmiExit_Click");
                    // Answering No leaves the play-state thread running.
                    Assert.True(loop.IsAlive);
                    App.Answer("Yes");
                    app.Click("tsmiExit_Click");
                    Assert.Equal("确认要退出本程序吗？", App.Dialogs.Last());
                    // Join returns true only if the thread ends within five seconds.
                    Assert.True(loop.Join(5000));
                }
            });
        }

        [Fact]
        public void GetDownInfoGivesNothingWhenThePageLacksTheAddressOrTheParameter()
        {
            App.Run(() =>
            {
                using (new Site())
                {
                    string page = "http://www.ysts8.com/play_101_1.html";
                    // A full download address is the mp3 path plus a query of digits, x, book
                    // number, x, episode number, a dash and more digits.
                    Assert.Matches(@"^http://www\.ysts8\.com/mp3/101/1\.mp3\?\d+x101x1-\d+$", Url2Html.GetDownInfo(page));
                    // A keyword with no match gives an empty result list.
                    Assert.Empty(Url2Html.GetSearchResult("无此书"));
                    // The patterns are static settings, so they are saved here and restored in
                    // finally, keeping them intact for other tests even if an assertion fails.
                    string url = SoftConfig.TswRegexStrUrl, random = SoftConfig.TswRegexStrRandom;
                    try
                    {
                        // A pattern that finds nothing on the page makes GetDownInfo return an
                        // empty string.
                        SoftConfig.TswRegexStrUrl = @"src\[1\]='([^']+)'";
                        Assert.Equal("", Url2Html.GetDownInfo(page));
                        SoftConfig.TswRegexStrUrl = url;
                        // The same holds when only the parameter pattern fails to match.
                        SoftConfig.TswRegexStrRandom = @"(\d+y\d+)";
                        Assert.Equal("", Url2Html.GetDownInfo(page));
                    }
                    finally
                    {
                        SoftConfig.TswRegexStrUrl = url;
                        SoftConfig.TswRegexStrRandom = random;
                    }
                }
            });
        }
    }
}
