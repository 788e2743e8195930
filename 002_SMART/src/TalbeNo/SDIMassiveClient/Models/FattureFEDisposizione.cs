/*
 * Pairs a DataEmissione range with a Ruolo element that defaults to CESSIONARIO when not set.
 */
using System.Xml.Serialization;

namespace TalbeNo.SDIMassiveClient.Models
{
    public class FattureFEDisposizione
    {
        [XmlElement("DataEmissione")]
        public DataRange DataEmissione { get; set; }

        [XmlElement("Ruolo")]
        public string Ruolo { get; set; } = "CESSIONARIO";
    }
}
