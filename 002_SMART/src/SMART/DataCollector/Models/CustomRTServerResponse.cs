/*
 * Holds the data shapes for three server responses. Each has a response code, a description and an
 * array of rows: per-device day records, their results with an error and warning block, and
 * lottery file records. Each wrapper nests its own Arrayrow class, so the three row types are
 * distinct and not interchangeable despite sharing a name.
 */
using System.Xml.Serialization;

namespace SMART.DataCollector.Models
{
    public class CustomRTServerResponse
    {

        /// Special Wrapper for deviceDayVats
        public class DeviceDayVats
        {
            /// <summary>
            /// Property names are written exactly as the payload's keys, so renaming one changes
            /// what a name-based deserializer binds to.
            /// </summary>
            public int responseCode { get; set; }
            public string responseDesc { get; set; }
            public Arrayrow[] arrayRow { get; set; }

            public class Arrayrow
            {
                public string id { get; set; }
                public string transmitted { get; set; }
                /// <summary>
                /// simulation is an int here but a string in LotteryFilesResponse.Arrayrow, so a
                /// non-numeric value fails binding only for this row type.
                /// </summary>
                public int simulation { get; set; }
                public string attached_file_response { get; set; }
                public string attached_file_request { get; set; }
                public string date_time { get; set; }
                public string cash_uuid { get; set; }
                public string id_operation { get; set; }
                public string document_id { get; set; }
                public string exported { get; set; }
                public string prev_linked_id { get; set; }
            }
        }

        /// <summary>
        /// Unlike DeviceDayVats, this shape adds a responseErr block, and its rows are keyed by
        /// uuid and number instead of id.
        /// </summary>
        public class DeviceDayVatsResult
        {
            public int responseCode { get; set; }
            public string responseDesc { get; set; }
            public Responseerr responseErr { get; set; }
            public Arrayrow[] arrayRow { get; set; }
            public class Responseerr
            {
                public int err_fm_present { get; set; }
                public int err_ej_present { get; set; }
                public int err_mkey_present { get; set; }
                public int err_mkey_valid { get; set; }
                public int err_ej_full { get; set; }
                public int err_fm_full { get; set; }
                public int err_hwinit_max { get; set; }
                public int err_cert_expired { get; set; }
                public int err_count { get; set; }
                public int warn_ej_full { get; set; }
                public int warn_fm_full { get; set; }
                public int warn_hwinit_max { get; set; }
                public int warn_cert_expired { get; set; }
                public int warn_count { get; set; }
                public int warn_hwinit_val { get; set; }
                public int warn_fm_full_val { get; set; }
                public int warn_ej_full_val { get; set; }
                public int err_fm_status { get; set; }
            }

            public class Arrayrow
            {
                public string uuid { get; set; }
                public string number { get; set; }
                public string transmitted { get; set; }
                public string date_time { get; set; }
                public string date_time_transmission { get; set; }
            }
        }

        public class LotteryFilesResponse
        {
            public int responseCode { get; set; }
            public string responseDesc { get; set; }
            public Arrayrow[] arrayRow { get; set; }
            public class Arrayrow
            {
                public string id { get; set; }
                public string attached_file_response { get; set; }
                public string attached_file_request { get; set; }
                public string date_time { get; set; }
                public string cash_uuid { get; set; }
                public string id_operation { get; set; }
                public string http_code { get; set; }
                public string result_code { get; set; }
                public string xml_esito_str { get; set; }
                public string errorcode { get; set; }
                public string errordescription { get; set; }
                public string simulation { get; set; }
                /// <summary>
                /// in_spool is the only integer in this row; every other value, including http_code
                /// and result_code, is kept as text.
                /// </summary>
                public int in_spool { get; set; }
                public string exported { get; set; }
                public string date_time_transmission { get; set; }
            }
        }
    }
}
