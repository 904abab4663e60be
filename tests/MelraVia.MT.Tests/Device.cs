/*
 * Sets up the device database that the data tests run against. Start builds a new SQLite file from
 * the two SQL scripts plus optional extra SQL. It points a DAL and the engine's comm at that file,
 * then clears the engine's user, election and action before Load. Execute and Scalar connect to
 * the file of the latest Start. Every test shares the static MTApp.Engine, so xUnit runs them one
 * at a time.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using MelraVia.MT.Mobile.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelraVia.MT.Tests
{
    /// <summary>
    /// A device database made from the app's schema and Device.sql, with the engine loaded on it
    /// the way MelraviaApp.InitApplication loads it (without its timers).
    /// </summary>
    public static class Device
    {
        /// <summary>
        /// Message texts the engine raised since the last Start, which clears this list.
        /// </summary>
        public static readonly List<string> Messages = new List<string>();

        static Device()
        {
            // The engine passes the message text as the sender. A static constructor subscribes
            // once, so messages are not added twice.
            MTApp.Engine.MessageEvent += (sender, e) => Messages.Add((string)sender);
        }

        /// <summary>
        /// Execute and Scalar need Start to have set this first.
        /// </summary>
        public static string Path { get; private set; }

        public static Mobile.Data.DAL Start(string extraSql = "")
        {
            // A new GUID file name each time, so no rows from an earlier Start carry over.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mt-" + Guid.NewGuid().ToString("N") + ".db3");
            // Schema, then seed data, then the test's extra SQL, so the extra statements can
            // change or delete seeded rows.
            Execute(File.ReadAllText("AskEDMT3.sql") + File.ReadAllText("Device.sql") + extraSql);

            var dal = new Mobile.Data.DAL();
            dal.SetConnectionString("Data Source=" + Path);
            // Fills dal.DeviceConfig, which the device id and server address below read, so it
            // must run first.
            dal.GetDeviceConfiguration(new MelraVia.MT.Entity.DeviceConfiguration());

            var comm = MTApp.Engine.Comm;
            comm.CFG.DeviceESN = "TEST-ESN";
            comm.CFG.DeviceID = dal.DeviceConfig.DeviceID;
            comm.CFG.GatewayVersion = null;
            comm.SetDeviceDAL(dal);
            RestClient rest = new RestClient();
            rest.SetBaseAddress(dal.DeviceConfig.ServerURI);
            comm.SetRestClient(rest);

            // Clears the user, election and action left by the previous test before Load reads the
            // new database.
            MTApp.Engine.UserLogout();
            MTApp.Engine.CurrentElection = null;
            MTApp.Engine.CurrentAction = null;
            MTApp.Engine.Load();
            // Cleared after Load, so only messages raised by the test itself are kept.
            Messages.Clear();
            return dal;
        }

        public static void Execute(string sql)
        {
            using (var cn = new SqliteConnection("Data Source=" + Path))
            {
                cn.Open();
                using (var cmd = new SqliteCommand(sql, cn))
                    cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query has no rows.
        /// </summary>
        public static object Scalar(string sql)
        {
            using (var cn = new SqliteConnection("Data Source=" + Path))
            {
                cn.Open();
                using (var cmd = new SqliteCommand(sql, cn))
                    return cmd.ExecuteScalar();
            }
        }
    }
}
