using System.Xml.Serialization;

namespace SMART.Alerts.Service.ServiziMassivi.Models
{
    /// <summary>
    /// Request file of the bulk-download service: the request type, the file name and the
    /// InputMassivo XML as bytes (base64 in the XML).
    /// </summary>
    [XmlRoot("FileRichiesta", Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/ServiziMassivi/input/RichiestaServiziMassivi/v1.0")]
    public class FileRichiesta
    {
        public string TipoRichiesta { get; set; }
        public string NomeFile { get; set; }
        public byte[] File { get; set; }
    }
}
