namespace SMART.Models.LotteryResult
{
    /// <summary>
    /// The ListaErrori element of the lottery outcome: every Errore child is kept.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/doccommercialilotteria/esito/v1.0")]
    public class ErroriType
    {
        [System.Xml.Serialization.XmlElementAttribute("Errore", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ErroreType[] Errore { get; set; }
    }

    /// <summary>
    /// The SegnalazioniDocComm element; its content is not read.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/doccommercialilotteria/esito/v1.0")]
    public class SegnalazioniDocCommType
    {
    }
}
