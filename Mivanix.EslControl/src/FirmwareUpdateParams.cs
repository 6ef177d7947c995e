namespace Mivanix.EslControl
{
    /// <summary>
    /// One firmware upload: the file, the station, the version found in the file and the last
    /// message, passed to every progress callback.
    /// </summary>
    public class FirmwareUpdateParams
    {
        public EslBaseStation BaseStation { get; set; }
        public string FileName { get; set; }
        public string Version { get; set; } = "";
        public string Message { get; set; } = "";
        public FirmwareUpdateState Status { get; set; }
        public FirmwareUpdateProgress UpdateProgress { get; set; }
    }
}
