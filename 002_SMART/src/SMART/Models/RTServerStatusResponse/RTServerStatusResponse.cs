namespace SMART.Models.RTServerStatusResponse
{
    /// <summary>
    /// SOAP envelope of an Epson RT server status reply; Body holds the unqualified response
    /// element. The class shares its namespace's name, so callers name it fully qualified.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/", IsNullable = false)]
    public class RTServerStatusResponse
    {
        public RTServerStatusResponseBody Body { get; set; }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    public class RTServerStatusResponseBody
    {
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "")]
        public response response { get; set; }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class response
    {
        public responseAddInfo addInfo { get; set; }
    }
}
