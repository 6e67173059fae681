/*
 * Tests the local settings store from three directions. IDC.GetSettings reads stored values,
 * constructing InvoiceUpload rebuilds an empty veltelix.db from veltelix_bak.db, and
 * Global.GetTimes loads the mark times saved through SqliteHelper.
 */
using System;
using System.Data.SQLite;
using System.IO;
using veltelix.DbHelper;
using veltelix.Model;
using Xunit;

namespace veltelix.Tests
{
    public class LocalDatabaseTests
    {
        [Fact]
        public void GetSettingsGivesBackTheStoredTaxpayerAndServiceUrl()
        {
            Sandbox.Run(() =>
            {
                SqliteHelper.Instance.UpdateSyspara(new Syspara { Key = "WebServiceUrl", Value = Sandbox.ServiceUrl });
                SqliteHelper.Instance.AddTaxpayerInfo(new Taxpayerinfo { TaxpayerCode = "A1", TaxpayerSeq = "S1", TaxpayerName = "Alpha", TaxDeviceNo = "D1" });
                SqliteHelper.Instance.AddTaxpayerInfo(new Taxpayerinfo { TaxpayerCode = "B2", TaxpayerSeq = "S2", TaxpayerName = "Beta", TaxDeviceNo = "D2", UpdateDate = "2026-12-01 08:00:00" });

                // Two taxpayers are stored, so this checks GetSettings picks the row by code
                // rather than the first one. It also sets Global.TaxpayerSeq as a side effect.
                SettingModel settings = IDC.Instance.GetSettings("B2");
                Assert.Equal(Sandbox.ServiceUrl, settings.WebServiceUrl);
                Assert.Equal("Beta", settings.TaxpayerName);
                Assert.Equal("D2", settings.DeviceNo);
                Assert.Equal("2026-12-01 08:00:00", settings.UpdateTime);
                Assert.Equal("S2", Global.TaxpayerSeq);
            });
        }

        [Fact]
        public void AnEmptyDatabaseIsRestoredFromItsBackup()
        {
            Sandbox.Run(() =>
            {
                MakeEmptyDatabaseAndBackup();
                // The constructor alone is expected to notice the empty file and restore the
                // backup's rows into the settings.
                new InvoiceUpload();
                Assert.Equal(Sandbox.ServiceUrl, Global.SettingModel.WebServiceUrl);
                Assert.Equal("A1", Global.SettingModel.TaxpayerCode);
                Assert.Equal("S1", Global.TaxpayerSeq);
            });
        }

        /// <summary>Under Mono a method that names SqliteHelper.Instance may create it when compiled, so this one does not.</summary>
        private static void MakeEmptyDatabaseAndBackup()
        {
            Directory.CreateDirectory(Sandbox.Dir + "DataBase");
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Sandbox.Dir + "DataBase/veltelix_bak.db"))
            {
                connection.Open();
                // Creates only the two tables whose rows the restore is checked against, and the
                // URL goes in as a parameter.
                SQLiteCommand command = new SQLiteCommand("CREATE TABLE syspara (Key TEXT PRIMARY KEY, Value TEXT);" +
                    "CREATE TABLE taxpayerinfo (TaxpayerCode TEXT PRIMARY KEY, TaxpayerSeq TEXT, TaxpayerName TEXT, TaxpayerAlias TEXT, TaxDeviceNo TEXT, UpdateDate TEXT);" +
                    "INSERT INTO syspara VALUES ('WebServiceUrl', @url); INSERT INTO taxpayerinfo VALUES ('A1', 'S1', 'Alpha', '', 'D1', '');", connection);
                command.Parameters.AddWithValue("@url", Sandbox.ServiceUrl);
                command.ExecuteNonQuery();
            }
            // A zero-byte veltelix.db is the empty database the restore must replace.
            File.WriteAllText(Sandbox.Dir + "DataBase/veltelix.db", "");
        }

        [Fact]
        public void MarksStoredForATaxpayerComeBackThroughGetTimes()
        {
            Sandbox.Run(() =>
            {
                Taxpayerinfo taxpayer = new Taxpayerinfo { TaxpayerCode = "A1" };
                // With no stored marks, BeginDt falls back to about now and both ends to MinValue.
                Global.GetTimes(taxpayer);
                Assert.True(DateTime.Now - Global.BeginDt < TimeSpan.FromMinutes(1));
                Assert.Equal(DateTime.MinValue, Global.EndDt);
                Assert.Equal(DateTime.MinValue, Global.ZfEndDt);

                Assert.True(SqliteHelper.Instance.AddOrUpdateMarkTime(taxpayer, "2026-01-01 08:00:00", "2026-02-01 09:00:00"));
                Assert.True(SqliteHelper.Instance.AddOrUpdateZfMarkTime(taxpayer, "2026-03-01 08:00:00", "2026-04-01 09:00:00"));
                // A second save for the same taxpayer replaces the end mark rather than adding a
                // row, so EndDt becomes the later time.
                Assert.True(SqliteHelper.Instance.AddOrUpdateMarkTime(taxpayer, "2026-01-01 08:00:00", "2026-02-02 09:00:00"));
                Global.GetTimes(taxpayer);
                Assert.Equal(new DateTime(2026, 1, 1, 8, 0, 0), Global.BeginDt);
                Assert.Equal(new DateTime(2026, 2, 2, 9, 0, 0), Global.EndDt);
                Assert.Equal(new DateTime(2026, 3, 1, 8, 0, 0), Global.ZfBeginDt);
                Assert.Equal(new DateTime(2026, 4, 1, 9, 0, 0), Global.ZfEndDt);

                // A taxpayer with no marks resets EndDt to MinValue, so GetTimes overwrites values
                // left from the previous call.
                Global.GetTimes(new Taxpayerinfo { TaxpayerCode = "B2" });
                Assert.Equal(DateTime.MinValue, Global.EndDt);
            });
        }
    }
}
