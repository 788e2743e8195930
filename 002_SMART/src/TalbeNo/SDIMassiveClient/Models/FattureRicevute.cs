/*
 * Carries both DataEmissione and DataRicezione ranges, a Flusso selection and a Ruolo that
 * defaults to CESSIONARIO.
 */
using System.Xml.Serialization;

namespace TalbeNo.SDIMassiveClient.Models
{
    public class FattureRicevute
    {
        [XmlElement("DataEmissione")]
        public DataRange DataEmissione { get; set; }

        [XmlElement("DataRicezione")]
        public DataRange DataRicezione { get; set; }

        [XmlElement("Flusso")]
        public Flusso Flusso { get; set; }

        [XmlElement("Ruolo")]
        public string Ruolo { get; set; } = "CESSIONARIO";
    }

    /// <summary>
    /// Each of the three string elements is omitted from the XML when left null, so only the ones
    /// set are written.
    /// </summary>
    public class Flusso
    {
        [XmlElement("Tutte")]
        public string Tutte { get; set; }

        [XmlElement("FatturaB2B")]
        public string FatturaB2B { get; set; }

        [XmlElement("FatturaPA")]
        public string FatturaPA { get; set; }
    }
}
