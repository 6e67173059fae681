/*
 * Holds the edited settings and converts them into the two forms the local database stores: a
 * Taxpayerinfo row and the system-parameter list. ToSysparaList carries only WebServiceUrl, so the
 * other values, Interval and IsAuto among them, are not saved through it.
 */
using System.Collections.Generic;

namespace veltelix.Model
{
    /// <summary>
    /// 系统设置
    /// </summary>
    public class SettingModel
    {
        /// <summary>
        /// 发票服务地址
        /// </summary>
        public string WebServiceUrl { get; set; }
        public string TaxpayerCode { get; set; }
        public string TaxpayerName { get; set; }
        public string TaxpayerAlias { get; set; }
        /// <summary>
        /// 税控设备编号
        /// </summary>
        public string DeviceNo { get; set; }
        public string UpdateTime { get; set; }
        /// <summary>
        /// 自动上传间隔(分钟)
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// 是否自动上传:"1"是
        /// </summary>
        public string IsAuto { get; set; }

        /// <summary>
        /// The sequence number and update date come from the caller, and DeviceNo becomes
        /// TaxDeviceNo.
        /// </summary>
        public Taxpayerinfo ToTaxPayerInfo(string taxpayerSeq, string updateDate)
        {
            return new Taxpayerinfo
            {
                TaxpayerSeq = taxpayerSeq,
                TaxpayerCode = TaxpayerCode,
                TaxpayerName = TaxpayerName,
                TaxpayerAlias = TaxpayerAlias,
                TaxDeviceNo = DeviceNo,
                UpdateDate = updateDate
            };
        }

        /// <summary>
        /// 需要保存的系统参数
        /// </summary>
        public List<Syspara> ToSysparaList()
        {
            return new List<Syspara> { new Syspara { Key = "WebServiceUrl", Value = WebServiceUrl } };
        }
    }
}
