using System;
using System.Diagnostics;
using System.IO;
using Mono.Data.Sqlite;

namespace MelraVia.MT.Tests
{
    /// <summary>
    /// Runs the app in the device stand-in (Device.exe, as stubs/device.sh does) on a new device
    /// folder, types the commands and returns every screen the host printed.
    /// </summary>
    public static class Handset
    {
        /// <summary>The last device's folder (its $HOME).</summary>
        public static string Home { get; private set; }

        /// <param name="data">SQL run on the device database after the schema; null leaves the device without a database, so the app copies its asset.</param>
        public static string Run(string data, string commands, string serial = "EMU-0001")
        {
            Home = Path.Combine(Path.GetTempPath(), "handset-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Home, "data"));
            if (data != null)
            {
                using (var cn = new SqliteConnection("Data Source=" + Path.Combine(Home, "data", "AskEDMT3.db3")))
                {
                    cn.Open();
                    using (var cmd = new SqliteCommand(File.ReadAllText("AskEDMT3.sql") + File.ReadAllText("Device.sql") + data, cn))
                        cmd.ExecuteNonQuery();
                }
            }

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Device.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["HOME"] = Home;
            start.EnvironmentVariables["DEVICE_SERIAL"] = serial;
            using (Process device = Process.Start(start))
            {
                device.StandardInput.Write(commands.Replace("; ", "\n") + "\nquit\n");
                device.StandardInput.Close();
                string screens = device.StandardOutput.ReadToEnd();
                device.WaitForExit();
                return screens;
            }
        }

        /// <summary>The last screen of a run.</summary>
        public static string Last(string screens)
        {
            return screens.Substring(screens.LastIndexOf("=== ", StringComparison.Ordinal));
        }
    }
}
