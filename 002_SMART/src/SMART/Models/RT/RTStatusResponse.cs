/*
 * Binds an RT status reply for XmlSerializer, from the Envelope root through Body to its response
 * child.
 */
namespace SMART.Models.RT
{
    /// <summary>
    /// SOAP envelope of an Epson RT status reply; Body holds the unqualified response element.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/", IsNullable = false)]
    public class RTStatusResponse
    {
        /// <summary>
        /// With no attribute, this matches a Body element in the SOAP namespace of the declaring
        /// type.
        /// </summary>
        public RTStatusResponseBody Body { get; set; }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    public class RTStatusResponseBody
    {
        /// <summary>
        /// A response element that carries any namespace is skipped, which leaves this property
        /// null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "")]
        public response response { get; set; }
    }
}
