// stubs/Host, the phone: reads one command a line (see README.md) and prints the screen after each change.
using System;
using System.Threading;

namespace MineTra.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = new PhoneHost(Console.Out);
            host.Start(args.Length > 0 ? args[0] : null);
            string shown = null;
            var input = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && host.Execute(line))
                {
                    host.Settle();
                    shown = Show(host, shown);
                }
                Environment.Exit(0);
            }) { IsBackground = true };
            host.Settle(300);
            shown = Show(host, shown);
            input.Start();
            while (true)
            {
                Thread.Sleep(500);
                lock (host)
                    shown = Show(host, shown);
            }
        }

        private static string Show(PhoneHost host, string shown)
        {
            lock (host)
            {
                var screen = host.Screen;
                if (screen != shown)
                    Console.Write("\n" + screen);
                return screen;
            }
        }
    }
}
