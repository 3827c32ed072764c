using System;

namespace XF_BrileRix
{
    /// <summary>Where a firmware image is read from: the app's embedded resources or the download folder.</summary>
    public enum FirmwareFolder
    {
        Resources,
        Downloads,
    }

    public class FirmwareFile
    {
        public string FileName { get; set; }
        public FirmwareFolder Folder { get; set; }
        public string Version { get; set; }
        public int[] VersionArray { get; set; }
        public string Extension { get; set; }
        public int BepVersion { get; set; }
        public Evbevio.MODELS_IO ModelIO { get; set; }
        public bool Gateway { get; set; }
    }
}
