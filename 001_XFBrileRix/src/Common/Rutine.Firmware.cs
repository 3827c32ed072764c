/*
 * Rutine's firmware lookup: the newest image of a kind among the embedded resources
 * (XF_BrileRix.Resources.firmware.*) and the download folder, and the version comparison with such
 * a file. Image names: SmartHandle_<major>_<minor>_b<build>_model_<mark>[_BEP<n>].imgmain / .imgio / .imggw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace XF_BrileRix.Common
{
    public static partial class Rutine
    {
        private const string FirmwareResourcePrefix = "XF_BrileRix.Resources.firmware.";
        private static readonly Regex FirmwareName = new Regex(@"^SmartHandle_(\d+)_(\d+)_b(\d+)_model_([A-Za-z0-9]+)(?:_BEP(\d+))?\.(imgmain|imgio|imggw)$");

        /// <summary>No file counts as "nothing newer": 0.</summary>
        public static int CompareFirmwareVersion(string current, FirmwareFile latest)
        {
            return latest == null ? 0 : CompareFirmwareVersion(current, latest.Version);
        }

        /// <summary>
        /// The newest main image (model given: for this reader's model mark and, when bep is given,
        /// its fingerprint BEP major version), gateway image (gateway) or IO image (otherwise);
        /// null when there is none.
        /// </summary>
        public static FirmwareFile GetLatestFirmwareVersion(Evbevio.MODELS? model = null, string bep = null, Evbevio.MODELS_IO? io = null, bool gateway = false)
        {
            string kind = gateway ? "imggw" : model != null ? "imgmain" : "imgio";
            string bepMajor = bep?.Split('.').FirstOrDefault();

            var files = new List<FirmwareFile>();
            foreach (string res in typeof(Rutine).Assembly.GetManifestResourceNames().Where(r => r.StartsWith(FirmwareResourcePrefix)))
                AddFirmwareFile(files, res.Substring(FirmwareResourcePrefix.Length), FirmwareFolder.Resources);
            string dir = DataController.SystemSettings.DeviceDownloadDir;
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                foreach (string path in Directory.GetFiles(dir))
                    AddFirmwareFile(files, Path.GetFileName(path), FirmwareFolder.Downloads);

            return files.Where(f => f.Extension == kind
                                    && (kind != "imgmain" || FirmwareName.Match(f.FileName).Groups[4].Value == DataController.SystemSettings.DeviceModelMark)
                                    && (kind != "imgmain" || bepMajor == null || f.BepVersion == 0 || f.BepVersion.ToString() == bepMajor))
                        .OrderByDescending(f => f.VersionArray[0]).ThenByDescending(f => f.VersionArray[1]).ThenByDescending(f => f.VersionArray[2])
                        .FirstOrDefault();
        }

        private static void AddFirmwareFile(List<FirmwareFile> files, string name, FirmwareFolder folder)
        {
            Match m = FirmwareName.Match(name);
            if (!m.Success) return;
            int[] version = { int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value) };
            files.Add(new FirmwareFile
            {
                FileName = name,
                Folder = folder,
                Version = string.Join(".", version),
                VersionArray = version,
                Extension = m.Groups[6].Value,
                BepVersion = m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : 0,
                Gateway = m.Groups[6].Value == "imggw",
            });
        }
    }
}
