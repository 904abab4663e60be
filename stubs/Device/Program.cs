// A stand-in for an Android device, not Android itself: it starts the app's process (this program
// with --process) as Android does, hands it the commands typed on standard input one at a time
// (see the README), and when the process ends with an alarm pending, starts the app again in a new
// process once the alarm falls due.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace StandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--process")
                return Device.Run(Assembly.Load("MelraVia.MT.Android"), Console.In, Console.Out, Console.Error, args.Length > 1 ? args[1] : null);

            var input = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    input.Add(line);
                input.CompleteAdding();
            }) { IsBackground = true }.Start();

            Stream screen = Console.OpenStandardOutput();
            string launch = null;
            // A command handed to a process that ended before it took it goes to the next process.
            string pending = null;
            while (true)
            {
                var start = new ProcessStartInfo("mono", "\"" + Assembly.GetEntryAssembly().Location + "\" --process " + launch)
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                bool quit = false;
                long alarm = 0;
                int exitCode;
                using (Process process = Process.Start(start))
                {
                    var copy = new Thread(() =>
                    {
                        var buffer = new byte[4096];
                        int read;
                        while ((read = process.StandardOutput.BaseStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            screen.Write(buffer, 0, read);
                            screen.Flush();
                        }
                    });
                    copy.Start();

                    string control;
                    while ((control = process.StandardError.ReadLine()) != null)
                    {
                        if (control == "device: ready")
                        {
                            while (pending == null && !input.TryTake(out pending, 100) && !input.IsCompleted && !process.HasExited)
                            {
                            }
                            try
                            {
                                if (pending != null)
                                {
                                    process.StandardInput.WriteLine(pending);
                                    process.StandardInput.Flush();
                                }
                                else if (input.IsCompleted)
                                {
                                    process.StandardInput.Close();
                                }
                            }
                            catch (IOException)
                            {
                                // The process has ended; the command waits for the next one.
                            }
                        }
                        else if (control == "device: took")
                        {
                            quit = pending.Trim() == "quit";
                            pending = null;
                        }
                        else if (control.StartsWith("device: alarm ", StringComparison.Ordinal))
                        {
                            string[] words = control.Split(' ');
                            alarm = long.Parse(words[2]);
                            launch = words[3];
                        }
                        else
                        {
                            Console.Error.WriteLine(control);
                        }
                    }
                    process.WaitForExit();
                    copy.Join();
                    exitCode = process.ExitCode;
                }

                long due = alarm - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                if (quit || due <= 0)
                    return exitCode;
                Thread.Sleep((int)due);
            }
        }
    }
}
