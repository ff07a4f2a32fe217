/*
 * Runs the MineRia library end to end. An echo BLTcpServer and a BLTcpClient exchange one UTF-8
 * message over loopback, then two 30-frame TimeCodes are added and printed, and finally the
 * library's About form is shown until a timer closes it. The exit code is 1 if the server does not
 * start, the client cannot connect, or no reply comes within five seconds; otherwise it is 0.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MineRia;
using MineRia.Net;

namespace MineRiaExample
{
    static class Program
    {
        [STAThread]
        static int Main()
        {
            using (var server = new BLTcpServer())
            {
                // The server answers every message it gets.
                server.DataAvailable += (s, e) =>
                    server.Send((BLTcpClient)s, "echo: " + Encoding.UTF8.GetString(e.Data), Encoding.UTF8);
                if (!server.Start())
                {
                    Console.WriteLine("The server did not start.");
                    return 1;
                }
                Console.WriteLine("BLTcpServer listening on port " + server.Port);

                var replied = new ManualResetEvent(false);
                string reply = null;
                var client = new BLTcpClient();
                // The handler keeps the reply and signals the event, and the main thread reads
                // reply only after WaitOne succeeds.
                client.DataAvailable += (s, e) => { reply = Encoding.UTF8.GetString(e.Data); replied.Set(); };
                if (!client.Connect("127.0.0.1", server.Port))
                {
                    Console.WriteLine(client.LastError);
                    return 1;
                }
                client.Send("hello", Encoding.UTF8);
                // WaitOne returns false once 5000 ms pass without the event being set.
                if (!replied.WaitOne(5000))
                {
                    Console.WriteLine("No reply from the server.");
                    return 1;
                }
                Console.WriteLine("Client sent 'hello', server replied '" + reply + "'");
                client.Dispose();
            }

            TimeCode a = new TimeCode(30, "00:00:10:15");
            TimeCode b = new TimeCode(30, "00:01:00:20");
            TimeCode sum = a + b;
            Console.WriteLine(a + " + " + b + " = " + sum + " (" + sum.TotalMilliseconds + " ms)");

            Utilities.ShowAbout();
            // The lookup is by form Name; it gives null if no open form is named FormAbout.
            Form about = Application.OpenForms["FormAbout"];
            var timer = new System.Windows.Forms.Timer { Interval = 3000 };
            // Stopping the timer first means Tick runs only once. Closing the form passed to
            // Application.Run makes Run return.
            timer.Tick += (s, e) => { timer.Stop(); about.Close(); };
            timer.Start();
            Console.WriteLine("About dialog shown; it closes after 3 seconds.");
            Application.Run(about);
            Console.WriteLine("Done.");
            return 0;
        }
    }
}
