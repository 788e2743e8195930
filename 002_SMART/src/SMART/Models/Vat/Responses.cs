/*
 * Maps an XML reply for XmlSerializer. The root is a response element in no namespace, with
 * success, code and status attributes and an addInfo child. It has the same shape as the RT
 * response, but its own addInfo reads only elementList, lastCommand and printerStatus. Any other
 * child elements in the reply are skipped rather than failing the read. Both types are plain data
 * filled in a single pass.
 */
using System;
using System.Xml.Serialization;

namespace SMART.Models.Vat
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class response
    {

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
        /// Read by XmlConvert rules, so true, false, 1 and 0 are accepted, and other text fails the
        /// whole read.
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
        /// A byte, so the attribute must be a whole number from 0 to 255, or deserialization fails.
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

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class responseAddInfo
    {

        private string elementListField;

        private ushort lastCommandField;

        private string printerStatusField;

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
        /// A ushort, so lastCommand must be a whole number from 0 to 65535. Text or a negative
        /// value fails the whole read, unlike the RT variant, which keeps this value as a string.
        /// </summary>
        public ushort lastCommand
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

        /// <summary>
        /// Kept as raw text, so no parsing or validation of the status value happens here.
        /// </summary>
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
    }
}
