namespace SMART.Models
{
    /// <summary>
    /// Connection settings for the receipt CSV upload, read from the DGFEReceiptSFTP* settings.
    /// </summary>
    public class SFTPSettings
    {
        public string SFTPURL { get; set; }
        public int SFTPPort { get; set; }
        public string SFTPUserName { get; set; }
        public string SFTPPassword { get; set; }
        public string SFTPRemoteDirectory { get; set; }
        public string CSVPath { get; set; }
    }
}
