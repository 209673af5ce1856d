using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlayInternetAudiobook.Tests
{
    /// <summary>The stand-in site of stubs/site, started on a free port and used as the HTTP proxy.</summary>
    public sealed class Site : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly int Port;
        private readonly string version;
        private readonly int rate;
        private Process process;

        public Site(string version = "1.0.0", int rate = 160000)
        {
            this.version = version;
            this.rate = rate;
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Start();
        }

        public void Start()
        {
            ProcessStartInfo psi = new ProcessStartInfo("python3",
                string.Format("\"{0}\" --port {1} --rate {2} --version {3}", Path.Combine(Root, "stubs", "site", "server.py"), Port, rate, version));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            process = Process.Start(psi);
            process.StandardOutput.ReadLine();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
        }

        public void Stop()
        {
            process.Kill();
            process.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "site")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }
    }

    /// <summary>A MainForm with its data in a folder of its own, driven through its own handlers.</summary>
    public sealed class App : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        public readonly MainForm Form;
        public readonly string Dir;

        /// <summary>Messages of the dialogs that were answered, in order.</summary>
        public static readonly List<string> Dialogs = new List<string>();

        public App(bool start = true, string dir = null)
        {
            Dir = dir ?? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pia-" + Guid.NewGuid().ToString("N"))).FullName;
            SoftConfig.PlayDownListFilePath = Path.Combine(Dir, "PlayDownList.dat");
            SoftConfig.SearchHistoryFilePath = Path.Combine(Dir, "SearchHistory.dat");
            SoftConfig.DownPath = Path.Combine(Dir, "downFile");
            SoftConfig.LogFilePath = Path.Combine(Dir, "log");
            SoftConfig.DownLoadCompleteFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "download-complete.mp3");
            Dialogs.Clear();
            Form = new MainForm();
            if (start)
            {
                // The About dialog opens first and is closed with its button, as a user closes it.
                Answer("确定");
                Form.Show();
            }
        }

        public T Get<T>(string name)
        {
            return (T)typeof(MainForm).GetField(name, Private).GetValue(Form);
        }

        public object Call(string name, params object[] args)
        {
            return typeof(MainForm).GetMethod(name, Private).Invoke(Form, args);
        }

        /// <summary>Runs an event handler of the form, as its control would.</summary>
        public void Click(string handler, object sender = null)
        {
            Call(handler, sender ?? Form, EventArgs.Empty);
        }

        /// <summary>Clicks the button with that text on the next dialog that shows.</summary>
        public static void Answer(string buttonText)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    Button b = f is MainForm ? null : FindButton(f, buttonText);
                    if (b != null && f.Visible)
                    {
                        timer.Stop();
                        FieldInfo text = f.GetType().GetField("msgbox_text", Private);
                        Dialogs.Add(text != null ? (string)text.GetValue(f) : f.Text);
                        b.PerformClick();
                        return;
                    }
                }
            };
            timer.Start();
        }

        private static Button FindButton(Control c, string text)
        {
            foreach (Control child in c.Controls)
            {
                Button b = child as Button;
                if (b != null && b.Text.Replace("&", "") == text)
                {
                    return b;
                }
                b = FindButton(child, text);
                if (b != null)
                {
                    return b;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs a test on a thread of its own: the program's exit path ends the message loop of
        /// the thread it runs on, and that must not reach the next test.
        /// </summary>
        public static void Run(Action body)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    body();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>Pumps the form's messages until the condition holds or the time is up.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>Ends the program through its own exit path, which ends its loops.</summary>
        public void Dispose()
        {
            if (Get<Thread>("checkPlayStateThread") != null)
            {
                Call("ExitApplication");
            }
            Form.Dispose();
        }
    }

    /// <summary>Stand-ins of explorer.exe and shutdown.exe that record how they were called, first on PATH.</summary>
    public sealed class Recorder : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pia-bin-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string path = Environment.GetEnvironmentVariable("PATH");

        public Recorder()
        {
            foreach (string name in new[] { "explorer.exe", "shutdown.exe" })
            {
                string file = Path.Combine(dir, name);
                File.WriteAllText(file, "#!/bin/sh\necho \"$*\" >> \"" + file + ".log\"\n");
                Process.Start("chmod", "+x \"" + file + "\"").WaitForExit();
            }
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
        }

        public string Calls(string name)
        {
            string log = Path.Combine(dir, name + ".log");
            return File.Exists(log) ? File.ReadAllText(log).Trim() : null;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }
}
