using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DominoAddin.Tests
{
    /// <summary>
    /// The test run's Outlook: the Domino stand-in on a free loopback port, and the Outlook
    /// stand-in with the add-in started in a profile of its own, on a WinForms UI thread that
    /// every test body runs on. Message boxes stay closed: each test body runs as the add-in's
    /// background thread.
    /// </summary>
    internal static class Outlook
    {
        public const string PROFILE = "DominoTests";
        public const string USER = "bo.ek@example.com";
        public static readonly string AccountKey = OutlookHost.Host.OUTLOOK_KEY + @"Profiles\" + PROFILE + @"\9375CFF0413111d3B88A00104B2A6676\00000001\";

        private static Control ui;
        private static Exception failure;
        private static List<System.Windows.Forms.Timer> timers = new List<System.Windows.Forms.Timer>();

        public static DominoServer.Server Server { get; private set; }
        public static OutlookHost.Host Host { get; private set; }
        public static string ServerAddress { get; private set; }

        private static Lazy<bool> started = new Lazy<bool>(() =>
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Exception startFailure = null;
            Thread uiThread = new Thread(() =>
            {
                try
                {
                    ui = new Control();
                    IntPtr handle = ui.Handle;
                    Start();
                }
                catch (Exception e)
                {
                    startFailure = e;
                }
                ready.Set();
                Application.Run();
            });
            uiThread.IsBackground = true;
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            ready.WaitOne();
            if (startFailure != null)
            {
                throw startFailure;
            }
            WaitFor(() => Registry.GetValue(AccountKey + USER, "Stored Sites Info", null) != null && GlobalClass.bgThreadID == 0);
            return true;
        });

        private static void Start()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = new DominoServer.Server(Path.Combine(dir, "data.json"), Path.Combine(Path.GetTempPath(), "DominoTestsUploads"));
            Server.Start(port);
            ServerAddress = "127.0.0.1:" + port;

            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\16.0\Outlook\Profiles\" + PROFILE, false);
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Outlook\", PROFILE + ".nk2"));
            string profile = Path.Combine(Path.GetTempPath(), PROFILE + ".txt");
            File.WriteAllText(profile, File.ReadAllText(Path.Combine(dir, "profile.txt")).Replace("profile: Domino", "profile: " + PROFILE));
            Registry.SetValue(AccountKey + USER, "Password", DataProtection.Protect("bo1234"));

            Host = new OutlookHost.Host(profile, ServerAddress, TextWriter.Null);
            Host.Start();
        }

        /// <summary>
        /// Runs a test body on the UI thread, with message boxes closed, starting from the
        /// explorer with no item window open.
        /// </summary>
        public static void Run(Action test)
        {
            Exception thrown = null;
            failure = null;
            Assert.True(started.Value);
            ui.Invoke(new Action(() =>
            {
                GlobalClass.bgThreadID = Thread.CurrentThread.ManagedThreadId;
                try
                {
                    while (Host.Application.ActiveInspector() != null)
                    {
                        Host.Close();
                    }
                    Host.Run("explorer");
                    test();
                }
                catch (Exception e)
                {
                    thrown = e;
                }
                timers.ForEach(t => t.Dispose());
                timers.Clear();
                GlobalClass.bgThreadID = 0;
            }));
            if (thrown != null || failure != null)
            {
                ExceptionDispatchInfo.Capture(failure ?? thrown).Throw();
            }
        }

        /// <summary>
        /// Drives the next dialog of the given kind once it is on screen and ready, as the user
        /// would. A dialog that is not ready in time is closed and the test fails.
        /// </summary>
        public static void Drive<TForm>(Action<TForm> drive, Func<TForm, bool> ready = null) where TForm : Form
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 50 };
            timers.Add(timer);
            timer.Tick += (sender, e) =>
            {
                TForm form = Application.OpenForms.OfType<TForm>().LastOrDefault(f => f.Visible && (ready == null || ready(f) || DateTime.Now > end));
                if (form == null)
                {
                    return;
                }
                timer.Stop();
                try
                {
                    Assert.True(DateTime.Now <= end, form.Name + " not ready in time");
                    drive(form);
                }
                catch (Exception ex)
                {
                    failure = failure ?? ex;
                    form.Close();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Types names into the next address book dialog and clicks OK.
        /// </summary>
        public static void SelectNames(string names)
        {
            Drive<Form>(f =>
            {
                f.Controls["names"].Text = names;
                ((Button)f.Controls["ok"]).PerformClick();
            }, f => f.Controls["names"] != null);
        }

        /// <summary>
        /// A control or other private member of a form, or a static member of a type.
        /// </summary>
        public static T Get<T>(object owner, string name)
        {
            Type type = owner as Type ?? owner.GetType();
            return (T)type.GetField(name, BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner is Type ? null : owner);
        }

        public static void Click(object owner, string button)
        {
            Get<Button>(owner, button).PerformClick();
        }

        public static object Call(object owner, string method, params object[] args)
        {
            return owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);
        }

        /// <summary>
        /// The Domino stand-in's state of a user, to read or change under its lock.
        /// </summary>
        public static void OnServer(string user, Action<DominoServer.User> use)
        {
            lock (Server.Data.Lock)
            {
                use(Server.Data.FindUser(user));
            }
        }

        /// <summary>
        /// Waits until the condition holds.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
