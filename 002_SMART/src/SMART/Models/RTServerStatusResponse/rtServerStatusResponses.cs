/*
 * Maps two kinds of XML status reply for XmlSerializer. responseAddInfo reads child elements whose
 * names equal its property names exactly. CashRegisterStatusResponse reads a tillCount element and
 * takes all of its values from attributes. Neither type holds logic: each is filled in one
 * deserialization pass, and any value the reply leaves out stays at its default, null for strings
 * and 0 or false otherwise.
 */
using System;
using System.Xml.Serialization;

namespace SMART.Models.RTServerStatusResponse
{
    /// <summary>
    /// Unlike the RT variant, the flags and the file counters here are bytes, so values such as
    /// "true" or numbers above 255 fail to parse.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class responseAddInfo
    {

        private string elementListField;

        private string rtTypeField;

        /// <summary>
        /// A string, so leading zeros and letters in the serial number are kept as sent.
        /// </summary>
        private string rtSerialNumberField;

        /// <summary>
        /// Because it is a byte, a reported 0 and an absent element read the same, and only whole
        /// numbers up to 255 parse.
        /// </summary>
        private byte rtDailyOpenField;

        private string rtMainStatusField;

        private string rtSubStatusField;

        private byte rtNoWorkingPeriodField;

        /// <summary>
        /// Int, as the daily report number passes 255 within a year.
        /// </summary>
        private int rtZRepNumberField;

        /// <summary>
        /// These counters read 0 when their element is absent, the same as a reported 0.
        /// </summary>
        private byte rtFileToSendField;

        private byte rtOldFileToSendField;

        private byte rtFileRejectedField;

        /// <summary>
        /// The expiry values stay raw strings, so no date format is enforced when they are read.
        /// </summary>
        private string rtExpiryCDField;

        private string rtExpiryCAField;

        /// <summary>
        /// A byte here but a string in the RT variant, so the reply must send a number here.
        /// </summary>
        private byte rtTrainingModeField;

        public string elementList
        {
            get
            {
                return this.elementListField;
            }
            set
            {
                this.elementListField = value;
            }
        }

        public string rtType
        {
            get
            {
                return this.rtTypeField;
            }
            set
            {
                this.rtTypeField = value;
            }
        }

        public string rtSerialNumber
        {
            get
            {
                return this.rtSerialNumberField;
            }
            set
            {
                this.rtSerialNumberField = value;
            }
        }

        public byte rtDailyOpen
        {
            get
            {
                return this.rtDailyOpenField;
            }
            set
            {
                this.rtDailyOpenField = value;
            }
        }

        public string rtMainStatus
        {
            get
            {
                return this.rtMainStatusField;
            }
            set
            {
                this.rtMainStatusField = value;
            }
        }

        public string rtSubStatus
        {
            get
            {
                return this.rtSubStatusField;
            }
            set
            {
                this.rtSubStatusField = value;
            }
        }

        public byte rtNoWorkingPeriod
        {
            get
            {
                return this.rtNoWorkingPeriodField;
            }
            set
            {
                this.rtNoWorkingPeriodField = value;
            }
        }

        public int rtZRepNumber
        {
            get
            {
                return this.rtZRepNumberField;
            }
            set
            {
                this.rtZRepNumberField = value;
            }
        }

        public byte rtFileToSend
        {
            get
            {
                return this.rtFileToSendField;
            }
            set
            {
                this.rtFileToSendField = value;
            }
        }

        public byte rtOldFileToSend
        {
            get
            {
                return this.rtOldFileToSendField;
            }
            set
            {
                this.rtOldFileToSendField = value;
            }
        }

        public byte rtFileRejected
        {
            get
            {
                return this.rtFileRejectedField;
            }
            set
            {
                this.rtFileRejectedField = value;
            }
        }

        public string rtExpiryCD
        {
            get
            {
                return this.rtExpiryCDField;
            }
            set
            {
                this.rtExpiryCDField = value;
            }
        }

        public string rtExpiryCA
        {
            get
            {
                return this.rtExpiryCAField;
            }
            set
            {
                this.rtExpiryCAField = value;
            }
        }

        public byte rtTrainingMode
        {
            get
            {
                return this.rtTrainingModeField;
            }
            set
            {
                this.rtTrainingModeField = value;
            }
        }
    }


    /// <summary>
    /// The root must be an element named tillCount in no namespace. Only the attributes below are
    /// read, each matched by its exact name, and any child elements are ignored.
    /// </summary>
    [XmlRoot(ElementName = "tillCount")]
    public class CashRegisterStatusResponse
    {
        [XmlAttribute(AttributeName = "tillId")]
        public string TillId { get; set; }
        /// <summary>
        /// An attribute parsed by XmlConvert, so true, false, 1 and 0 are accepted.
        /// </summary>
        [XmlAttribute(AttributeName = "dailyOpen")]
        public bool DailyOpen { get; set; }
        [XmlAttribute(AttributeName = "tillStatus")]
        public string TillStatus { get; set; }
        /// <summary>
        /// An attribute parsed as a signed int, so values beyond the int range fail the whole read.
        /// </summary>
        [XmlAttribute(AttributeName = "zRepNumber")]
        public int ZRepNumber { get; set; }
        [XmlAttribute(AttributeName = "recNumber")]
        public int RecNumber { get; set; }
        /// <summary>
        /// Parsed with culture-invariant XmlConvert rules, so the decimal separator must be a dot:
        /// 12.50 reads as 12.5, while 12,50 fails the whole read.
        /// </summary>
        [XmlAttribute(AttributeName = "dailyAmount")]
        public decimal DailyAmount { get; set; }
    }
}
