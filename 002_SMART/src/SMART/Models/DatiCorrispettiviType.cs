/*
 * Maps a daily takings XML document to classes for XmlSerializer. The root holds a transmission
 * header with the device id, the time of detection, the DatiRT summary rows and any technical
 * interventions. Each summary row names one VAT case (a rate with its tax, a nature or
 * ventilation) plus its amounts.
 */
namespace SMART.Models
{
    /// <summary>
    /// Daily takings file of the older schema (without Totali). Only the root is namespaced; its
    /// children are unqualified. The enums it uses are in DeviceDayVats.cs.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    [System.Xml.Serialization.XmlRootAttribute("DatiCorrispettivi", Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0", IsNullable = false)]
    public class DatiCorrispettiviType
    {
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TrasmissioneType Trasmissione { get; set; }

        /// <summary>
        /// A plain DateTime with no matching Specified flag, so it is always written, as an
        /// xs:dateTime value.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.DateTime DataOraRilevazione { get; set; }

        /// <summary>The DatiRT element.</summary>
        [System.Xml.Serialization.XmlElementAttribute("DatiRT", typeof(ElencoCorrispettiviType), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object Item { get; set; }

        /// <summary>
        /// Each array entry becomes its own InterventoTecnico element directly under the root, with
        /// no wrapper element. A null array writes no element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("InterventoTecnico", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public InterventoTecnicoType[] InterventoTecnico { get; set; }
    }

    /// <summary>
    /// Header of a transmission: a progressive value and the device that sent it.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    public class TrasmissioneType
    {
        /// <summary>
        /// Kept as a string, so any leading zeros are written exactly as they are stored.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Progressivo { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DispositivoType Dispositivo { get; set; }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    public class DispositivoType
    {
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string IdDispositivo { get; set; }
    }

    /// <summary>
    /// One technical intervention on the device: when it happened and its code.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    public class InterventoTecnicoType
    {
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.DateTime DataOra { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Codice { get; set; }
    }

    /// <summary>
    /// Type held by the root's Item when DatiRT is present.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    public class ElencoCorrispettiviType
    {
        /// <summary>
        /// Rows repeat directly inside DatiRT, one Riepilogo element per array entry.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Riepilogo", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DatiRegistratoriTelematiciType[] Riepilogo { get; set; }
    }

    /// <summary>
    /// One summary row, usually one per VAT case.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    public class DatiRegistratoriTelematiciType
    {
        /// <summary>
        /// The element name comes from the runtime type of Item: an IVAType writes IVA, a
        /// NaturaType writes Natura, and a VentilazioneIVAType writes VentilazioneIVA. Any other
        /// type cannot be serialized.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("IVA", typeof(IVAType), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("Natura", typeof(NaturaType), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("VentilazioneIVA", typeof(VentilazioneIVAType), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object Item { get; set; }

        /// <summary>
        /// Decimal members have no Specified flag, so a zero amount is still written as its own
        /// element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal Ammontare { get; set; }

        /// <summary>
        /// Same rule as Ammontare: written even when it is zero.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal TotaleAmmontareResi { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal TotaleAmmontareAnnulli { get; set; }
    }

    /// <summary>
    /// Fills the IVA choice of a summary row.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    public class IVAType
    {
        /// <summary>
        /// Decimals are written with a dot as the decimal separator and no thousands separator,
        /// whatever the current culture. For example, a rate of 22 is written as 22.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal AliquotaIVA { get; set; }

        /// <summary>
        /// Tax for this row's rate, written in the same format as AliquotaIVA.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal Imposta { get; set; }
    }
}
