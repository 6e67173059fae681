/*
 * Helpers shared by the tests. Run isolates each body in its own AppDomain and folder and reports
 * its exception back as text. The other helpers write settings.json, device.json and the type-1
 * invoicing database into that folder, and WaitFor polls for work done on background threads.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace veltelix.Tests
{
    /// <summary>
    /// Runs a test body in a new AppDomain whose base folder is a fresh copy of the test output, so that
    /// the program's statics, DataBase/, Log/ and portRecord.json start as on a first start.
    /// </summary>
    public static class Sandbox
    {
        /// <summary>
        /// Must match the port inside ServiceUrl.
        /// </summary>
        public const int ServicePort = 18765;
        public const string ServiceUrl = "http://127.0.0.1:18765/invoice";
        public const string DeviceNo = "661100000001";
        public const string TaxpayerNo = "91110000TEST00001";

        public static string Dir => AppDomain.CurrentDomain.BaseDirectory;

        public static void Run(Action body)
        {
            // A GUID name keeps runs apart, and the trailing separator lets callers join names by
            // plain concatenation.
            string dir = Path.Combine(Path.GetTempPath(), "veltelix-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(Dir))
            {
                // Under Mono a second copy of a native library crashes the process; a link to the one file does not.
                if (file.EndsWith(".so"))
                {
                    symlink(file, dir + Path.GetFileName(file));
                }
                else
                {
                    File.Copy(file, dir + Path.GetFileName(file));
                }
            }
            // ApplicationBase makes BaseDirectory inside the domain point at the copy, so Dir and
            // the program's own paths resolve there, and the copy's config file applies.
            AppDomain domain = AppDomain.CreateDomain("sandbox", null, new AppDomainSetup { ApplicationBase = dir, ConfigurationFile = dir + "veltelix.Tests.dll.config" });
            try
            {
                // Call is serializable so it can be passed into the domain. An exception there is
                // stored as text with SetData and read back here, failing the test with that text.
                domain.DoCallBack(new Call { Body = body }.Run);
                string error = (string)domain.GetData("error");
                Assert.True(error == null, error);
            }
            finally
            {
                // The domain is unloaded before the folder is deleted so files it still holds open
                // are released.
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }
        }

        [DllImport("libc")]
        private static extern int symlink(string target, string link);

        [Serializable]
        private class Call
        {
            public Action Body;

            public void Run()
            {
                try
                {
                    Body();
                }
                catch (Exception ex)
                {
                    AppDomain.CurrentDomain.SetData("error", ex.ToString());
                }
            }
        }

        /// <summary>Starts the service stand-in with these settings; the caller stops it.</summary>
        public static ServiceStub.Server StartService(string intervalMinutes, string autoUpload)
        {
            // The key names are written exactly as the ServiceStub server reads them.
            File.WriteAllText(Dir + "settings.json", "{\"UoloadInoiceInfoTime\":\"" + intervalMinutes + "\",\"UoloadInoiceInfoSwitch\":\"" + autoUpload + "\"}");
            ServiceStub.Server server = new ServiceStub.Server(ServicePort, Dir + "settings.json");
            server.Start();
            return server;
        }

        public static void PlugDevice(int type)
        {
            File.WriteAllText(Dir + "device.json", "{\"DeviceNo\":\"" + DeviceNo + "\",\"TaxpayerNo\":\"" + TaxpayerNo + "\",\"TaxpayerName\":\"Test Co\",\"Type\":" + type + "}");
        }

        /// <summary>Makes the invoicing database of a device of type 1 with invoices (fpdm, fphm, kprq, zfrq; zfrq null when not cancelled).</summary>
        public static void MakeInvoiceDb(params string[][] invoices)
        {
            Directory.CreateDirectory(Dir + "DataBase");
            // skpkprj.db is the database a type-1 device is collected from, and its schema comes
            // from kprj.sql in the output folder.
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Dir + "DataBase/skpkprj.db"))
            {
                connection.Open();
                new SQLiteCommand(File.ReadAllText(Dir + "kprj.sql"), connection).ExecuteNonQuery();
                foreach (string[] invoice in invoices)
                {
                    SQLiteCommand insert = new SQLiteCommand("INSERT INTO fpkj (fpdm, fphm, skpbh, xf_nsrsbh, kprq, zfrq, zfbz) VALUES (@fpdm, @fphm, @skpbh, @nsrsbh, @kprq, @zfrq, @zfbz);" +
                        "INSERT INTO fpkjmx (fpdm, fphm, fpmxxh, spmc) VALUES (@fpdm, @fphm, 1, 'nuts & bolts');", connection);
                    insert.Parameters.AddWithValue("@fpdm", invoice[0]);
                    insert.Parameters.AddWithValue("@fphm", invoice[1]);
                    insert.Parameters.AddWithValue("@skpbh", DeviceNo);
                    insert.Parameters.AddWithValue("@nsrsbh", TaxpayerNo);
                    insert.Parameters.AddWithValue("@kprq", invoice[2]);
                    insert.Parameters.AddWithValue("@zfrq", invoice[3]);
                    // A cancel time sets the cancel flag to "1", otherwise "0".
                    insert.Parameters.AddWithValue("@zfbz", invoice[3] == null ? "0" : "1");
                    insert.ExecuteNonQuery();
                }
            }
        }

        public static void WaitFor(Func<bool> done, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Checks every 100 ms and fails with "timed out" once the limit passes.
            while (!done())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                Thread.Sleep(100);
            }
        }
    }
}
