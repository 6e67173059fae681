/*
 * Checks the request XML built by XmlBuilder: every message carries its business name twice, and
 * payload fields survive escaping. It also checks IDC's calls to the settings service, including
 * the defaults used and the refusals returned when the service is down or data is missing.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using veltelix.DbHelper;
using veltelix.Model;
using veltelix.XmlHelper;
using Xunit;

namespace veltelix.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// The content element holds the payload as escaped text, so it is parsed a second time.
        /// </summary>
        private static XElement Payload(XElement message)
        {
            return XElement.Parse((string)message.Element("body").Element("content"));
        }

        [Fact]
        public void EveryRequestIsTheEnvelopeWithItsBusinessAndPayload()
        {
            XmlBuilder builder = XmlBuilder.Instance;
            // The ampersands and angle brackets check escaping at both levels.
            Fpkj fpkj = new Fpkj { fpdm = "1100", fphm = "7", kprq = "2026-12-01 10:00:00", gf_nsrmc = "Buyer & Co", bz = "<remark>" };
            fpkj.FpkjmxItems.Add(new Fpkjmx { spmc = "goods", ggxh = "M8 & <M10>" });
            // A list line with a unit price set, which the output is expected to leave empty.
            fpkj.FpkjqdItems.Add(new Fpkjmx { spmc = "list & more", hsdj = "9" });
            Dictionary<string, string> messages = new Dictionary<string, string>
            {
                ["SystemTest"] = builder.SystemTestRequest(),
                ["GetSysPublickey"] = builder.GetSysPublickeyRequest(),
                ["GetSysTime"] = builder.GetSysTimeRequest(),
                ["GetSysParameter"] = builder.GetSysParameterRequest(),
                ["TaxpayerSave"] = builder.TaxpayerInfoSaveRequest(new Taxpayerinfo { TaxpayerCode = "A1", TaxpayerName = "A & B Co", TaxpayerAlias = "A&B <1>" }),
                ["InvoiceInfoUpload"] = builder.InvoiceListRequest(new[] { fpkj }),
                ["InvoiceInfoCancel"] = builder.ZfInvoiceListRequest(new[] { fpkj })
            };
            foreach (KeyValuePair<string, string> message in messages)
            {
                XElement root = XElement.Parse(message.Value);
                // The business name must appear both in head and in the dataDesc digest element.
                Assert.Equal(message.Key, (string)root.Element("head").Element("business"));
                Assert.Equal(message.Key, (string)root.Element("body").Element("dataDesc").Element("digesData"));
            }
            Assert.Equal("SysSettingsInfoRequest", Payload(XElement.Parse(messages["GetSysParameter"])).Name.LocalName);

            XElement taxpayer = Payload(XElement.Parse(messages["TaxpayerSave"]));
            Assert.Equal("A1", (string)taxpayer.Element("TaxpayerCode"));
            Assert.Equal("A & B Co", (string)taxpayer.Element("TaxpayerName"));
            // The alias travels as TaxpayerName2.
            Assert.Equal("A&B <1>", (string)taxpayer.Element("TaxpayerName2"));

            XElement invoice = Payload(XElement.Parse(messages["InvoiceInfoCancel"])).Element("Invoice");
            Assert.Equal("7", (string)invoice.Element("FPHM"));
            // The device type comes from Global.CurrentType; outside Sandbox that is whatever
            // value this process holds.
            Assert.Equal(Global.CurrentType.ToString(), (string)invoice.Element("SKSBLX"));
            Assert.Equal("Buyer & Co", (string)invoice.Element("GF_NSRMC"));
            Assert.Equal("<remark>", (string)invoice.Element("BZ"));
            Assert.Equal("M8 & <M10>", (string)invoice.Element("InvoiceItemList").Element("InvoiceItem").Element("GGXH"));
            Assert.Equal("goods", (string)invoice.Element("InvoiceItemList").Element("InvoiceItem").Element("SPMC"));
            XElement listLine = invoice.Element("InvoiceQDList").Element("InvoiceItem");
            Assert.Equal("list & more", (string)listLine.Element("SPMC"));
            Assert.Equal("", (string)listLine.Element("HSDJ"));
        }

        [Fact]
        public void SettingValuesComeFromTheSettingsServiceWithDefaultsWhenItIsDown()
        {
            Sandbox.Run(() =>
            {
                ServiceStub.Server service = Sandbox.StartService("7", "0");
                try
                {
                    // The service's "7" is parsed to an int.
                    Assert.Equal(7, IDC.GetIntervalValue());
                    Assert.Equal("0", IDC.GetIsUpLoadValue());
                }
                finally
                {
                    service.Stop();
                }
            });
            Sandbox.Run(() =>
            {
                // With no service answering, the defaults are "1" and 10.
                Assert.Equal("1", IDC.GetIsUpLoadValue());
                Assert.Equal(10, IDC.GetIntervalValue());
            });
        }

        [Fact]
        public void SetSettingsExSavesTheTaxpayerWithItsSeqAndReturnsARefusal()
        {
            Sandbox.Run(() =>
            {
                ServiceStub.Server service = Sandbox.StartService("1", "1");
                try
                {
                    SettingModel settings = new SettingModel { WebServiceUrl = Sandbox.ServiceUrl, TaxpayerCode = "A1", TaxpayerName = "Alpha", DeviceNo = "D1" };
                    // An empty string means success. The sequence the service assigns must reach
                    // both Global.TaxpayerSeq and the local taxpayer row, and the URL must reach
                    // syspara.
                    Assert.Equal("", IDC.Instance.SetSettingsEx(settings));
                    string seq = service.Taxpayers["A1"];
                    Assert.Equal(seq, Global.TaxpayerSeq);
                    Assert.Equal(seq, SqliteHelper.Instance.GetTaxpayerInfoModel(new Taxpayerinfo { TaxpayerCode = "A1" }).TaxpayerSeq);
                    Assert.Contains(SqliteHelper.Instance.GetSyspara(), p => p.Key == "WebServiceUrl" && p.Value == Sandbox.ServiceUrl);

                    settings.TaxpayerName = "Alpha 2";
                    // Saving again updates the name but keeps the first sequence.
                    Assert.Equal("", IDC.Instance.SetSettingsEx(settings));
                    Taxpayerinfo stored = SqliteHelper.Instance.GetTaxpayerInfoModel(new Taxpayerinfo { TaxpayerCode = "A1" });
                    Assert.Equal("Alpha 2", stored.TaxpayerName);
                    Assert.Equal(seq, stored.TaxpayerSeq);

                    // A missing taxpayer code is refused with this text.
                    Assert.Equal("TaxpayerCode is empty", IDC.Instance.SetSettingsEx(new SettingModel { WebServiceUrl = Sandbox.ServiceUrl }));
                }
                finally
                {
                    service.Stop();
                }
                // With the service stopped, the refusal text for a timeout comes back instead of
                // an exception.
                Assert.Equal("连接服务器超时，请稍后重试!", IDC.Instance.SetSettingsEx(new SettingModel { WebServiceUrl = Sandbox.ServiceUrl, TaxpayerCode = "A1" }));
            });
        }
    }
}
