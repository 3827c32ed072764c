/*
 * Rutine members for the firmware the app can load onto a reader: the newest file bundled with
 * the app (embedded as XF_BrileRix.Resources.firmware.<file name>) or put in the phone's download
 * folder, found by the file names FirmwareUpgradePopup and TcpDebugList use:
 * SmartHandle_<major>_<minor>_b<build>_model_<mark>[_BEP<nn>].<imgmain|imgio|imggw>.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace XF_BrileRix.Common
{
    public static partial class Rutine
    {
        const string FirmwareResourcePrefix = "XF_BrileRix.Resources.firmware.";

        static readonly Regex FirmwareFileName = new Regex(@"^SmartHandle_(\d+)_(\d+)_b(\d+)_model_([A-Za-z0-9]+?)(?:_BEP(\d+))?\.(imgmain|imgio|imggw)$");

        /// <summary>
        /// The newest firmware file for the main module of the given model (.imgmain with that
        /// model's mark), for the IO module when no model is given (.imgio) or for the gateway
        /// (.imggw). A BEP ("17", or the fingerprint module version "17.2") leaves out files built
        /// for another BEP. Null when the app has no such file.
        /// </summary>
        public static FirmwareFile GetLatestFirmwareVersion(Evbevio.MODELS? model = null, string bep = null, Evbevio.MODELS_IO? io = null, bool gateway = false)
        {
            string extension = gateway ? "imggw" : model != null ? "imgmain" : "imgio";
            string mark = model != null ? FirmwareModelMark(model.Value) : null;
            int? bepMajor = int.TryParse(bep?.Split('.')[0], out int b) ? b : (int?)null;

            var files = typeof(Rutine).Assembly.GetManifestResourceNames()
                .Where(n => n.StartsWith(FirmwareResourcePrefix))
                .Select(n => (Name: n.Substring(FirmwareResourcePrefix.Length), Folder: FirmwareFolder.Resources));

            string downloads = DataController.SystemSettings.DeviceDownloadDir;
            if (!string.IsNullOrEmpty(downloads) && Directory.Exists(downloads))
                files = files.Concat(Directory.GetFiles(downloads).Select(f => (Name: Path.GetFileName(f), Folder: FirmwareFolder.Downloads)));

            FirmwareFile latest = null;
            foreach (var (name, folder) in files)
            {
                var match = FirmwareFileName.Match(name);
                if (!match.Success || match.Groups[6].Value != extension)
                    continue;
                if (model != null && !string.Equals(match.Groups[4].Value, mark, System.StringComparison.OrdinalIgnoreCase))
                    continue;
                int fileBep = match.Groups[5].Success ? int.Parse(match.Groups[5].Value) : 0;
                if (bepMajor != null && match.Groups[5].Success && fileBep != bepMajor)
                    continue;

                int[] versionArray = { int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value) };
                var file = new FirmwareFile
                {
                    FileName = name,
                    Folder = folder,
                    Version = string.Join(".", versionArray),
                    VersionArray = versionArray,
                    Extension = "." + extension,
                    BepVersion = fileBep,
                    ModelIO = io ?? Evbevio.MODELS_IO.UNDEFINED,
                    Gateway = gateway
                };

                if (latest == null || CompareFirmwareVersion(latest.Version, file.Version) > 0)
                    latest = file;
            }

            return latest;
        }

        /// <summary>
        /// As CompareFirmwareVersion(string, string) with the file's version; no file counts as
        /// nothing newer (0).
        /// </summary>
        public static int CompareFirmwareVersion(string a, FirmwareFile b)
        {
            return b == null ? 0 : CompareFirmwareVersion(a, b.Version);
        }

        /// <summary>
        /// The model mark in firmware file names, as SystemSettingsViewModel.DeviceModelMark gives
        /// it for the connected reader.
        /// </summary>
        static string FirmwareModelMark(Evbevio.MODELS model)
        {
            switch (model)
            {
                case Evbevio.MODELS.MODEL_K_LED:
                case Evbevio.MODELS.MODEL_K:
                    return "K";
                case Evbevio.MODELS.MODEL_K_FLEX_LED:
                case Evbevio.MODELS.MODEL_K_FLEX:
                    return "K2";
                case Evbevio.MODELS.MODEL_R_LED:
                case Evbevio.MODELS.MODEL_R:
                    return "R";
                case Evbevio.MODELS.MODEL_R_FLEX_LED:
                case Evbevio.MODELS.MODEL_R_FLEX:
                    return "R2";
                case Evbevio.MODELS.MODEL_RS_LED:
                case Evbevio.MODELS.MODEL_RS:
                    return "Rs";
                default:
                    return null;
            }
        }
    }
}
