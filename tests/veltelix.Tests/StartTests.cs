/*
 * Checks InvoiceUpload's start and stop. Start picks a free port from 1114 upward and records it
 * in portRecord.json, then reads the settings and the device. The Theout tick saves the taxpayer
 * through that port, and Finish frees the port and stores the marks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using veltelix.DbHelper;
using veltelix.Model;
using Xunit;

namespace veltelix.Tests
{
    public class StartTests
    {
        private static int StoredPort()
        {
            // Reads the port last recorded under idcport.
            return (int)JObject.Parse(File.ReadAllText(Sandbox.Dir + "portRecord.json"))["idcport"];
        }

        [Fact]
        public void StartTakesAPortReadsTheSettingsAndTheDeviceAndStopStoresTheMarks()
        {
            Sandbox.Run(() =>
            {
                // A stored 1118 starts the search again at 1114.
                File.WriteAllText(Sandbox.Dir + "portRecord.json", "{\"idcport\": 1118}");
                Sandbox.PlugDevice(1);
                ServiceStub.Server service = Sandbox.StartService("3", "0");
                try
                {
                    Taxpayerinfo taxpayer = new Taxpayerinfo { TaxpayerCode = Sandbox.TaxpayerNo };
                    SqliteHelper.Instance.AddOrUpdateMarkTime(taxpayer, "2026-11-01 00:00:00", "2026-11-02 00:00:00");
                    SqliteHelper.Instance.AddOrUpdateZfMarkTime(taxpayer, "2026-11-03 00:00:00", "2026-11-04 00:00:00");
                    InvoiceUpload upload = new InvoiceUpload();
                    upload.StartUpdateInvoiceData();
                    // The stored 1118 is ignored in favour of the first free port from 1114.
                    Assert.Equal(1114, StoredPort());
                    Assert.True(InvoiceUpload.PortInUse(1114));
                    Assert.Equal(3, Global.SettingModel.Interval);
                    Assert.Equal("0", Global.SettingModel.IsAuto);
                    Assert.Equal(Sandbox.TaxpayerNo, Global.SettingModel.TaxpayerCode);
                    // The error log may start with a byte-order mark, which is trimmed before
                    // checking it is empty.
                    Assert.Equal("", File.ReadAllText(Sandbox.Dir + "Log/error.log").Trim('\uFEFF'));

                    upload.FinishUpdateInvoiceData();
                    // Finish releases the listening port.
                    Assert.False(InvoiceUpload.PortInUse(1114));
                    // The begin of each uploaded range stays, and its end moves to the stop.
                    string[] marks = SqliteHelper.Instance.GetFpkjTime(taxpayer);
                    Assert.Equal(new[] { "2026-11-01 00:00:00", "2026-11-03 00:00:00" }, new[] { marks[0], marks[2] });
                    Assert.True(DateTime.Parse(marks[1]) > DateTime.Now.AddMinutes(-1) && DateTime.Parse(marks[3]) > DateTime.Now.AddMinutes(-1));
                }
                finally
                {
                    service.Stop();
                }
            });
        }

        [Fact]
        public void TickSavesTheTaxpayerThroughTheListeningPortWhenTheStoredOneIsTaken()
        {
            Sandbox.Run(() =>
            {
                Sandbox.PlugDevice(1);
                ServiceStub.Server service = Sandbox.StartService("1", "0");
                // Taking 1114 here forces the search on to 1115.
                TcpListener taken = new TcpListener(IPAddress.Loopback, 1114);
                taken.Start();
                try
                {
                    SqliteHelper.Instance.UpdateSyspara(new Syspara { Key = "WebServiceUrl", Value = Sandbox.ServiceUrl });
                    InvoiceUpload upload = new InvoiceUpload();
                    upload.StartUpdateInvoiceData();
                    Assert.Equal(1115, StoredPort());

                    // The timer handler is called directly with null sender and arguments.
                    upload.Theout(null, null);
                    // Polled because the save completes after Theout returns.
                    Sandbox.WaitFor(() => SqliteHelper.Instance.GetTaxpayerInfoModel() != null, 10);
                    Assert.Equal(service.Taxpayers[Sandbox.TaxpayerNo], SqliteHelper.Instance.GetTaxpayerInfoModel().TaxpayerSeq);
                    // The tick's client is closed once it has connected; one that closed first waits in TIME_WAIT.
                    Sandbox.WaitFor(() => !IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().Any(c => c.RemoteEndPoint.Port == 1115 && c.State != TcpState.TimeWait), 10);
                    upload.FinishUpdateInvoiceData();
                }
                finally
                {
                    taken.Stop();
                    service.Stop();
                }
            });
        }
    }
}
