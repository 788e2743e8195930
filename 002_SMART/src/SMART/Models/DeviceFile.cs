using System;

namespace SMART.Models
{
    /// <summary>
    /// One uploaded device file as read from its JSON wrapper: the file itself and, when the
    /// tax office already answered, its result file.
    /// </summary>
    public class DeviceFile
    {
        /// <summary>Key of the device in Devices, as a string.</summary>
        public string Device { get; set; }
        public string FileType { get; set; }
        public string FileName { get; set; }
        public string FileContent { get; set; }
        public DateTime CreateTime { get; set; }
        public string FileStatus { get; set; }
        public string ResultFileName { get; set; }
        public string ResultFileContent { get; set; }
        public string ResultCode { get; set; }
        public string ResultDescription { get; set; }
        public string Notes { get; set; }
    }
}
