/*
 * DataRange maps a Da and A pair; FattureEmesse combines a DataEmissione range, a Flusso selection
 * and a Ruolo that defaults to CEDENTE.
 */
using System.Xml.Serialization;

namespace TalbeNo.SDIMassiveClient.Models
{
    public class DataRange
    {
        [XmlElement("Da")]
        public string Da { get; set; }

        [XmlElement("A")]
        public string A { get; set; }
    }

    public class FattureEmesse
    {
        [XmlElement("DataEmissione")]
        public DataRange DataEmissione { get; set; }

        [XmlElement("Flusso")]
        public Flusso Flusso { get; set; }

        [XmlElement("Ruolo")]
        public string Ruolo { get; set; } = "CEDENTE";
    }
}
