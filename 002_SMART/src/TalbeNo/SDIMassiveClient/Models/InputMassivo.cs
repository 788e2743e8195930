/*
 * These XmlSerializer classes build an InputMassivo request. The root holds a TipoRichiesta, which
 * carries a Fatture block, a Corrispettivi block or both, and each is omitted when null. Each
 * block starts with its own default Richiesta code.
 */
using System.Xml.Serialization;

namespace TalbeNo.SDIMassiveClient.Models
{
    /// <summary>
    /// Concrete, serializable classes for the SDI Massive Download request InputMassivo.xml.
    /// XML namespace: http://www.sogei.it/InputPubblico
    /// </summary>
    [XmlRootAttribute("InputMassivo", Namespace = "http://www.sogei.it/InputPubblico")]
    public class InputMassivo
    {
        [XmlElementAttribute("TipoRichiesta")]
        public TipoRichiesta TipoRichiesta { get; set; }
    }

    public class TipoRichiesta
    {
        [XmlElementAttribute("Fatture")]
        public Fatture Fatture { get; set; }

        [XmlElementAttribute("Corrispettivi")]
        public Corrispettivi Corrispettivi { get; set; }
    }

    /// <summary>
    /// All members are reference types and drop out when null, except Richiesta, which starts as
    /// "FATT".
    /// </summary>
    public class Fatture
    {
        [XmlElementAttribute("ElencoPiva")]
        public ElencoPiva ElencoPiva { get; set; }

        [XmlElementAttribute("TipoRicerca")]
        public string TipoRicerca { get; set; }

        [XmlElementAttribute("TipoOutput")]
        public string TipoOutput { get; set; }

        [XmlElementAttribute("FattureEmesse")]
        public FattureEmesse FattureEmesse { get; set; }

        [XmlElementAttribute("FattureRicevute")]
        public FattureRicevute FattureRicevute { get; set; }

        [XmlElementAttribute("FattureFEDisposizione")]
        public FattureFEDisposizione FattureFEDisposizione { get; set; }

        [XmlElementAttribute("FattureSDI")]
        public FattureSDI FattureSDI { get; set; }

        /// <summary>
        /// This is initialized so a freshly built block writes the element unless a caller sets it
        /// to null.
        /// </summary>
        [XmlElementAttribute("Richiesta")]
        public string Richiesta { get; set; } = "FATT";
    }

    public class Corrispettivi
    {
        [XmlElementAttribute("DataRilevazione")]
        public DataRange DataRilevazione { get; set; }

        [XmlElementAttribute("ElencoPiva")]
        public ElencoPiva ElencoPiva { get; set; }

        [XmlElementAttribute("TipoCorrispettivo")]
        public string TipoCorrispettivo { get; set; }

        /// <summary>
        /// This follows the same pattern as Fatture but with its own default code, so the two
        /// blocks can be told apart by this element.
        /// </summary>
        [XmlElementAttribute("Richiesta")]
        public string Richiesta { get; set; } = "CORR";
    }
}
