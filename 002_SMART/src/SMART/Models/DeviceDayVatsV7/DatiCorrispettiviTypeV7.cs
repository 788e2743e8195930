namespace SMART.Models.DeviceDayVatsV7
{
    /// <summary>
    /// Root of the daily takings file with Totali (the other classes of this schema are in
    /// DeviceDayVatsV7.cs; Trasmissione is the older schema's, SMART.Models.TrasmissioneType). Only the
    /// root is namespaced; its children are unqualified.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("DatiCorrispettiviType", Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    [System.Xml.Serialization.XmlRootAttribute("DatiCorrispettivi", Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0", IsNullable = false)]
    public class DatiCorrispettiviTypeV7
    {
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TrasmissioneType Trasmissione { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.DateTime DataOraRilevazione { get; set; }

        /// <summary>The DatiRT element.</summary>
        [System.Xml.Serialization.XmlElementAttribute("DatiRT", typeof(ElencoCorrispettiviType), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object Item { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("InterventoTecnico", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public InterventoTecnicoType[] InterventoTecnico { get; set; }
    }
}
