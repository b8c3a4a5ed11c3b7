// Stand-in for the phone: starts Prepare_v2.App headless; reads commands from stdin, prints the screen.
using System;
using System.Threading;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            var phone = new Phone();
            phone.Start();
            var gate = new object();
            string shown = null;
            void Print(string screen, bool always)
            {
                lock (gate)
                {
                    if (always || screen != shown)
                    {
                        Console.WriteLine(screen);
                        shown = screen;
                    }
                }
            }
            new Thread(() =>
            {
                string previous = null;
                while (true)
                {
                    Thread.Sleep(300);
                    var screen = phone.Screen();
                    if (screen == previous)
                    {
                        Print(screen, false);
                    }
                    previous = screen;
                }
            }) { IsBackground = true }.Start();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var answer = phone.Send(line);
                if (answer != null)
                {
                    Console.WriteLine(answer);
                }
                Thread.Sleep(300);
                Print(phone.Screen(), true);
            }
        }
    }
}
