/*
 * Maps an XML reply for XmlSerializer. The root element is named response, in no namespace, and
 * its success, code and status values come from attributes. One addInfo child element fills
 * responseAddInfo, each of its child elements matched to a property of the same name. The types
 * can be read with XmlManager<response>.Deserialize, which builds the whole object graph in one
 * pass. Neither type holds logic or shared state, and any element the reply leaves out keeps its
 * default: null for strings, 0 or false otherwise.
 */
using System;
using System.Xml.Serialization;

namespace SMART.Models.RT
{
    /// <summary>
    /// The root is found only when the element is named response and has no namespace. A namespaced
    /// reply makes XmlSerializer throw on the root element, which XmlManager.Deserialize catches
    /// and turns into null.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class response
    {

        /// <summary>
        /// Stays null when the reply has no addInfo element, so callers must test it before reading
        /// any status field.
        /// </summary>
        private responseAddInfo addInfoField;

        private bool successField;

        private string codeField;

        private byte statusField;

        public responseAddInfo addInfo
        {
            get
            {
                return this.addInfoField;
            }
            set
            {
                this.addInfoField = value;
            }
        }

        /// <summary>
        /// Read by XmlConvert rules, so true, false, 1 and 0 are accepted. Any other text fails the
        /// whole deserialization, not just this attribute.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool success
        {
            get
            {
                return this.successField;
            }
            set
            {
                this.successField = value;
            }
        }

        /// <summary>
        /// Kept as raw text, so no numeric check happens and leading zeros survive.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string code
        {
            get
            {
                return this.codeField;
            }
            set
            {
                this.codeField = value;
            }
        }

        /// <summary>
        /// A byte, so the attribute must be a whole number from 0 to 255. A value such as 256 or -1
        /// fails the whole read.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }
    }

    /// <summary>
    /// Has no XmlElement attributes, so each property reads the element whose name equals the
    /// property name exactly, case included: rtType matches an rtType element but not RtType. Child
    /// elements that match no property are skipped without error.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class responseAddInfo
    {

        private string elementListField;

        private string lastCommandField;

        private string rtTypeField;

        private string rtMainStatusField;

        private string rtSubStatusField;

        private bool rtDailyOpenField;

        private bool rtNoWorkingPeriodField;

        private int rtFileToSendField;

        private int rtOldFileToSendField;

        private int rtFileRejectedField;

        private string rtExpiryCDField;

        private string rtExpiryCAField;

        private string rtTrainingModeField;

        private byte rtUpgradeResultField;

        private string rtNextFiscalVisitField;

        private string rtDGFEInfoField;

        private string rtInstantLotteryActivationDateField;

        private int rtPrinterDateTimeDifferanceField;

        private int rtInstantLotteryAvailableCodesCountField;

        private int rtInstantLotteryVersionField;

        private int rtInstantLotteryResultCodeField;

        private string rtInstantLotterySubErrorResultCodeField;

        private string rtVatCodeActivationField;

        private int rtClosuresCountField;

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

        /// <summary>
        /// A string here, while the Vat variant reads lastCommand as a ushort, so this one accepts
        /// any text.
        /// </summary>
        public string lastCommand
        {
            get
            {

                return this.lastCommandField;
            }
            set
            {
                this.lastCommandField = value;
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

        /// <summary>
        /// Accepts true, false, 1 or 0. An absent element reads as false, the same as a reported
        /// false.
        /// </summary>
        public bool rtDailyOpen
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

        public bool rtNoWorkingPeriod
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

        /// <summary>
        /// These three counters are ints, so they accept values far above 255. An absent element
        /// reads as 0, which looks the same as a reported 0.
        /// </summary>
        public int rtFileToSend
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

        public int rtOldFileToSend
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

        public int rtFileRejected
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

        /// <summary>
        /// The expiry values and the other date-like members stay strings, so no date parsing
        /// happens and whatever format the reply uses passes through unchanged.
        /// </summary>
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

        /// <summary>
        /// A string here but a byte in the RTServerStatusResponse variant, so this one accepts any
        /// text.
        /// </summary>
        public string rtTrainingMode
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

        /// <summary>
        /// A byte, so only whole numbers from 0 to 255 parse.
        /// </summary>
        public byte rtUpgradeResult
        {
            get
            {
                return this.rtUpgradeResultField;
            }
            set
            {
                this.rtUpgradeResultField = value;
            }
        }

        public string rtNextFiscalVisit
        {
            get
            {
                return this.rtNextFiscalVisitField;
            }
            set
            {
                this.rtNextFiscalVisitField = value;
            }
        }

        public string rtInstantLotteryActivationDate
        {
            get
            {
                return this.rtInstantLotteryActivationDateField;
            }
            set
            {
                this.rtInstantLotteryActivationDateField = value;
            }
        }

        /// <summary>
        /// A signed int, so a negative difference parses as well as a positive one.
        /// </summary>
        public int rtPrinterDateTimeDifferance
        {
            get
            {
                return this.rtPrinterDateTimeDifferanceField;
            }
            set
            {
                this.rtPrinterDateTimeDifferanceField = value;
            }
        }

        /// <summary>
        /// Read from element rtInstantLotteryAvailableCodesCount.
        /// </summary>
        public int rtInstantLotteryAvailableCodesCount
        {
            get
            {
                return this.rtInstantLotteryAvailableCodesCountField;
            }
            set
            {
                this.rtInstantLotteryAvailableCodesCountField = value;
            }
        }

        /// <summary>
        /// An int, so a missing element and a reported 0 both read as 0.
        /// </summary>
        public int rtInstantLotteryVersion
        {
            get
            {
                return this.rtInstantLotteryVersionField;
            }
            set
            {
                this.rtInstantLotteryVersionField = value;
            }
        }

        /// <summary>
        /// Read from element rtInstantLotteryResultCode.
        /// </summary>
        public int rtInstantLotteryResultCode
        {
            get
            {
                return this.rtInstantLotteryResultCodeField;
            }
            set
            {
                this.rtInstantLotteryResultCodeField = value;
            }
        }

        /// <summary>
        /// A string, while the related result code is an int, so this member can hold non-numeric
        /// text without failing the read.
        /// </summary>
        public string rtInstantLotterySubErrorResultCode
        {
            get
            {
                return this.rtInstantLotterySubErrorResultCodeField;
            }
            set
            {
                this.rtInstantLotterySubErrorResultCodeField = value;
            }
        }

        public string rtVatCodeActivation
        {
            get
            {
                return this.rtVatCodeActivationField;
            }
            set
            {
                this.rtVatCodeActivationField = value;
            }
        }

        /// <summary>
        /// An int, so it takes counts above 255. An absent element reads as 0.
        /// </summary>
        public int rtClosuresCount
        {
            get
            {
                return this.rtClosuresCountField;
            }
            set
            {
                this.rtClosuresCountField = value;
            }
        }
    }

}
