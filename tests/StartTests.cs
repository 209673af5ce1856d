/*
 * Starts the app against a Site scope and checks the startup sequence: the about dialog appears,
 * the title shows the plain numeric version, and ExitApplication stops the play-state thread.
 */
using System.Reflection;
using System.Threading;
using Xunit;

namespace PlayInternetAudiobook.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsAboutThenTheMainWindowWithTheVersionAndExitEndsTheLoops()
        {
            App.Run(() =>
            {
                using (new Site())
                using (App app = new App())
                {
                    // The update check reads the version as numbers and dots, so it must be plain.
                    string version = typeof(MainForm).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
                    Assert.Matches(@"^\d+(\.\d+)+$", version);
                    Assert.True(App.WaitFor(() => app.Form.Text.StartsWith("网络有声小说播放器 v" + version + " | ")));
                    Assert.Equal(new[] { "关于程序" }, App.Dialogs);

                    // Join with a five-second limit confirms that exiting ends the thread.
                    Thread loop = app.Get<Thread>("checkPlayStateThread");
                    app.Call("ExitApplication");
                    Assert.True(loop.Join(5000));
                }
            });
        }
    }
}
