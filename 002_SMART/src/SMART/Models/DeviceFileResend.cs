/*
 * Maps the XML replies to a resend of a device file and of a lottery file. Each has an operation
 * id and an error block, both unqualified, under a root element qualified in its own namespace.
 */
namespace SMART.Models
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "ListaErrori")]
    public class ListaErroriResponse
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Errore")]
        public Errore Errore { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "EsitoOperazione", Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/v1.0")]
    public class DeviceFileResendResponse
    {
        [System.Xml.Serialization.XmlElement(Namespace = "")]
        public string IdOperazione { get; set; }
        [System.Xml.Serialization.XmlElement(Namespace = "", ElementName = "Errori")]
        public ErroriResponse Errori { get; set; }
    }

    /// <summary>
    /// Unlike the device reply, errors arrive in a ListaErrori wrapper that holds a single Errore
    /// element.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "DocCommercialiLotteriaEsito", Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/doccommercialilotteria/esito/v1.0")]
    public class LotteryFileResendResponse
    {
        [System.Xml.Serialization.XmlElement(Namespace = "")]
        public string IdOperazione { get; set; }
        [System.Xml.Serialization.XmlElement(Namespace = "", ElementName = "ListaErrori")]
        public ListaErroriResponse ListaErrori { get; set; }
    }
}
