// Stand-in for the Domino mail server, used to run and test the add-in.
// Usage: DominoServer PORT [DATAFILE]; runs until stdin closes, a line "quit" is read, or Ctrl-C.
using System;
using System.IO;
using System.Threading;

namespace DominoServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: DominoServer PORT [DATAFILE]");
                return 2;
            }
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            using (var server = new Server(dataFile))
            {
                server.Start(port);
                var done = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    done.Set();
                };
                new Thread(() =>
                {
                    string line;
                    while ((line = Console.In.ReadLine()) != null && line.Trim() != "quit")
                    {
                    }
                    done.Set();
                }) { IsBackground = true }.Start();
                Console.WriteLine("listening on " + server.BaseUrl);
                Console.Out.Flush();
                done.WaitOne();
            }
            return 0;
        }
    }
}
