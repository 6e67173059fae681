/*
 * Checks that Controls.ReadSPWithoutUI leaves Global.SettingModel untouched when no device file
 * exists. With a device, it takes the taxpayer code, name and device number from the device, and
 * the alias and sequence from the stored taxpayer row.
 */
using veltelix.DbHelper;
using veltelix.Model;
using Xunit;

namespace veltelix.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void ReadSPWithoutUIFillsTheSettingsFromTheDeviceAndKeepsThemWithoutOne()
        {
            Sandbox.Run(() =>
            {
                Controls controls = new Controls();
                Global.SettingModel.TaxpayerCode = "KEPT";
                controls.ReadSPWithoutUI();
                Assert.Equal("KEPT", Global.SettingModel.TaxpayerCode);

                // The row is stored before the device is plugged, keyed by the device's taxpayer
                // number, so the lookup finds it.
                SqliteHelper.Instance.AddTaxpayerInfo(new Taxpayerinfo { TaxpayerCode = Sandbox.TaxpayerNo, TaxpayerSeq = "S1", TaxpayerAlias = "Shop" });
                Sandbox.PlugDevice(1);
                controls.ReadSPWithoutUI();
                Assert.Equal("Shop", Global.SettingModel.TaxpayerAlias);
                Assert.Equal("S1", Global.TaxpayerSeq);
                Assert.Equal(Sandbox.TaxpayerNo, Global.SettingModel.TaxpayerCode);
                Assert.Equal("Test Co", Global.SettingModel.TaxpayerName);
                Assert.Equal(Sandbox.DeviceNo, Global.SettingModel.DeviceNo);
            });
        }
    }
}
