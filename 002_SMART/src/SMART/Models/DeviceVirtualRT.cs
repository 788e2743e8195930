/*
 * Maps a SOAP reply from a device to objects through XmlSerializer attributes. The Envelope and
 * Body are matched in the SOAP envelope namespace, and the response inside them in the empty
 * namespace. The response carries success, code and status as XML attributes, and device detail as
 * child elements under addInfo. DitronFPStatusResponse is a separate plain holder for status
 * values, with no XML mapping attributes.
 */
namespace SMART.Models
{
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/", IsNullable = false)]
    public class DeviceVatResponse
    {
        private EnvelopeBody bodyField;

        public EnvelopeBody Body
        {
            get { return this.bodyField; }
            set { this.bodyField = value; }
        }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    public class EnvelopeBody
    {
        private response responseField;

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "")]
        public response response
        {
            get { return this.responseField; }
            set { this.responseField = value; }
        }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class response
    {
        private responseAddInfoDeviceVat addInfoField;

        private bool successField;

        private string codeField;

        /// <summary>
        /// status is a byte, so only attribute values 0 to 255 deserialize; anything else makes
        /// XmlSerializer throw.
        /// </summary>
        private byte statusField;

        public responseAddInfoDeviceVat addInfo
        {
            get { return this.addInfoField; }
            set { this.addInfoField = value; }
        }

        /// <summary>
        /// success, code and status are read from attributes on the response element, not from
        /// child elements; a bool attribute must be true, false, 1 or 0.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool success
        {
            get { return this.successField; }
            set { this.successField = value; }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string code
        {
            get { return this.codeField; }
            set { this.codeField = value; }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte status
        {
            get { return this.statusField; }
            set { this.statusField = value; }
        }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class responseAddInfoDeviceVat
    {
        private string elementListField;

        /// <summary>
        /// lastCommand and responseCommand are ushort, so their elements must hold whole numbers
        /// from 0 to 65535.
        /// </summary>
        private ushort lastCommandField;

        private string printerStatusField;

        private ushort responseCommandField;

        private string responseDataField;

        public string elementList
        {
            get { return this.elementListField; }
            set { this.elementListField = value; }
        }

        public ushort lastCommand
        {
            get { return this.lastCommandField; }
            set { this.lastCommandField = value; }
        }

        public string printerStatus
        {
            get { return this.printerStatusField; }
            set { this.printerStatusField = value; }
        }

        public ushort responseCommand
        {
            get { return this.responseCommandField; }
            set { this.responseCommandField = value; }
        }

        public string responseData
        {
            get { return this.responseDataField; }
            set { this.responseDataField = value; }
        }
    }

    /// <summary>
    /// All values except hasFiscalMemoryError are kept as text, so callers compare or parse them
    /// themselves.
    /// </summary>
    public class DitronFPStatusResponse
    {
        public string CpuRel { get; set; }
        public string DGFEAvailableClosures { get; set; }
        public string DGFEPercentage { get; set; }
        public string DGFEStatus { get; set; }

        /// <summary>
        /// An int rather than a bool, so values other than 0 and 1 can be held.
        /// </summary>
        public int hasFiscalMemoryError { get; set; }
    }

}
