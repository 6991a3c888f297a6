// Stand-in for Outlook: runs the add-in on a WinForms UI thread and takes the user's actions as
// typed commands. Usage: OutlookHost SERVER:PORT [PROFILE FILE]
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace OutlookHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: OutlookHost SERVER:PORT [PROFILE FILE]");
                return 2;
            }
            string profile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "profile.txt");
            Host host = new Host(profile, args[0], Console.Out);

            // A window handle of the UI thread, so commands typed on the console run there.
            Control ui = new Control();
            IntPtr handle = ui.Handle;
            host.Start();
            Console.WriteLine("Outlook stand-in ready; type a command, or help");

            Thread console = new Thread(() =>
            {
                string line;
                bool more = true;
                while (more)
                {
                    line = Console.ReadLine() ?? "quit";
                    more = (bool)ui.Invoke(new Func<bool>(() =>
                    {
                        try
                        {
                            return host.Run(line);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("error: " + e.Message);
                            return line.Trim() != "quit";
                        }
                    }));
                }
                ui.BeginInvoke(new Action(Application.ExitThread));
            });
            console.IsBackground = true;
            console.Start();
            Application.Run();
            return 0;
        }
    }
}
