namespace SMART.Models.Custom.RTServer
{
    /// <summary>
    /// JSON status reply of a Custom RT server, with one entry per till; member names match the
    /// reply's field names.
    /// </summary>
    public class CustomRTServerStatusResponse
    {
        public int responseCode { get; set; }
        public string responseDesc { get; set; }
        public Arrayresponse[] ArrayResponse { get; set; }

        public class Arrayresponse
        {
            public int responseCode { get; set; }
            public string responseDesc { get; set; }
            public string cashuuid { get; set; }
            public string numberClosure { get; set; }
            public string cashLastDocNumber { get; set; }
            /// <summary>In hundredths.</summary>
            public string grandTotalDB { get; set; }
            public string cashStatus { get; set; }
        }
    }

    /// <summary>
    /// JSON fiscal printer reply of a Custom RT server; only the firmware version is read.
    /// </summary>
    public class CustomRTServerFPStatus
    {
        public string responseVerFW { get; set; }
    }
}
