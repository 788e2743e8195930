namespace SMART.Models.FP
{
    /// <summary>
    /// SOAP envelope of an Epson fiscal printer status reply; only the Body and its unqualified
    /// response element are bound.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/", IsNullable = false)]
    public class FPStatusResponse
    {
        public FPStatusResponseBody Body { get; set; }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    public class FPStatusResponseBody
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

    /// <summary>
    /// Fiscal printer details; every value is kept as the text the printer sent.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class responseAddInfo
    {
        public string lastCommand { get; set; }
        public string cpuRel { get; set; }
        public string fwBuildNumber { get; set; }
        public string mfRel { get; set; }
        /// <summary>One character.</summary>
        public string mfStatus { get; set; }
        /// <summary>Nine characters.</summary>
        public string fpStatus { get; set; }
        /// <summary>Nine characters; all zeros when the printer has no DGFE data.</summary>
        public string fpDGFEInfo { get; set; }
    }
}
