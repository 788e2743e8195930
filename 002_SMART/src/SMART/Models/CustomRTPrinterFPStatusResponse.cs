/*
 * Maps an XML response element whose success and status attributes sit on the root and whose
 * addInfo child carries printer status details as child elements. XmlSerializer reads and writes
 * through the public properties; the private fields only back them.
 */
using System;
using System.Xml.Serialization;

namespace SMART.Models
{
    [XmlRoot(ElementName = "response", Namespace = "", IsNullable = false)]
    [Serializable()]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class CustomRTPrinterFPStatusResponse
    {

        private responseAddInfo addInfoField;

        private bool successField;

        private byte statusField;

        /// <summary>
        /// Without an XmlElement attribute, the child element name is the property name addInfo;
        /// when that element is absent, the property stays null.
        /// </summary>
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
        /// Read as an XML attribute; absent means false, and only true, false, 1 or 0 are accepted.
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
        /// A byte, so a status outside 0 to 255 or non-numeric text makes deserialization fail.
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
    /// Child elements match the property names exactly and are written in declaration order; string
    /// properties left null are omitted on output.
    /// </summary>
    [Serializable()]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class responseAddInfo
    {

        private string elementListField;

        private string lastCommandField;

        /// <summary>
        /// Parsed in xs:dateTime form; when the element is missing, the value stays
        /// DateTime.MinValue.
        /// </summary>
        private System.DateTime dateTimeField;

        private string printerStatusField;

        private string fpStatusField;

        /// <summary>
        /// Like status, limited to 0 to 255.
        /// </summary>
        private byte receiptStepField;

        private string cpuRelField;

        private string mfStatusField;

        private string drawerStatusField;

        private string latestZAndDGFENumberField;


        /// <summary>
        /// String elements are kept verbatim, with no parsing of their contents.
        /// </summary>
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

        public System.DateTime dateTime
        {
            get
            {
                return this.dateTimeField;
            }
            set
            {
                this.dateTimeField = value;
            }
        }

        public string printerStatus
        {
            get
            {
                return this.printerStatusField;
            }
            set
            {
                this.printerStatusField = value;
            }
        }

        public string fpStatus
        {
            get
            {
                return this.fpStatusField;
            }
            set
            {
                this.fpStatusField = value;
            }
        }

        public byte receiptStep
        {
            get
            {
                return this.receiptStepField;
            }
            set
            {
                this.receiptStepField = value;
            }
        }

        public string cpuRel
        {
            get
            {
                return this.cpuRelField;
            }
            set
            {
                this.cpuRelField = value;
            }
        }

        public string mfStatus
        {
            get
            {
                return this.mfStatusField;
            }
            set
            {
                this.mfStatusField = value;
            }
        }

        public string drawerStatus
        {
            get
            {
                return this.drawerStatusField;
            }
            set
            {
                this.drawerStatusField = value;
            }
        }

        public string latestZAndDGFENumber
        {
            get
            {
                return this.latestZAndDGFENumberField;
            }
            set
            {
                this.latestZAndDGFENumberField = value;
            }
        }
    }

}
