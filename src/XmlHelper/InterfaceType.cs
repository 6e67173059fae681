/*
 * Lists the transaction types of messages sent to the invoice service.
 */
namespace veltelix.XmlHelper
{
    /// <summary>
    /// 报文交易类型
    /// </summary>
    public enum InterfaceType
    {
        SystemTest,
        GetSysPublickey,
        GetSysTime,
        GetSysParameter,
        TaxpayerSave,
        InvoiceInfoUpload,
        InvoiceInfoCancel
    }
}
