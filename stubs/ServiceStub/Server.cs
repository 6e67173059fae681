// Stand-in for the invoice web service and the settings service, which can't be had here.
// ServiceStub.exe PORT [SETTINGS_FILE] listens on http://127.0.0.1:PORT/ and prints each message it took.
// - .../getPsystemValueByKey: checks the sign of the signed JSON request and answers
//   {"status","message","data":{"value"}} with the key's value from the settings file (a JSON object).
// - Anything else: an XML message in the request envelope. The reply uses the same envelope, with
//   returnCode ("0000" when taken) and returnMessage in head and its payload as XML in content's CDATA.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceStub
{
    public class Server
    {
        /// <summary>TaxpayerCode -> TaxpayerSeq</summary>
        public readonly ConcurrentDictionary<string, string> Taxpayers = new ConcurrentDictionary<string, string>();
        /// <summary>FPDM~FPHM -> the last invoice taken by InvoiceInfoUpload</summary>
        public readonly ConcurrentDictionary<string, XElement> Invoices = new ConcurrentDictionary<string, XElement>();
        /// <summary>FPDM~FPHM -> the last invoice taken by InvoiceInfoCancel</summary>
        public readonly ConcurrentDictionary<string, XElement> Cancelled = new ConcurrentDictionary<string, XElement>();

        private readonly HttpListener listener = new HttpListener();
        private readonly string settingsFile;

        public Server(int port, string settingsFile)
        {
            this.settingsFile = settingsFile;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            Server server = new Server(int.Parse(args[0]), args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json"));
            server.Start();
            Console.WriteLine("ServiceStub listening on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string reply = context.Request.Url.AbsolutePath.EndsWith("getPsystemValueByKey") ? SettingValue(body) : XmlReply(body);
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string SettingValue(string body)
        {
            JObject request = JObject.Parse(body);
            string entry = "timestamp=" + (string)request["timestamp"];
            foreach (JProperty p in request.Properties().Where(p => p.Name != "timestamp" && p.Name != "sign").OrderBy(p => p.Name))
            {
                entry += "&" + p.Name + "=" + (string)p.Value;
            }
            string key = (string)request["key"];
            if (Md5(entry) != (string)request["sign"])
            {
                Console.WriteLine("getPsystemValueByKey " + key + ": bad sign");
                return JsonConvert.SerializeObject(new { status = "401", message = "sign error", data = (object)null });
            }
            string value = (string)JObject.Parse(File.ReadAllText(settingsFile))[key];
            Console.WriteLine("getPsystemValueByKey " + key + " = " + value);
            return JsonConvert.SerializeObject(new { status = "200", message = "success", data = new { value } });
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
            }
        }

        private string XmlReply(string body)
        {
            string business = "";
            try
            {
                XElement root = XElement.Parse(body);
                business = (string)root.Element("head").Element("business");
                XElement content = XElement.Parse((string)root.Element("body").Element("content"));
                XElement payload;
                switch (business)
                {
                    case "TaxpayerSave":
                        payload = SaveTaxpayer(content);
                        break;
                    case "InvoiceInfoUpload":
                        payload = TakeInvoices(content, "KPRQ", Invoices);
                        break;
                    case "InvoiceInfoCancel":
                        payload = TakeInvoices(content, "ZFRQ", Cancelled);
                        break;
                    default:
                        throw new InvalidDataException("unknown business " + business);
                }
                Console.WriteLine(business + ": " + payload);
                return Envelope(business, "0000", "success", payload.ToString(SaveOptions.DisableFormatting));
            }
            catch (Exception ex)
            {
                Console.WriteLine(business + " refused: " + ex.Message);
                return Envelope(business, "9999", ex.Message, "");
            }
        }

        private XElement SaveTaxpayer(XElement request)
        {
            string code = (string)request.Element("TaxpayerCode");
            if (string.IsNullOrEmpty(code))
            {
                throw new InvalidDataException("TaxpayerCode is empty");
            }
            string seq = Taxpayers.GetOrAdd(code, c => Guid.NewGuid().ToString("N"));
            return new XElement("TaxpayerInfoResponse", new XElement("TaxpayerSeq", seq),
                new XElement("UpdateDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
        }

        /// <summary>Takes every invoice of the list, or none when one lacks FPDM, FPHM or its date.</summary>
        private static XElement TakeInvoices(XElement request, string dateName, ConcurrentDictionary<string, XElement> store)
        {
            XElement[] invoices = request.Elements("Invoice").ToArray();
            XElement reply = new XElement("InvoiceListResponse");
            foreach (XElement invoice in invoices)
            {
                string fpdm = (string)invoice.Element("FPDM"), fphm = (string)invoice.Element("FPHM"), date = (string)invoice.Element(dateName);
                DateTime parsed;
                if (string.IsNullOrEmpty(fpdm) || string.IsNullOrEmpty(fphm) || !DateTime.TryParse(date, out parsed))
                {
                    throw new InvalidDataException("invoice " + fpdm + "~" + fphm + " lacks FPDM, FPHM or " + dateName);
                }
                reply.Add(new XElement("Invoice", new XElement("FPDM", fpdm), new XElement("FPHM", fphm), new XElement("RQ", date)));
            }
            foreach (XElement invoice in invoices)
            {
                store[(string)invoice.Element("FPDM") + "~" + (string)invoice.Element("FPHM")] = invoice;
            }
            return reply;
        }

        private static string Envelope(string business, string code, string message, string payload)
        {
            XElement root = new XElement("root",
                new XElement("head",
                    new XElement("sessionId", Guid.NewGuid().ToString("N")),
                    new XElement("business", business),
                    new XElement("returnCode", code),
                    new XElement("returnMessage", message)),
                new XElement("body", new XElement("content", new XCData("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + payload))));
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + root.ToString(SaveOptions.DisableFormatting);
        }
    }
}
