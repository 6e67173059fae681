/*
 * Posts an XML request to the configured service URL and unpacks the reply envelope. Send does the
 * HTTP POST and checks the envelope; the two public methods read their results from the inner
 * content element, either a taxpayer sequence and time or the invoices the service accepted.
 * Failures come back as false. A network error or an unparseable reply is logged and leaves the
 * message empty, while a non-success returnCode gives the service's returnMessage.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace veltelix.XmlHelper
{
    /// <summary>
    /// 向发票服务(Global.SettingModel.WebServiceUrl)发送报文并解析应答。
    /// 应答与请求同一信封:root/head 中 returnCode("0000"为成功)与 returnMessage,body/content 的 CDATA 中为应答数据。
    /// </summary>
    public class XmlService
    {
        /// <summary>
        /// returnCode must equal this text exactly; a missing returnCode reads as null and counts
        /// as failure.
        /// </summary>
        private const string SuccessCode = "0000";

        private XmlService() { }

        public static readonly XmlService Instance = new XmlService();

        /// <summary>
        /// 纳税人保存:成功时返回服务给出的 TaxpayerSeq 与时间;失败时 responseSeq 为服务的错误信息,无应答时为空
        /// </summary>
        public bool GetResponseSeqForTaxpayerInfoSaveRequest(string requestXml, out string responseSeq, out string responseTime)
        {
            responseTime = "";
            XElement content;
            // responseSeq doubles as the error text from Send when the call fails.
            if (!Send(requestXml, out content, out responseSeq))
            {
                return false;
            }
            // The explicit string cast gives null for a missing element, so a reply without
            // TaxpayerSeq still returns true, with a null sequence.
            responseSeq = (string)content.Element("TaxpayerSeq");
            responseTime = (string)content.Element("UpdateDate");
            return true;
        }

        /// <summary>
        /// 发票上传或作废:dict 为服务接受的发票,键为 fpdm~fphm,值为其开票日期或作废日期
        /// </summary>
        public bool GetResponseForInvoiceListRequest(string requestXml, out Dictionary<string, DateTime> dict, out string responseSeq)
        {
            // The dictionary is created before sending, so on failure it is empty, not null.
            dict = new Dictionary<string, DateTime>();
            XElement content;
            if (!Send(requestXml, out content, out responseSeq))
            {
                return false;
            }
            foreach (XElement invoice in content.Elements("Invoice"))
            {
                // FPDM "1100" and FPHM "0001" give the key "1100~0001"; a repeated key keeps the
                // last date. A date text that is not a valid date makes Convert.ToDateTime throw,
                // and nothing here catches it, so it reaches the caller.
                dict[(string)invoice.Element("FPDM") + "~" + (string)invoice.Element("FPHM")] = Convert.ToDateTime((string)invoice.Element("RQ"));
            }
            return true;
        }

        /// <summary>
        /// 发送报文;成功时 content 为应答数据的根元素,失败时 message 为错误信息(无应答时为空)
        /// </summary>
        private bool Send(string requestXml, out XElement content, out string message)
        {
            content = null;
            message = "";
            string reply;
            try
            {
                // UploadString sends a POST and throws on a failed request or an error status,
                // which ends up as false with an empty message.
                using (WebClient client = new WebClient())
                {
                    // The encoding applies both to the request body sent and to the reply text
                    // decoded.
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                    reply = client.UploadString(Global.SettingModel.WebServiceUrl, requestXml);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("XmlService.Send error", ex);
                return false;
            }
            try
            {
                // A reply that is not XML or has no head or body element throws here and is caught
                // below, giving false with an empty message.
                XElement root = XElement.Parse(reply);
                XElement head = root.Element("head");
                if ((string)head.Element("returnCode") != SuccessCode)
                {
                    message = (string)head.Element("returnMessage");
                    return false;
                }
                // The content element's text, its CDATA, is parsed as a separate XML document, and
                // that document's root becomes content.
                content = XElement.Parse((string)root.Element("body").Element("content"));
                return true;
            }
            catch (Exception ex)
            {
                // The whole reply text is written to the log to help diagnose malformed answers.
                LogHelper.ErrorLog("XmlService.Send bad reply:" + reply, ex);
                return false;
            }
        }
    }
}
