namespace SMART.Models
{
    /// <summary>
    /// One error of a tax office reply.
    /// </summary>
    public class Errore
    {
        public string Codice { get; set; }
        public string Descrizione { get; set; }
    }

    /// <summary>
    /// The Errori element of a takings reply; only a single Errore child is bound.
    /// </summary>
    public class ErroriResponse
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Errore")]
        public Errore Errore { get; set; }
    }
}
