// Stand-in for the tax-control device and its vendor driver, which are not rebuilt here.
// The device that is plugged in is the file device.json beside the program; no file means no device.
using System;
using System.IO;
using Newtonsoft.Json;

namespace TaxDevice
{
    public class DeviceInfo
    {
        public string DeviceNo { get; set; }
        public string TaxpayerNo { get; set; }
        public string TaxpayerName { get; set; }
        /// <summary>0, 1 or 2: the kind of device, which picks the invoicing database.</summary>
        public int Type { get; set; }
    }

    public static class Driver
    {
        /// <summary>The device that answers, or null when none is plugged in.</summary>
        public static DeviceInfo Read()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.json");
            return File.Exists(file) ? JsonConvert.DeserializeObject<DeviceInfo>(File.ReadAllText(file)) : null;
        }
    }
}
