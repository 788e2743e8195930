/*
 * Maps one XML document to a tree of plain classes for XmlSerializer. The DatiCorrispettivi root
 * holds a transmission header, optional sections and two attributes. Each nested class becomes a
 * child element named by its XmlElement attribute. There is no behaviour beyond the attributes and
 * the list initializers, so serializing or deserializing the root walks the whole graph. Whether
 * an element can be absent follows from its C# type: a null class or string property writes no
 * element, while a plain decimal, long or DateTime is always written, even when left at 0 or
 * DateTime.MinValue.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace TalbeNo.SDIMassiveClient.Models
{
    /// <summary>
    /// XML Schema for Corrispettivi data export via SDI Massive API.
    /// Namespace: http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0
    /// </summary>
    [XmlRootAttribute("DatiCorrispettivi", Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    public class DatiCorrispettivi
    {
        /// <summary>
        /// This stays null unless a caller assigns it, and a null value writes no element.
        /// </summary>
        [XmlElement("Trasmissione")]
        public DatiTrasmissione Trasmissione { get; set; }

        [XmlElement("PeriodoInattivo")]
        public PeriodoInattivo PeriodoInattivo { get; set; }

        /// <summary>
        /// This is nullable, unlike the plain DateTime fields elsewhere, so it can hold no value
        /// instead of DateTime.MinValue.
        /// </summary>
        [XmlElement("DataOraRilevazione")]
        public DateTime? DataOraRilevazione { get; set; }

        /// <summary>
        /// XmlElement on a list writes one sibling element per item with no wrapper. The
        /// initializer keeps the list non-null, so an empty list writes nothing and callers can Add
        /// without a null check.
        /// </summary>
        [XmlElement("InterventoTecnico")]
        public List<InterventoTecnico> InterventoTecnico { get; set; } = new List<InterventoTecnico>();

        /// <summary>
        /// This uses the same repeated-element mapping as InterventoTecnico: one element per item,
        /// and none when the list is empty.
        /// </summary>
        [XmlElement("Segnalazione")]
        public List<Segnalazione> Segnalazione { get; set; } = new List<Segnalazione>();

        /// <summary>
        /// DatiRT, DatiDA and DatiDC are separate properties, each omitted when null, and nothing
        /// in these classes stops more than one from being set.
        /// </summary>
        [XmlElement("DatiRT")]
        public ElencoCorrispettivi DatiRT { get; set; }

        [XmlElement("DatiDA")]
        public DatiDistributoriAutomatici DatiDA { get; set; }

        [XmlElement("DatiDC")]
        public DocumentoCommerciale DatiDC { get; set; }

        /// <summary>
        /// These are written as attributes on the root element, not as child elements, and a null
        /// string leaves the attribute out.
        /// </summary>
        [XmlAttribute("versione")]
        public string Versione { get; set; }

        [XmlAttribute("simulazione")]
        public string Simulazione { get; set; }
    }

    /// <summary>
    /// Progressivo is a long, so it is always written, as 0 if never set; the string and
    /// Dispositivo members drop out when null.
    /// </summary>
    public class DatiTrasmissione
    {
        [XmlElement("Progressivo")]
        public long Progressivo { get; set; }

        [XmlElement("Formato")]
        public string Formato { get; set; }

        [XmlElement("Dispositivo")]
        public Dispositivo Dispositivo { get; set; }

        [XmlElement("CodiceFiscaleEsercente")]
        public string CodiceFiscaleEsercente { get; set; }

        [XmlElement("PIVAEsercente")]
        public string PIVAEsercente { get; set; }
    }

    public class Dispositivo
    {
        [XmlElement("Tipo")]
        public string Tipo { get; set; }

        [XmlElement("IdDispositivo")]
        public string IdDispositivo { get; set; }

        /// <summary>
        /// This is optional, but once a GeoLoc is set both Lat and Long are written, as 0 if only
        /// one was assigned.
        /// </summary>
        [XmlElement("GeoLocalizzazione")]
        public GeoLoc GeoLocalizzazione { get; set; }
    }

    public class GeoLoc
    {
        [XmlElement("Lat")]
        public decimal Lat { get; set; }

        [XmlElement("Long")]
        public decimal Long { get; set; }
    }

    /// <summary>
    /// Dal and Al are both plain DateTime, so a PeriodoInattivo instance always writes both, and an
    /// unassigned bound comes out as DateTime.MinValue.
    /// </summary>
    public class PeriodoInattivo
    {
        [XmlElement("Dal")]
        public DateTime Dal { get; set; }

        [XmlElement("Al")]
        public DateTime Al { get; set; }
    }

    /// <summary>
    /// Totali is a single optional child, while Riepilogo repeats once per
    /// DatiRegistratoriTelematici with no wrapper element.
    /// </summary>
    public class ElencoCorrispettivi
    {
        [XmlElement("Totali")]
        public Totali Totali { get; set; }

        [XmlElement("Riepilogo")]
        public List<DatiRegistratoriTelematici> Riepilogo { get; set; } = new List<DatiRegistratoriTelematici>();
    }

    /// <summary>
    /// This is one Riepilogo entry. Every amount is decimal? and CodiceAttivita is int?, so each
    /// can be left without a value. IVA, Natura, VentilazioneIVA and RifNormativo are reference
    /// types and drop out when null.
    /// </summary>
    public class DatiRegistratoriTelematici
    {
        [XmlElement("IVA")]
        public IVA IVA { get; set; }

        [XmlElement("Natura")]
        public string Natura { get; set; }

        [XmlElement("VentilazioneIVA")]
        public string VentilazioneIVA { get; set; }

        [XmlElement("Ammontare")]
        public decimal? Ammontare { get; set; }

        [XmlElement("RifNormativo")]
        public string RifNormativo { get; set; }

        [XmlElement("TotaleAmmontareResi")]
        public decimal? TotaleAmmontareResi { get; set; }

        [XmlElement("TotaleAmmontareAnnulli")]
        public decimal? TotaleAmmontareAnnulli { get; set; }

        [XmlElement("ImportoParziale")]
        public decimal? ImportoParziale { get; set; }

        [XmlElement("BeniInSospeso")]
        public decimal? BeniInSospeso { get; set; }

        [XmlElement("NonRiscossoServizi")]
        public decimal? NonRiscossoServizi { get; set; }

        [XmlElement("NonRiscossoFatture")]
        public decimal? NonRiscossoFatture { get; set; }

        [XmlElement("TotaleDaFattureRT")]
        public decimal? TotaleDaFattureRT { get; set; }

        [XmlElement("NonRiscossoDCRaSSN")]
        public decimal? NonRiscossoDCRaSSN { get; set; }

        [XmlElement("NonRiscossoOmaggio")]
        public decimal? NonRiscossoOmaggio { get; set; }

        /// <summary>
        /// This is an integer here, while DettaglioDocCom holds CodiceAttivita as a string, so the
        /// two sections read and write this value differently.
        /// </summary>
        [XmlElement("CodiceAttivita")]
        public int? CodiceAttivita { get; set; }
    }

    /// <summary>
    /// DatiRegistratoriTelematici and DettaglioDocCom both use this class. AliquotaIVA is a plain
    /// decimal, so it is always written once an IVA object exists, as 0 if unset, while Imposta may
    /// have no value.
    /// </summary>
    public class IVA
    {
        [XmlElement("AliquotaIVA")]
        public decimal AliquotaIVA { get; set; }

        [XmlElement("Imposta")]
        public decimal? Imposta { get; set; }
    }

    /// <summary>
    /// Periodo and Cumulato share their first ten element names; only Periodo adds
    /// DataOraPrelievoPrec and ProgressivoPrelievo.
    /// </summary>
    public class DatiDistributoriAutomatici
    {
        [XmlElement("Periodo")]
        public Periodo Periodo { get; set; }

        [XmlElement("Cumulato")]
        public Cumulato Cumulato { get; set; }
    }

    /// <summary>
    /// All fields are non-nullable, so every element is written whenever a Periodo is present. A
    /// caller who fills only some of them gets 0 or DateTime.MinValue in the rest.
    /// </summary>
    public class Periodo
    {
        [XmlElement("Venduto")]
        public decimal Venduto { get; set; }

        [XmlElement("VendutoContante")]
        public decimal VendutoContante { get; set; }

        [XmlElement("VendutoNoContante")]
        public decimal VendutoNoContante { get; set; }

        [XmlElement("Incassato")]
        public decimal Incassato { get; set; }

        [XmlElement("IncassatoRicarica")]
        public decimal IncassatoRicarica { get; set; }

        [XmlElement("IncassatoVendita")]
        public decimal IncassatoVendita { get; set; }

        [XmlElement("TotaleResoTubiResto")]
        public decimal TotaleResoTubiResto { get; set; }

        [XmlElement("TotaleCaricatoTubiResto")]
        public decimal TotaleCaricatoTubiResto { get; set; }

        [XmlElement("TotaleResoManualeTubiResto")]
        public decimal TotaleResoManualeTubiResto { get; set; }

        [XmlElement("TotaleCaricatoManualeTubiResto")]
        public decimal TotaleCaricatoManualeTubiResto { get; set; }

        [XmlElement("DataOraPrelievoPrec")]
        public DateTime DataOraPrelievoPrec { get; set; }

        [XmlElement("ProgressivoPrelievo")]
        public long ProgressivoPrelievo { get; set; }
    }

    /// <summary>
    /// This has the same ten decimals as Periodo, again all non-nullable, without Periodo's two
    /// trailing timestamp and counter fields.
    /// </summary>
    public class Cumulato
    {
        [XmlElement("Venduto")]
        public decimal Venduto { get; set; }

        [XmlElement("VendutoContante")]
        public decimal VendutoContante { get; set; }

        [XmlElement("VendutoNoContante")]
        public decimal VendutoNoContante { get; set; }

        [XmlElement("Incassato")]
        public decimal Incassato { get; set; }

        [XmlElement("IncassatoRicarica")]
        public decimal IncassatoRicarica { get; set; }

        [XmlElement("IncassatoVendita")]
        public decimal IncassatoVendita { get; set; }

        [XmlElement("TotaleResoTubiResto")]
        public decimal TotaleResoTubiResto { get; set; }

        [XmlElement("TotaleCaricatoTubiResto")]
        public decimal TotaleCaricatoTubiResto { get; set; }

        [XmlElement("TotaleResoManualeTubiResto")]
        public decimal TotaleResoManualeTubiResto { get; set; }

        [XmlElement("TotaleCaricatoManualeTubiResto")]
        public decimal TotaleCaricatoManualeTubiResto { get; set; }
    }

    /// <summary>
    /// This carries its own copy of the NumeroDocCommerciali, PagatoContanti, PagatoElettronico,
    /// ScontoApagare and Ticket fields that Totali groups separately. Imponibile, Iva, TotaleResi,
    /// TotaleAnnulli and DataEmissione are non-nullable and always written; the NonRiscosso amounts
    /// and the payment totals are nullable.
    /// </summary>
    public class DocumentoCommerciale
    {
        [XmlElement("IvaIdPaese")]
        public string IvaIdPaese { get; set; }

        [XmlElement("IvaIdCodice")]
        public string IvaIdCodice { get; set; }

        [XmlElement("Imponibile")]
        public decimal Imponibile { get; set; }

        [XmlElement("Iva")]
        public decimal Iva { get; set; }

        [XmlElement("TotaleResi")]
        public decimal TotaleResi { get; set; }

        [XmlElement("TotaleAnnulli")]
        public decimal TotaleAnnulli { get; set; }

        [XmlElement("DataEmissione")]
        public DateTime DataEmissione { get; set; }

        [XmlElement("ImponibileNonRiscosso")]
        public decimal? ImponibileNonRiscosso { get; set; }

        [XmlElement("NonRiscossoFattura")]
        public decimal? NonRiscossoFattura { get; set; }

        [XmlElement("NonRiscossoPrestazione")]
        public decimal? NonRiscossoPrestazione { get; set; }

        [XmlElement("NonRiscossoCessione")]
        public decimal? NonRiscossoCessione { get; set; }

        [XmlElement("NonRiscossoOmaggio")]
        public decimal? NonRiscossoOmaggio { get; set; }

        /// <summary>
        /// Each DettaglioDocCom becomes its own sibling element, and the initializer keeps the list
        /// non-null.
        /// </summary>
        [XmlElement("DettaglioDocCom")]
        public List<DettaglioDocCom> DettaglioDocCom { get; set; } = new List<DettaglioDocCom>();

        [XmlElement("NumeroDocCommerciali")]
        public long? NumeroDocCommerciali { get; set; }

        [XmlElement("PagatoContanti")]
        public decimal? PagatoContanti { get; set; }

        [XmlElement("PagatoElettronico")]
        public decimal? PagatoElettronico { get; set; }

        [XmlElement("ScontoApagare")]
        public decimal? ScontoApagare { get; set; }

        [XmlElement("Ticket")]
        public Ticket Ticket { get; set; }
    }

    /// <summary>
    /// A detail row holds the IVA block and Natura, then three plain decimals that are written as 0
    /// when unset.
    /// </summary>
    public class DettaglioDocCom
    {
        [XmlElement("IVA")]
        public IVA IVA { get; set; }

        [XmlElement("Natura")]
        public string Natura { get; set; }

        [XmlElement("ImponibileVendite")]
        public decimal ImponibileVendite { get; set; }

        [XmlElement("Resi")]
        public decimal Resi { get; set; }

        [XmlElement("Annulli")]
        public decimal Annulli { get; set; }

        /// <summary>
        /// This is kept as text, so the value is written exactly as assigned, leading zeros
        /// included.
        /// </summary>
        [XmlElement("CodiceAttivita")]
        public string CodiceAttivita { get; set; }
    }

    /// <summary>
    /// These repeat under the root through the InterventoTecnico list. IdIVALaboratorio reuses
    /// IdFiscale, and DataOra is always written.
    /// </summary>
    public class InterventoTecnico
    {
        [XmlElement("CFTecnico")]
        public string CFTecnico { get; set; }

        [XmlElement("IdIVALaboratorio")]
        public IdFiscale IdIVALaboratorio { get; set; }

        [XmlElement("DataOra")]
        public DateTime DataOra { get; set; }

        [XmlElement("Codice")]
        public string Codice { get; set; }

        [XmlElement("Note")]
        public string Note { get; set; }
    }

    /// <summary>
    /// This is like InterventoTecnico, but with Matricola in place of CFTecnico and
    /// IdIVALaboratorio; DataOra is always written.
    /// </summary>
    public class Segnalazione
    {
        [XmlElement("Matricola")]
        public string Matricola { get; set; }

        [XmlElement("DataOra")]
        public DateTime DataOra { get; set; }

        [XmlElement("Codice")]
        public string Codice { get; set; }

        [XmlElement("Note")]
        public string Note { get; set; }
    }

    /// <summary>
    /// Totali and DocumentoCommerciale both use this class. A Ticket object with neither field set
    /// still produces a Ticket element.
    /// </summary>
    public class Ticket
    {
        [XmlElement("PagatoTicket")]
        public decimal? PagatoTicket { get; set; }

        [XmlElement("NumeroTicket")]
        public long? NumeroTicket { get; set; }
    }

    /// <summary>
    /// This is the optional summary under DatiRT, and every field in it may be left without a
    /// value.
    /// </summary>
    public class Totali
    {
        [XmlElement("NumeroDocCommerciali")]
        public long? NumeroDocCommerciali { get; set; }

        [XmlElement("PagatoContanti")]
        public decimal? PagatoContanti { get; set; }

        [XmlElement("PagatoElettronico")]
        public decimal? PagatoElettronico { get; set; }

        [XmlElement("ScontoApagare")]
        public decimal? ScontoApagare { get; set; }

        [XmlElement("Ticket")]
        public Ticket Ticket { get; set; }
    }

    /// <summary>
    /// This is a two-string identifier, and a string left null is omitted from the output.
    /// </summary>
    public class IdFiscale
    {
        [XmlElement("IdPaese")]
        public string IdPaese { get; set; }

        [XmlElement("IdCodice")]
        public string IdCodice { get; set; }
    }
}
