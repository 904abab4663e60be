using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MelraVia.MT.Tests
{
    /// <summary>
    /// The gateway stand-in (stubs/Gateway) on a free loopback port with a temp data folder, and
    /// the engine's background sync run against it.
    /// </summary>
    public sealed class Gateway : IDisposable
    {
        readonly Process process;

        public Gateway()
        {
            Folder = Path.Combine(Path.GetTempPath(), "gw-" + Guid.NewGuid().ToString("N"));
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Uri = "http://127.0.0.1:" + port + "/api";

            process = Process.Start(new ProcessStartInfo("mono", "Gateway.exe \"" + Folder + "\" " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Its one line says it listens.
            process.StandardOutput.ReadLine();
        }

        public string Folder { get; private set; }
        public string Uri { get; private set; }

        /// <summary>Points the device's configuration at this gateway.</summary>
        public string ServerSql
        {
            get { return "UPDATE tblConfig SET nServerUri = '" + Uri + "';"; }
        }

        public void Write(string file, params string[] lines)
        {
            File.WriteAllLines(Path.Combine(Folder, file), lines);
        }

        public string[] Read(string file)
        {
            string path = Path.Combine(Folder, file);
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        /// <summary>The requests received.log holds, each as time, path, query and body.</summary>
        public string[][] Received()
        {
            return Read("received.log").Select(line => line.Split('\t')).ToArray();
        }

        /// <summary>The bodies the device posted to that path.</summary>
        public string[] Posted(string path)
        {
            return Received().Where(r => r[1] == path && r[3].Length > 0).Select(r => r[3]).ToArray();
        }

        /// <summary>
        /// Starts the engine's timers as MelraviaApp does, waits (30 s at most) until done holds,
        /// stops them and waits for the pass under way to end.
        /// </summary>
        public void Sync(Func<bool> done)
        {
            MTApp.Engine.StartTask(true);
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < end)
                Thread.Sleep(100);
            ((IDisposable)MTApp.Engine).Dispose();
            for (int count = -1; count != Received().Length; Thread.Sleep(300))
                count = Received().Length;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
