/*
 * Builds request messages as plain strings: an envelope whose head holds a random session id, the
 * business name, the request time and a version, and whose content element holds an inner XML
 * document in a CDATA section. Callers reach it through the lazily created singleton Instance.
 * Each public method picks a business name from InterfaceType, supplies the inner payload and
 * hands both to RequestXml. The invoice builders serialize Fpkj arrays element by element,
 * appending each invoice's item list and then its QD list, and escape free-text fields with
 * SecurityElement.Escape. Nothing is parsed or validated; values go out as given.
 */
using veltelix.Model;
using System;
using System.Text;
using System.Linq;
using System.Net.Sockets;
using veltelix;
using System.Collections.Generic;
using System.Security;

namespace veltelix.XmlHelper
{
    /// <summary>
    /// xml报文封装类
    /// </summary>
    public class XmlBuilder
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        private XmlBuilder() { }
        /// <summary>
        /// volatile so that a thread seeing a non-null instance also sees it fully constructed,
        /// which the double-checked lock below relies on.
        /// </summary>
        private volatile static XmlBuilder instance = null;
        private static object lockHelper = new object();

        /// <summary>
        /// 静态实例
        /// </summary>
        public static XmlBuilder Instance
        {
            // The outer null check skips the lock once the instance exists; the inner one, inside
            // the lock, stops two threads that both saw null from creating two instances.
            get
            {
                if (instance == null)
                {
                    lock (lockHelper)
                    {
                        if (instance == null)
                            instance = new XmlBuilder();
                    }
                }
                return instance;
            }
        }
        /// <summary>
        /// 封装请求数据
        /// </summary>
        /// <param name="business">交易类型</param>
        /// <param name="content">加密后的数据</param>
        /// <param name="desc">原始数据</param>
        /// <returns></returns>
        private string RequestXml(string business, string content, string desc)
        {
            // Format "N" gives 32 hex digits without hyphens; a new id is made for each message,
            // even when two are built in the same second.
            var sessionId = Guid.NewGuid().ToString("N");
            var sb = new StringBuilder();
            // The declaration text, including the spaces around each =, is emitted exactly as
            // written; the inner declaration added with the content has no such spaces.
            sb.Append("<?xml version = \"1.0\" encoding = \"UTF-8\"?>");
            sb.Append("<root>");
            sb.Append("<head>");
            sb.Append("<sessionId>");
            sb.Append(sessionId);
            sb.Append("</sessionId>");
            sb.Append("<business>");
            sb.Append(business);
            sb.Append("</business>");
            sb.Append("<requestTime>");
            // Local time in yyyy-MM-dd HH:mm:ss, with no zone offset.
            sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.Append("</requestTime>");
            sb.Append("<version>");
            sb.Append("1.0");
            sb.Append("</version>");
            sb.Append("</head>");
            sb.Append("<body>");
            sb.Append("<dataDesc>");
            // zipCode, encryptCode and signCode are fixed literals, and signData and signKey are
            // always empty; no caller of this private method can change them.
            sb.Append("<zipCode>");
            sb.Append("0");
            sb.Append("</zipCode>");
            sb.Append("<encryptCode>");
            sb.Append("0");
            sb.Append("</encryptCode>");
            sb.Append("<codeType>");
            sb.Append("UTF-8");
            sb.Append("</codeType>");
            sb.Append("<digesData>");
            // desc is inserted without escaping. Every public builder in this class passes the
            // same InterfaceType name here as it passes for business.
            sb.Append(desc);
            sb.Append("</digesData>");
            sb.Append("</dataDesc>");
            sb.Append("<signDesc>");
            sb.Append("<signCode>");
            sb.Append("0");
            sb.Append("</signCode>");
            sb.Append("<signData>");
            sb.Append("</signData>");
            sb.Append("<signKey>");
            sb.Append("</signKey>");
            sb.Append("</signDesc>");
            sb.Append("<content>");
            // Content is prefixed with its own XML declaration and wrapped in CDATA, so the inner
            // markup travels as text and is not parsed as part of the envelope. CDATA ends at the
            // first "]]>", so content must not contain that sequence. Escaped fields cannot
            // produce it, because Escape turns > into &gt;.
            sb.Append("<![CDATA[<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + content + "]]>");
            sb.Append("</content>");
            sb.Append("</body>");
            sb.Append("</root>");
            // The whole message is one string with no line breaks or indentation.
            return sb.ToString();
        }

        /// <summary>
        /// 测试操作员请求信息
        /// </summary>
        /// <returns></returns>
        public string SystemTestRequest()
        {
            // Empty content still produces a CDATA section, holding only the inner XML
            // declaration.
            return RequestXml(InterfaceType.SystemTest.ToString(), "", InterfaceType.SystemTest.ToString());
        }

        /// <summary>
        /// 获取系统注册码
        /// </summary>
        /// <returns></returns>
        public string GetSysPublickeyRequest()
        {
            // This request and the next two send fixed payloads; the parameter request sends an
            // empty UpdateDate.
            return RequestXml(InterfaceType.GetSysPublickey.ToString(), "<SystemInfoRequest></SystemInfoRequest>", InterfaceType.GetSysPublickey.ToString());
        }
        /// <summary>
        /// 获取系统时间请求报文
        /// </summary>
        /// <returns></returns>
        public string GetSysTimeRequest()
        {
            return RequestXml(InterfaceType.GetSysTime.ToString(), "<SysTimeInfoRequest></SysTimeInfoRequest>", InterfaceType.GetSysTime.ToString());
        }

        /// <summary>
        /// 获取系统参数信息
        /// </summary>
        /// <returns></returns>
        public string GetSysParameterRequest()
        {
            return RequestXml(InterfaceType.GetSysParameter.ToString(), "<SysSettingsInfoRequest><UpdateDate></UpdateDate></SysSettingsInfoRequest>", InterfaceType.GetSysParameter.ToString());
        }
        /// <summary>
        /// 纳税人及税控设备信息保存
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string TaxpayerInfoSaveRequest(Taxpayerinfo info)
        {
            // Fields go out in this order inside TaxpayerInfoRequest; a null unescaped field
            // becomes an empty element, because appending a null string adds nothing.
            StringBuilder sbContent = new StringBuilder();
            sbContent.Append("<TaxpayerInfoRequest>");
            sbContent.Append("<TaxpayerSeq>");
            sbContent.Append(info.TaxpayerSeq);
            sbContent.Append("</TaxpayerSeq>");
            sbContent.Append("<TaxpayerCode>");
            sbContent.Append(info.TaxpayerCode);
            sbContent.Append("</TaxpayerCode>");
            sbContent.Append("<TaxDeviceNo>");
            sbContent.Append(info.TaxDeviceNo);
            sbContent.Append("</TaxDeviceNo>");
            sbContent.Append("<TaxpayerName>");
            sbContent.Append(XmlEscape(info.TaxpayerName));
            sbContent.Append("</TaxpayerName>");
            sbContent.Append("<TaxpayerName2>");
            // The name and the alias are escaped with SecurityElement.Escape, which replaces &, <,
            // >, " and '. The other taxpayer fields are codes and dates, appended as given.
            sbContent.Append(XmlEscape(info.TaxpayerAlias));
            sbContent.Append("</TaxpayerName2>");
            sbContent.Append("<UpdateDate>");
            sbContent.Append(info.UpdateDate);
            sbContent.Append("</UpdateDate>");
            sbContent.Append("</TaxpayerInfoRequest>");
            return RequestXml(InterfaceType.TaxpayerSave.ToString(), sbContent.ToString(), InterfaceType.TaxpayerSave.ToString());
        }

        /// <summary>
        /// xml转义实体
        /// </summary>
        /// <param name="strVal"></param>
        /// <returns></returns>
        private string XmlEscape(string strVal)
        {
            // SecurityElement.Escape returns null for null input, and appending null adds nothing,
            // so a null text field yields an empty element rather than an exception.
            return SecurityElement.Escape(strVal);

        }


        /// <summary>
        /// 发票信息保存
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string InvoiceListRequest(Fpkj[] infos)
        {
            // Upload and cancel requests share the same body builder; only the business name
            // differs.
            string content = GetFpkjXml(infos);
            return RequestXml(InterfaceType.InvoiceInfoUpload.ToString(), content, InterfaceType.InvoiceInfoUpload.ToString());
        }

        /// <summary>
        /// 发票作废
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string ZfInvoiceListRequest(Fpkj[] infos)
        {
            // A cancel request carries the same full serialization as an upload, with every
            // invoice field and both item lists.
            string content = GetFpkjXml(infos);
            return RequestXml(InterfaceType.InvoiceInfoCancel.ToString(), content, InterfaceType.InvoiceInfoCancel.ToString());
        }

        /// <summary>
        /// Produces one Invoice element per array entry, in array order. An empty array gives just
        /// &lt;InvoiceList&gt;&lt;/InvoiceList&gt;; a null array, or a null FpkjmxItems or
        /// FpkjqdItems on any invoice, throws once its loop is reached.
        /// </summary>
        private string GetFpkjXml(Fpkj[] infos)
        {
            var sbTemp = new StringBuilder();
            sbTemp.Append("<InvoiceList>");
            // Text entered by people (names, addresses, bank accounts, the remark, goods names,
            // specifications and units) is escaped; codes, dates and amounts are appended as given.
            // The element order here is the order sent.
            foreach (var info in infos)
            {
                sbTemp.Append("<Invoice>");
                sbTemp.Append("<FPZL_DM>");
                sbTemp.Append(info.fpzldm);
                sbTemp.Append("</FPZL_DM>");
                sbTemp.Append("<FPDM>");
                sbTemp.Append(info.fpdm);
                sbTemp.Append("</FPDM>");
                sbTemp.Append("<FPHM>");
                sbTemp.Append(info.fphm);
                sbTemp.Append("</FPHM>");
                sbTemp.Append("<KPJH>");
                sbTemp.Append(info.kpjh);
                sbTemp.Append("</KPJH>");
                sbTemp.Append("<SKPBH>");
                sbTemp.Append(info.skpbh);
                sbTemp.Append("</SKPBH>");
                sbTemp.Append("<SKM>");//密文
                sbTemp.Append(info.skm);
                sbTemp.Append("</SKM>");
                sbTemp.Append("<KPRQ>");
                sbTemp.Append(info.kprq);
                sbTemp.Append("</KPRQ>");
                // Amounts and rates are appended through StringBuilder.Append, so their text is
                // whatever that overload gives for the field's type; no rounding or formatting
                // happens here.
                sbTemp.Append("<HJJE>");
                sbTemp.Append(info.hjje);
                sbTemp.Append("</HJJE>");
                sbTemp.Append("<SL>");
                sbTemp.Append(info.sl);
                sbTemp.Append("</SL>");
                sbTemp.Append("<SE>");
                sbTemp.Append(info.se);
                sbTemp.Append("</SE>");
                sbTemp.Append("<JSHJ>");
                sbTemp.Append(info.jshj);
                sbTemp.Append("</JSHJ>");
                sbTemp.Append("<FPZT>");
                sbTemp.Append(info.fpzt);
                sbTemp.Append("</FPZT>");
                sbTemp.Append("<KPR>");
                sbTemp.Append(XmlEscape(info.kpr));
                sbTemp.Append("</KPR>");
                sbTemp.Append("<ZYSPMC>");
                sbTemp.Append(XmlEscape(info.zyspmc));
                sbTemp.Append("</ZYSPMC>");
                // The GF_ and XF_ groups each emit four elements in the same order and escape
                // every value except the NSRSBH one.
                sbTemp.Append("<GF_NSRMC>");
                sbTemp.Append(XmlEscape(info.gf_nsrmc));
                sbTemp.Append("</GF_NSRMC>");
                sbTemp.Append("<GF_NSRSBH>");
                sbTemp.Append(info.gf_nsrsbh);
                sbTemp.Append("</GF_NSRSBH>");
                sbTemp.Append("<GF_DZDH>");
                sbTemp.Append(XmlEscape(info.gf_dzdh));
                sbTemp.Append("</GF_DZDH>");
                sbTemp.Append("<GF_YHZH>");
                sbTemp.Append(XmlEscape(info.gf_yhzh));
                sbTemp.Append("</GF_YHZH>");
                sbTemp.Append("<XF_NSRMC>");
                sbTemp.Append(XmlEscape(info.xf_nsrmc));
                sbTemp.Append("</XF_NSRMC>");
                sbTemp.Append("<XF_NSRSBH>");
                sbTemp.Append(info.xf_nsrsbh);
                sbTemp.Append("</XF_NSRSBH>");
                sbTemp.Append("<XF_DZDH>");
                sbTemp.Append(XmlEscape(info.xf_dzdh));
                sbTemp.Append("</XF_DZDH>");
                sbTemp.Append("<XF_YHZH>");
                sbTemp.Append(XmlEscape(info.xf_yhzh));
                sbTemp.Append("</XF_YHZH>");
                sbTemp.Append("<XSBM>");
                sbTemp.Append(info.xsbm);
                sbTemp.Append("</XSBM>");
                sbTemp.Append("<YDXS_BZ>");
                sbTemp.Append(info.ydxs_bz);
                sbTemp.Append("</YDXS_BZ>");
                sbTemp.Append("<JMBBH>");
                sbTemp.Append(info.jmbbh);
                sbTemp.Append("</JMBBH>");
                sbTemp.Append("<SPSM>");
                sbTemp.Append(info.spsm);
                sbTemp.Append("</SPSM>");
                sbTemp.Append("<JZPZHM>");
                sbTemp.Append(info.jzpzhm);
                sbTemp.Append("</JZPZHM>");
                sbTemp.Append("<BZ>");
                sbTemp.Append(XmlEscape(info.bz));
                sbTemp.Append("</BZ>");
                sbTemp.Append("<FHR>");
                sbTemp.Append(XmlEscape(info.fhr));
                sbTemp.Append("</FHR>");
                sbTemp.Append("<SKR>");
                sbTemp.Append(XmlEscape(info.skr));
                sbTemp.Append("</SKR>");
                sbTemp.Append("<QDBZ>");
                sbTemp.Append(info.qdbz);
                sbTemp.Append("</QDBZ>");
                // XSDJBH through SSYF are appended as given; ZFR below is the next escaped field.
                sbTemp.Append("<XSDJBH>");
                sbTemp.Append(info.xsdjbh);
                sbTemp.Append("</XSDJBH>");
                sbTemp.Append("<GFBH>");
                sbTemp.Append(info.gfbh);
                sbTemp.Append("</GFBH>");
                sbTemp.Append("<BMBH>");
                sbTemp.Append(info.bmbh);
                sbTemp.Append("</BMBH>");
                sbTemp.Append("<SPBH>");
                sbTemp.Append(info.spbh);
                sbTemp.Append("</SPBH>");
                sbTemp.Append("<JYM>");
                sbTemp.Append(info.jym);
                sbTemp.Append("</JYM>");
                sbTemp.Append("<XZBZ>");
                sbTemp.Append(info.xzbz);
                sbTemp.Append("</XZBZ>");
                sbTemp.Append("<PZLB>");
                sbTemp.Append(info.pzlb);
                sbTemp.Append("</PZLB>");
                sbTemp.Append("<PZHM>");
                sbTemp.Append(info.pzhm);
                sbTemp.Append("</PZHM>");
                sbTemp.Append("<PZYWH>");
                sbTemp.Append(info.pzywh);
                sbTemp.Append("</PZYWH>");
                sbTemp.Append("<PZZT>");
                sbTemp.Append(info.pzzt);
                sbTemp.Append("</PZZT>");
                sbTemp.Append("<PZRQ>");
                sbTemp.Append(info.pzrq);
                sbTemp.Append("</PZRQ>");
                sbTemp.Append("<YFPDM>");
                sbTemp.Append(info.yfpdm);
                sbTemp.Append("</YFPDM>");
                sbTemp.Append("<YFPHM>");
                sbTemp.Append(info.yfphm);
                sbTemp.Append("</YFPHM>");
                sbTemp.Append("<TZDBH>");
                sbTemp.Append(info.tzdbh);
                sbTemp.Append("</TZDBH>");
                sbTemp.Append("<SSYF>");
                sbTemp.Append(info.ssyf);
                sbTemp.Append("</SSYF>");
                // After ZFR, the ZFRQ value and the flag fields up to ZFBZ are appended as given.
                sbTemp.Append("<ZFR>");
                sbTemp.Append(XmlEscape(info.zfr));
                sbTemp.Append("</ZFR>");
                sbTemp.Append("<ZFRQ>");
                sbTemp.Append(info.zfrq);
                sbTemp.Append("</ZFRQ>");
                sbTemp.Append("<CSBZ>");
                sbTemp.Append(info.csbz);
                sbTemp.Append("</CSBZ>");
                sbTemp.Append("<CSRQ>");
                sbTemp.Append(info.csrq);
                sbTemp.Append("</CSRQ>");
                sbTemp.Append("<BSQ>");
                sbTemp.Append(info.bsq);
                sbTemp.Append("</BSQ>");
                sbTemp.Append("<BSBZ>");
                sbTemp.Append(info.bsbz);
                sbTemp.Append("</BSBZ>");
                sbTemp.Append("<DYBZ>");
                sbTemp.Append(info.dybz);
                sbTemp.Append("</DYBZ>");
                sbTemp.Append("<DJBZ>");
                sbTemp.Append(info.djbz);
                sbTemp.Append("</DJBZ>");
                sbTemp.Append("<WKBZ>");
                sbTemp.Append(info.wkbz);
                sbTemp.Append("</WKBZ>");
                sbTemp.Append("<XFBZ>");
                sbTemp.Append(info.xfbz);
                sbTemp.Append("</XFBZ>");
                sbTemp.Append("<DYQZ>");
                sbTemp.Append(info.dyqz);
                sbTemp.Append("</DYQZ>");
                sbTemp.Append("<NCPBZ>");
                sbTemp.Append(info.ncpbz);
                sbTemp.Append("</NCPBZ>");
                sbTemp.Append("<BBH>");
                sbTemp.Append(info.bbh);
                sbTemp.Append("</BBH>");
                sbTemp.Append("<SLBZ>");
                sbTemp.Append(info.slbz);
                sbTemp.Append("</SLBZ>");
                sbTemp.Append("<SPSM_BM>");
                sbTemp.Append(info.spsm_bm);
                sbTemp.Append("</SPSM_BM>");
                // SKSBLX comes from Global.CurrentType, not from the invoice, so every invoice in
                // a message carries that global value as it stands when the invoice is built.
                sbTemp.Append("<SKSBLX>");
                sbTemp.Append(Global.CurrentType);
                sbTemp.Append("</SKSBLX>");
                sbTemp.Append("<ZFBZ>");
                sbTemp.Append(info.zfbz);
                sbTemp.Append("</ZFBZ>");
                // Item details follow the scalar fields; the QD list is appended after this list
                // closes, still inside the same Invoice.
                sbTemp.Append("<InvoiceItemList>");
                // Items are written in list order; an empty list gives an empty InvoiceItemList.
                foreach (var mx in info.FpkjmxItems)
                {
                    sbTemp.Append("<InvoiceItem>");
                    // Each item repeats FPZL_DM, FPDM and FPHM from its own fields, not from the
                    // invoice-level values above, so nothing here forces them to match.
                    sbTemp.Append("<FPZL_DM>");
                    sbTemp.Append(mx.fpzldm);
                    sbTemp.Append("</FPZL_DM>");
                    sbTemp.Append("<FPDM>");
                    sbTemp.Append(mx.fpdm);
                    sbTemp.Append("</FPDM>");
                    sbTemp.Append("<FPHM>");
                    sbTemp.Append(mx.fphm);
                    sbTemp.Append("</FPHM>");
                    sbTemp.Append("<FPMXXH>");
                    sbTemp.Append(mx.fpmxxh);
                    sbTemp.Append("</FPMXXH>");
                    sbTemp.Append("<FPHXZ>");
                    sbTemp.Append(mx.fphxz);
                    sbTemp.Append("</FPHXZ>");
                    // JE, SL and SE come from the item, not from the invoice's HJJE, SL and SE.
                    sbTemp.Append("<JE>");
                    sbTemp.Append(mx.je);
                    sbTemp.Append("</JE>");
                    sbTemp.Append("<SL>");
                    sbTemp.Append(mx.sl);
                    sbTemp.Append("</SL>");
                    sbTemp.Append("<SE>");
                    sbTemp.Append(mx.se);
                    sbTemp.Append("</SE>");
                    sbTemp.Append("<SPMC>");
                    sbTemp.Append(XmlEscape(mx.spmc));
                    sbTemp.Append("</SPMC>");
                    sbTemp.Append("<SPSM>");
                    sbTemp.Append(mx.spsm);
                    sbTemp.Append("</SPSM>");
                    sbTemp.Append("<GGXH>");
                    sbTemp.Append(XmlEscape(mx.ggxh));
                    sbTemp.Append("</GGXH>");
                    sbTemp.Append("<JLDW>");
                    sbTemp.Append(XmlEscape(mx.jldw));
                    sbTemp.Append("</JLDW>");
                    sbTemp.Append("<SPSL>");
                    sbTemp.Append(mx.spsl);
                    sbTemp.Append("</SPSL>");
                    sbTemp.Append("<SPDJ>");
                    sbTemp.Append(mx.spdj);
                    sbTemp.Append("</SPDJ>");
                    sbTemp.Append("<HSBZ>");
                    sbTemp.Append(mx.hsbz);
                    sbTemp.Append("</HSBZ>");
                    sbTemp.Append("<SPBM>");
                    sbTemp.Append(mx.spbm);
                    sbTemp.Append("</SPBM>");
                    sbTemp.Append("<XSDJBH>");
                    sbTemp.Append(mx.xsdjbh);
                    sbTemp.Append("</XSDJBH>");
                    sbTemp.Append("<DJMXXH>");
                    sbTemp.Append(mx.djmxxh);
                    sbTemp.Append("</DJMXXH>");
                    // HSDJ and HSJE come from the item here, whereas the QD list always sends them
                    // empty.
                    sbTemp.Append("<HSDJ>");
                    sbTemp.Append(mx.hsdj);
                    sbTemp.Append("</HSDJ>");
                    sbTemp.Append("<HSJE>");
                    sbTemp.Append(mx.hsje);
                    sbTemp.Append("</HSJE>");
                    sbTemp.Append("<SCBM>");
                    sbTemp.Append(mx.scbm);
                    sbTemp.Append("</SCBM>");
                    sbTemp.Append("<MSLX>"); //免税类型
                    sbTemp.Append(mx.mslx);
                    sbTemp.Append("</MSLX>");
                    sbTemp.Append("<YHZCBZ>"); //优惠政策标志
                    sbTemp.Append(mx.yhzcbz);
                    sbTemp.Append("</YHZCBZ>");
                    sbTemp.Append("<YHZC>"); //优惠政策
                    sbTemp.Append(mx.yhzc);
                    sbTemp.Append("</YHZC>");
                    // QDBZ appears on these items but not on QD list items.
                    sbTemp.Append("<QDBZ>");
                    sbTemp.Append(mx.qdbz);
                    sbTemp.Append("</QDBZ>");
                    sbTemp.Append("</InvoiceItem>");
                }
                sbTemp.Append("</InvoiceItemList>"); //结束发票明细XML

                // Built by a separate StringBuilder and appended whole, so its elements sit after
                // InvoiceItemList within this Invoice.
                sbTemp.Append(GetFpkjqdXml(info.FpkjqdItems));

                sbTemp.Append("</Invoice>");
            }
            // The list closes after the last invoice; the callers pass the returned string to
            // RequestXml as the content.
            sbTemp.Append("</InvoiceList>");
            return sbTemp.ToString();
        }

        /// <summary>
        /// 封装清单明细XML
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private string GetFpkjqdXml(List<Fpkjmx> items)
        {
            // Serializes the QD items under InvoiceQDList using the same InvoiceItem tag and
            // element names as the item list. GetFpkjXml calls it once per invoice. A null list
            // throws; an empty one gives <InvoiceQDList></InvoiceQDList>.
            var sbTemp_ = new StringBuilder();

            sbTemp_.Append("<InvoiceQDList>");
            foreach (var mx in items)
            {
                sbTemp_.Append("<InvoiceItem>");
                sbTemp_.Append("<FPZL_DM>");
                sbTemp_.Append(mx.fpzldm);
                sbTemp_.Append("</FPZL_DM>");
                sbTemp_.Append("<FPDM>");
                sbTemp_.Append(mx.fpdm);
                sbTemp_.Append("</FPDM>");
                sbTemp_.Append("<FPHM>");
                sbTemp_.Append(mx.fphm);
                sbTemp_.Append("</FPHM>");
                sbTemp_.Append("<FPMXXH>");
                sbTemp_.Append(mx.fpmxxh);
                sbTemp_.Append("</FPMXXH>");
                sbTemp_.Append("<FPHXZ>");
                sbTemp_.Append(mx.fphxz);
                sbTemp_.Append("</FPHXZ>");
                sbTemp_.Append("<JE>");
                sbTemp_.Append(mx.je);
                sbTemp_.Append("</JE>");
                sbTemp_.Append("<SL>");
                sbTemp_.Append(mx.sl);
                sbTemp_.Append("</SL>");
                sbTemp_.Append("<SE>");
                sbTemp_.Append(mx.se);
                sbTemp_.Append("</SE>");
                // SPMC, GGXH and JLDW are escaped here, as in the item list; the other values are
                // appended as given.
                sbTemp_.Append("<SPMC>");
                sbTemp_.Append(XmlEscape(mx.spmc));
                sbTemp_.Append("</SPMC>");
                sbTemp_.Append("<SPSM>");       //商品税目
                sbTemp_.Append(mx.spsm);
                sbTemp_.Append("</SPSM>");
                sbTemp_.Append("<GGXH>");
                sbTemp_.Append(XmlEscape(mx.ggxh));
                sbTemp_.Append("</GGXH>");
                sbTemp_.Append("<JLDW>");
                sbTemp_.Append(XmlEscape(mx.jldw));
                sbTemp_.Append("</JLDW>");
                sbTemp_.Append("<SPSL>");
                sbTemp_.Append(mx.spsl);
                sbTemp_.Append("</SPSL>");
                sbTemp_.Append("<SPDJ>");
                sbTemp_.Append(mx.spdj);
                sbTemp_.Append("</SPDJ>");
                sbTemp_.Append("<HSBZ>");
                sbTemp_.Append(mx.hsbz);
                sbTemp_.Append("</HSBZ>");
                sbTemp_.Append("<SPBM>");
                sbTemp_.Append(mx.spbm);
                sbTemp_.Append("</SPBM>");
                sbTemp_.Append("<XSDJBH>");
                sbTemp_.Append(mx.xsdjbh);
                sbTemp_.Append("</XSDJBH>");
                sbTemp_.Append("<DJMXXH>");
                sbTemp_.Append(mx.djmxxh);
                sbTemp_.Append("</DJMXXH>");
                sbTemp_.Append("<HSDJ>");
                // HSDJ and HSJE are written empty for every QD item, whatever the item holds.
                sbTemp_.Append("");
                sbTemp_.Append("</HSDJ>");
                sbTemp_.Append("<HSJE>");
                sbTemp_.Append("");
                sbTemp_.Append("</HSJE>");
                sbTemp_.Append("<SCBM>");
                sbTemp_.Append(mx.scbm);
                sbTemp_.Append("</SCBM>");
                sbTemp_.Append("<MSLX>"); //免税类型
                sbTemp_.Append(mx.mslx);
                sbTemp_.Append("</MSLX>");
                sbTemp_.Append("<YHZCBZ>"); //优惠政策标志
                sbTemp_.Append(mx.yhzcbz);
                sbTemp_.Append("</YHZCBZ>");
                // Each QD item closes after YHZC, whereas the item-list layout goes on to QDBZ.
                sbTemp_.Append("<YHZC>"); //优惠政策
                sbTemp_.Append(mx.yhzc);
                sbTemp_.Append("</YHZC>");
                sbTemp_.Append("</InvoiceItem>");
            }
            sbTemp_.Append("</InvoiceQDList>"); //结束发票清单明细XML
            // Returned as a fragment with no declaration, ready to be appended inside the current
            // Invoice element.
            return sbTemp_.ToString();
        }
    }
}
