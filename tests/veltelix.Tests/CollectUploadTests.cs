/*
 * Drives invoice collection and upload end to end inside Sandbox. Each test writes a device file
 * and a type-1 invoicing database, then starts the work through Controls, IDC or
 * CollectDataMethods. It then checks what reached the ServiceStub server, what sits in the two
 * upload queues and the four mark times kept per taxpayer. A fresh AppDomain per test means
 * Global, the queues and IDC.Instance begin empty, and IDC's threads are stopped in finally.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using veltelix.DbHelper;
using veltelix.Methods;
using veltelix.Model;
using veltelix.Queue;
using Xunit;

namespace veltelix.Tests
{
    public class CollectUploadTests
    {
        /// <summary>
        /// Dequeues until Count reaches zero and returns the invoice numbers in dequeue order,
        /// leaving the queue empty for later checks.
        /// </summary>
        private static List<string> Drain(FpkjQueue queue)
        {
            List<string> numbers = new List<string>();
            while (queue.Count() > 0)
            {
                numbers.Add(queue.DeQueue().fphm);
            }
            return numbers;
        }

        [Fact]
        public void SaveWithoutUIStartsCollectAndUploadAndTheMarksMove()
        {
            Sandbox.Run(() =>
            {
                Sandbox.PlugDevice(1);
                // All three invoices share code 1100, and only number 2 has a cancel time, so
                // MakeInvoiceDb flags it cancelled.
                Sandbox.MakeInvoiceDb(new[] { "1100", "1", "2026-12-01 10:00:00", null },
                    new[] { "1100", "2", "2026-12-02 10:00:00", "2026-12-05 10:00:00" },
                    new[] { "1100", "3", "2026-12-03 10:00:00", null });
                // With an interval of 0 the collect thread collects again every 100 ms, and finds nothing new.
                ServiceStub.Server service = Sandbox.StartService("0", "1");
                try
                {
                    SqliteHelper.Instance.UpdateSyspara(new Syspara { Key = "WebServiceUrl", Value = Sandbox.ServiceUrl });
                    Controls controls = new Controls();
                    // Interval and auto flag are read from the running service, here 0 and "1",
                    // and SaveWithoutUI acts on them.
                    Global.SettingModel.Interval = IDC.GetIntervalValue();
                    Global.SettingModel.IsAuto = IDC.GetIsUpLoadValue();
                    // Runs before SaveWithoutUI so the settings already hold the device's taxpayer
                    // code and device number.
                    controls.ReadSPWithoutUI();
                    controls.SaveWithoutUI();

                    // The upload range runs from invoice 1's issue time to invoice 3's. The cancel
                    // range begins and ends at invoice 2's cancel time, its only cancellation.
                    string[] marks = { "2026-12-01 10:00:00", "2026-12-03 10:00:00", "2026-12-05 10:00:00", "2026-12-05 10:00:00" };
                    // Polled for up to 40 seconds because collection and upload run on IDC's
                    // threads.
                    Sandbox.WaitFor(() => SqliteHelper.Instance.GetFpkjTime(new Taxpayerinfo { TaxpayerCode = Sandbox.TaxpayerNo }).SequenceEqual(marks), 40);
                    // Keys are fpdm~fphm, and the cancelled invoice 2 is uploaded as an issue too.
                    Assert.Equal(new[] { "1100~1", "1100~2", "1100~3" }, service.Invoices.Keys.OrderBy(k => k));
                    Assert.Equal(new[] { "1100~2" }, service.Cancelled.Keys);
                    Assert.Equal("1", (string)service.Invoices["1100~1"].Element("SKSBLX"));
                    Assert.Equal("nuts & bolts", (string)service.Invoices["1100~1"].Element("InvoiceItemList").Element("InvoiceItem").Element("SPMC"));
                }
                finally
                {
                    // IDC stops first so no further collect round runs against a stopped service.
                    IDC.Instance.Stop();
                    service.Stop();
                }
            });
        }

        [Fact]
        public void CollectionSkipsUploadedInvoicesAndQueuesCancelledOnesApart()
        {
            Sandbox.Run(() =>
            {
                // No device file here, because Begin is called directly. Invoice 2 is cancelled
                // after the cancel mark and invoice 4 exactly at it.
                Sandbox.MakeInvoiceDb(new[] { "1100", "1", "2026-12-01 10:00:00", null },
                    new[] { "1100", "2", "2026-12-02 10:00:00", "2026-12-06 10:00:00" },
                    new[] { "1100", "3", "2026-12-03 10:00:00", null },
                    new[] { "1100", "4", "2026-12-04 10:00:00", "2026-12-04 12:00:00" });
                // The issue range covers invoices 1 and 2, so only 3 and 4 are expected in the
                // upload queue.
                Global.BeginDt = new System.DateTime(2026, 12, 1, 10, 0, 0);
                Global.EndDt = new System.DateTime(2026, 12, 2, 10, 0, 0);
                // With begin and end both at invoice 4's cancel time, only invoice 2's later
                // cancellation should be queued, and the count of three is two issues plus one
                // cancellation.
                Global.ZfBeginDt = Global.ZfEndDt = new System.DateTime(2026, 12, 4, 12, 0, 0);

                CollectDataMethods.Instance.Begin(1, Sandbox.DeviceNo, Sandbox.TaxpayerNo);
                Assert.Equal(1, Global.CurrentType);
                Assert.Equal(3, Global.NeedUploadCount);
                Assert.Equal("nuts & bolts", FpkjUploadQueue.Instance.DeQueue().FpkjmxItems.Single().spmc);
                Assert.Equal(new[] { "4" }, Drain(FpkjUploadQueue.Instance));
                Assert.Equal(new[] { "2" }, Drain(FpkjZfUploadQueue.Instance));

                // A device of another type has no invoicing database here.
                CollectDataMethods.Instance.Begin(2, Sandbox.DeviceNo, Sandbox.TaxpayerNo);
                // A type-2 device should queue nothing, and the attempt must not create the
                // missing database file.
                Assert.Equal(0, FpkjUploadQueue.Instance.Count() + FpkjZfUploadQueue.Instance.Count());
                Assert.False(File.Exists(Sandbox.Dir + "DataBase/ukeykprj.db"));
            });
        }

        [Fact]
        public void AFailedUploadClearsItsQueueAndLetsTheNextCollectionStart()
        {
            Sandbox.Run(() =>
            {
                Sandbox.PlugDevice(1);
                Sandbox.MakeInvoiceDb(Enumerable.Range(1, 150).Select(i => new[] { "1100", i.ToString(), "2026-12-01 10:00:00", null }).ToArray());
                IDC idc = IDC.Instance;
                // StartEx returns one refusal text while the URL is empty and another while the
                // device number is empty. It returns an empty string once both are set.
                Assert.Equal("webserviceUrl为空", idc.StartEx());
                // Nothing listens at the service address: the first batch of 100 gets no reply.
                Global.SettingModel = new SettingModel { WebServiceUrl = Sandbox.ServiceUrl, TaxpayerCode = Sandbox.TaxpayerNo, TaxpayerName = "Test Co", IsAuto = "0" };
                Global.Collectnow = true;
                Assert.Equal("设备编号为空", idc.StartEx());
                Global.SettingModel.DeviceNo = Sandbox.DeviceNo;
                try
                {
                    Assert.Equal("", idc.StartEx());
                    // Reaching 150 done with IsRunning false shows failed batches still count as
                    // done and end the run.
                    Sandbox.WaitFor(() => Global.NeedUploadCount == 150 && Global.DoneUploadCount == 150 && !Global.IsRunning, 40);
                    Assert.Equal(0, FpkjUploadQueue.Instance.Count());
                    // No upload was confirmed, so every mark stays an empty string.
                    Assert.Equal(new[] { "", "", "", "" }, SqliteHelper.Instance.GetFpkjTime(new Taxpayerinfo { TaxpayerCode = Sandbox.TaxpayerNo }));
                }
                finally
                {
                    idc.Stop();
                }
            });
        }
    }
}
