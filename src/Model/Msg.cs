/*
 * Result of DriveHelper.GetTaxInfo; on failure only MsgData is set, so Stype stays 0.
 */
namespace veltelix.Model
{
    /// <summary>
    /// 读税控设备的结果:MsgData非空时为失败原因
    /// </summary>
    public class Msg
    {
        public string MsgData { get; set; }
        public string DeviceNo { get; set; }
        public string TaxpayerNo { get; set; }
        public string TaxpayerName { get; set; }
        /// <summary>
        /// 设备类型 0,1,2
        /// </summary>
        public int Stype { get; set; }
    }
}
