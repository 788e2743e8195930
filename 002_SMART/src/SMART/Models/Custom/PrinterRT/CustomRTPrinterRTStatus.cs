namespace SMART.Models.Custom.PrinterRT
{
    /// <summary>
    /// Reply of a Custom RT printer: success is an attribute of the response root, the RT state
    /// values are its children, and command replies carry their data in addInfo/responseBuf.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "response", Namespace = "", IsNullable = false)]
    public class CustomRTPrinterRTStatus
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool success { get; set; }

        public CustomRTPrinterRTStatusAddInfo addInfo { get; set; }

        /// <summary>"SI" or "NO".</summary>
        public string simulation { get; set; }
        /// <summary>For example "IN SERVIZIO" or "DISATTIVA".</summary>
        public string fpuState { get; set; }
        /// <summary>dd/MM/yyyy.</summary>
        public string certValidTo { get; set; }
        /// <summary>"SI" or "NO".</summary>
        public string demoMode { get; set; }
        public string logicState { get; set; }
        /// <summary>Fill level of the electronic journal, for example "45.7%".</summary>
        public string ejFilling { get; set; }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class CustomRTPrinterRTStatusAddInfo
    {
        public string responseBuf { get; set; }
    }
}
