using Xunit;
using XF_BrileRix.Common;

namespace XF_BrileRix.Tests
{
    [Collection("App")]
    public class FirmwareTests
    {
        // What AdminMenu/DeviceInfo check before they offer FirmwareUpgradePopup: the app's embedded images (FirmwareFolder
        // Resources) hold a main image for the reader's model mark and an IO and gateway image, newer than the reader stand-in's.
        [Fact]
        public void EmbeddedImagesAreNewerThanTheReadersFirmware()
        {
            DataController.SystemSettings.DeviceDownloadDir = "";
            DataController.SystemSettings.Device_Model = Evbevio.MODELS.MODEL_R;

            var main = Rutine.GetLatestFirmwareVersion(Evbevio.MODELS.MODEL_R, "9.1", Evbevio.MODELS_IO.MODEL_IO_BT);
            var io = Rutine.GetLatestFirmwareVersion(io: Evbevio.MODELS_IO.MODEL_IO_BT);
            var gateway = Rutine.GetLatestFirmwareVersion(null, null, null, true);

            Assert.Equal("SmartHandle_1_6_b190_model_R.imgmain", main.FileName);
            Assert.Equal(FirmwareFolder.Resources, main.Folder);
            Assert.True(Rutine.CompareFirmwareVersion("1.6.180", main) > 0);
            Assert.True(Rutine.CompareFirmwareVersion("1.2.50", io) > 0);
            Assert.True(Rutine.CompareFirmwareVersion("1.0.12", gateway) > 0);
            Assert.NotNull(typeof(Rutine).Assembly.GetManifestResourceStream("XF_BrileRix.Resources.firmware." + main.FileName));
        }
    }
}
