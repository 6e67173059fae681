/*
 * Reads the attached tax device through Driver.Read and copies its number, taxpayer number, name
 * and type into a Msg. When no device is found or reading throws, only MsgData is set, to the
 * reason, and the exception is logged; callers test MsgData to tell failure from success.
 */
using System;
using TaxDevice;
using veltelix.Model;

namespace veltelix.DriverHelper
{
    /// <summary>
    /// 读税控设备
    /// </summary>
    public class DriveHelper
    {
        /// <summary>
        /// 设备应答时返回其编号、纳税人与类型,MsgData为空;否则MsgData为原因
        /// </summary>
        public static Msg GetTaxInfo()
        {
            Msg msg = new Msg();
            try
            {
                DeviceInfo device = Driver.Read();
                if (device == null)
                {
                    msg.MsgData = "未检测到税控设备";
                    return msg;
                }
                msg.DeviceNo = device.DeviceNo;
                msg.TaxpayerNo = device.TaxpayerNo;
                msg.TaxpayerName = device.TaxpayerName;
                msg.Stype = device.Type;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("读取税控设备失败", ex);
                msg.MsgData = "读取税控设备失败:" + ex.Message;
            }
            return msg;
        }
    }
}
