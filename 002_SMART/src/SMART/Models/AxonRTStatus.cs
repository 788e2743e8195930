using System;

namespace SMART.Models
{
    /// <summary>
    /// Printer state holder: protocol enums, status structs and raw device info fields.
    /// </summary>
    public class AxonRTStatus
    {

        #region Required Enums

        /// <summary>
        /// Explicit values with gaps between groups: 1 to 4 protocol, 10 to 12 reply error, 20 to
        /// 29 device, 30 to 39 fiscal. Keep the values stable if they are stored or exchanged.
        /// </summary>
        public enum PSAttributeEnum
        {
            /// <summary>
            /// No Enq
            /// </summary>
            Ps_Ack = 1,

            /// <summary>
            /// Holds the last command sent
            /// </summary>
            PS_CmdSent = 2,

            /// <summary>
            /// Holds the first two char of the last reply
            /// </summary>
            PS_LastReply = 3,

            /// <summary>
            /// Holds the full last reply
            /// </summary>
            PS_FullReply = 4,

            /// <summary>
            /// Holds the reply Error Description
            /// </summary>
            PS_Reply_ErrorDescription = 10,

            /// <summary>
            /// Holds the reply Error Number. 00 = no error
            /// </summary>
            PS_Reply_ErrorNumber = 11,

            /// <summary>
            /// Holds the  eply ErrorPostAction.
            /// </summary>
            PS_Reply_ErrorPostAction = 12,

            /// <summary>
            /// Holds the device Cutter
            /// </summary>
            PS_Device_Cutter = 20,

            /// <summary>
            /// Holds the device Busy
            /// </summary>
            PS_Device_Busy = 21,

            /// <summary>
            /// Holds the device Fatal
            /// </summary>
            PS_Device_Fatal = 22,

            /// <summary>
            /// Holds the device Fconn
            /// </summary>
            PS_Device_Fconn = 23,

            /// <summary>
            /// Holds the device Pconn
            /// </summary>
            PS_Device_Pconn = 24,

            /// <summary>
            /// Holds the device PPEnd
            /// </summary>
            PS_Device_PPEnd = 25,

            /// <summary>
            /// Holds the device StatusCode
            /// </summary>
            PS_Device_StatusCode = 26,

            /// <summary>
            /// Holds the device TMout
            /// </summary>
            PS_Device_TMout = 27,

            /// <summary>
            /// Holds the device BatWarn
            /// </summary>
            PS_Device_BatWarn = 28,

            /// <summary>
            /// Holds the device FFull
            /// </summary>
            PS_Device_FFull = 29,

            /// <summary>
            /// Holds the fiscal EJopen
            /// </summary>
            PS_Fiscal_EJopen = 30,

            /// <summary>
            /// Holds the fiscal CIN
            /// </summary>
            PS_Fiscal_CIN = 31,

            /// <summary>
            /// Holds the fiscal COut
            /// </summary>
            PS_Fiscal_COut= 32,

            /// <summary>
            /// Holds the fiscal DayOpen
            /// </summary>
            PS_Fiscal_DayOpen = 33,

            /// <summary>
            /// Holds the fiscal Euro
            /// </summary>
            PS_Fiscal_Euro = 34,

            /// <summary>
            /// Holds the fiscal FFull
            /// </summary>
            PS_Fiscal_FFull = 35,

            /// <summary>
            /// Holds the FiscalCode
            /// </summary>
            PS_Fiscal_FiscalCode = 36,

            /// <summary>
            /// Holds the fiscal PayM
            /// </summary>
            PS_Fiscal_PayM = 37,

            /// <summary>
            /// Holds the fiscal TROpen
            /// </summary>
            PS_Fiscal_TROpen = 38,

            /// <summary>
            /// Holds the fiscal DRopen
            /// </summary>
            PS_Fiscal_DRopen = 39,
        }
        /// <summary>
        /// Value type, so copies made by getting Pstatus or its members do not write back; assign a
        /// whole struct to change it.
        /// </summary>
        [Serializable()]
        public struct PrinterStatus
        {
            public string LastReply { get; set; }
            public string FullString { get; set; }
            public string ACK { get; set; }
            /// <summary>
            /// Lowercase name, unlike the other members.
            /// </summary>
            public ReplyStatusType reply { get; set; }
            public DeviceStatusType Device { get; set; }
            public FiscalStatusType Fiscal { get; set; }

        }

        [Serializable()]
        public struct ReplyStatusType
        {
            /// <summary>
            /// Kept as a string; per the enum above, 00 means no error.
            /// </summary>
            public string ErrorNumber { get; set; }
            public string ErrorDescription { get; set; }
            public string ErrorPostAction { get; set; }
        }

        [Serializable()]
        public struct DeviceStatusType
        {
            public string StatusCode { get; set; }
            public bool Fconn { get; set; }
            public bool Pconn { get; set; }
            public bool TMout { get; set; }
            public bool PPEnd { get; set; }
            public bool Fatal { get; set; }
            public bool Busy { get; set; }
            /// <summary>
            /// Separate from FiscalStatusType.FFull; the two map to PS_Device_FFull and
            /// PS_Fiscal_FFull.
            /// </summary>
            public bool FFull { get; set; }
            public bool BatWarn { get; set; }
            public bool Cutter { get; set; }
        }

        [Serializable()]
        public struct FiscalStatusType
        {
            public string FiscalCode { get; set; }
            public bool Euro { get; set; }
            public bool DayOpen { get; set; }
            public bool TROpen { get; set; }
            public bool PayM { get; set; }
            public bool CIN { get; set; }
            public bool COut { get; set; }
            public bool FFull { get; set; }
            public bool EJopen { get; set; }
            public bool DRopen { get; set; }
        }

        public enum CancelOnPaperEndType
        {
            CancelOnPaperEnd_Off = 0,
            CancelOnPaperEnd_On = 1
        }

        #endregion

        #region optional Enums

        public enum TimeoutActionType
        {
            RepeatCommand = 0,
            GoNextCommand = 1
        }

        #endregion

        #region Printer interface

        /// <summary>
        /// Values 2 and 3 are told apart as UDP and TCP despite the TCPIP name.
        /// </summary>
        public enum PortTypeEnum
        {
            /// <summary>
            /// No physical comm port selected
            /// </summary>
            VoidPort = 0,              // No Physical Port

            /// <summary>
            /// Hardware or VCOM serial port
            /// </summary>
            SerialPort = 1,            // RS232

            /// <summary>
            /// TCP-IP (UDP)
            /// </summary>
            TCPIP = 2,                  // UDP PORT


            /// <summary>
            /// TCP
            /// </summary>
            TCP = 3,                    // TCP PORT
        }

        /// <summary>
        /// Chooses the raw protocol logging format; the two examples show the same frame in each
        /// layout.
        /// </summary>
        public enum RawDebugActiveType
        {
            /// <summary>
            /// Filemonitoring OFF
            /// </summary>
            RawDebug_Off = 0,

            /// <summary>
            /// Verbose :Ex: <STX>"K0"<TAB>FRF12<TAB>1<TAB><CR><ETX>
            /// </summary>
            RawDebugVerbose = 1,

            /// <summary>
            /// Compact: Ex: <STX>K0FRF12-1<CR><ETX>
            /// </summary>
            RawDebugCompact = 2
        }

        #endregion

        #region AxonRTStatus

        public string NextTechVisit { get; set; }

        public string SetupMessage { get; set; }
        public string[] DepartmentData { get; set; }
        public string MFRTStatus { get; set; }
        public string DGFESDStatus { get; set; }
        public string IVA_Reparto13_InfoN { get; set; }
        public string IVA_Reparto12_InfoN { get; set; }
        public string IVA_Reparto11_InfoN { get; set; }
        public string IVA_Reparto10_InfoN { get; set; }
        public string IVA_Reparto9_InfoN { get; set; }
        public string IVA_Reparto8_InfoN { get; set; }
        public string IVA_Reparto7_InfoN { get; set; }
        public string IVA_Reparto6_InfoN { get; set; }
        public string IVA_Reparto5_InfoN { get; set; }
        public string IVA_Reparto4_InfoN { get; set; }
        public string IVA_Reparto3_InfoN { get; set; }
        public string IVA_Reparto2_InfoN { get; set; }
        public string IVA_Reparto1_InfoN { get; set; }
        public string IVA_Reparto20_Info { get; set; }
        public string IVA_Reparto19_Info { get; set; }
        public string IVA_Reparto18_Info { get; set; }
        public string IVA_Reparto16_Info { get; set; }
        public string IVA_Reparto15_Info { get; set; }
        public string IVA_Reparto14_Info { get; set; }
        public string IVA_Reparto14_InfoN { get; set; }
        public string IVA_Reparto15_InfoN { get; set; }
        public string IVA_Reparto16_InfoN { get; set; }
        public string IVA_Reparto17_InfoN { get; set; }
        public bool Display_Disconnesso_Info { get; set; }
        public bool Sportello_Aperto_Info { get; set; }
        public string IVA_Reparto13_Info { get; set; }
        /// <summary>
        /// Retry limits for commands and for enquiries, kept separately.
        /// </summary>
        public int MaxRetryCMD { get; set; }
        public int MaxRetryENQ { get; set; }
        /// <summary>
        /// Used with TCPAddress for network ports; COMPortNum is used for the serial port.
        /// </summary>
        public int TCPPort { get; set; }
        public string TCPAddress { get; set; }
        public int COMPortNum { get; set; }
        public string IVA_Reparto20_InfoN { get; set; }
        public string IVA_Reparto19_InfoN { get; set; }
        public string IVA_Reparto18_InfoN { get; set; }
        public string IVA_Reparto12_Info { get; set; }
        public string IVA_Reparto17_Info { get; set; }
        public string IVA_Reparto10_Info { get; set; }
        public string IVA_Reparto11_Info { get; set; }
        public string Versione { get; set; }
        public string BufferXMLesitoAdE { get; set; }
        public string BufferXMLcorrispettivi { get; set; }
        public string StatoXML { get; set; }
        /// <summary>
        /// Struct property, so Pstatus.reply cannot be assigned directly; get the struct, change
        /// it, then set it back.
        /// </summary>
        public PrinterStatus Pstatus { get; set; }
        public string Model_Info { get; set; }
        public string Serial_Number_Info { get; set; }
        public string FW_Version_Info { get; set; }
        public string AliquotaIVA1_Info { get; set; }
        public string BufferInfo { get; set; }
        public string AliquotaIVA3_Info { get; set; }
        public string IVA_Reparto9_Info { get; set; }
        public string AliquotaIVA2_Info { get; set; }
        public string IVA_Reparto7_Info { get; set; }
        public string IVA_Reparto6_Info { get; set; }
        public string IVA_Reparto5_Info { get; set; }
        public string IVA_Reparto4_Info { get; set; }
        public string IVA_Reparto8_Info { get; set; }
        public string IVA_Reparto2_Info { get; set; }
        public string IVA_Reparto1_Info { get; set; }
        public string AliquotaIVA5_Info { get; set; }
        public string AliquotaIVA4_Info { get; set; }
        public string IVA_Reparto3_Info { get; set; }
        public byte FiscalByte { get; set; }
        public string AliquotaIVA6_Info { get; set; }
        public string AliquotaIVA7_Info { get; set; }
        public string AliquotaIVA8_Info { get; set; }
        public string AliquotaIVA9_Info { get; set; }
        public string AliquotaIVA10_Info { get; set; }
        public string AliquotaIVA11_Info { get; set; }
        public string AliquotaIVA12_Info { get; set; }
        public string CmdSent { get; set; }

        #endregion
    }
}
