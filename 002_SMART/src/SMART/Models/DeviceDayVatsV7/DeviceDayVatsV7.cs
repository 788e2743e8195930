namespace SMART.Models.DeviceDayVatsV7 {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SegnalazioneType {
        
        private string matricolaField;
        
        private System.DateTime dataOraField;
        
        private string codiceField;
        
        private string noteField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="normalizedString")]
        public string Matricola {
            get {
                return this.matricolaField;
            }
            set {
                this.matricolaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.DateTime DataOra {
            get {
                return this.dataOraField;
            }
            set {
                this.dataOraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="normalizedString")]
        public string Codice {
            get {
                return this.codiceField;
            }
            set {
                this.codiceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="normalizedString")]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class IdFiscaleType {
        
        private string idPaeseField;
        
        private string idCodiceField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string IdPaese {
            get {
                return this.idPaeseField;
            }
            set {
                this.idPaeseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string IdCodice {
            get {
                return this.idCodiceField;
            }
            set {
                this.idCodiceField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class InterventoTecnicoType {
        
        private string cFTecnicoField;
        
        private IdFiscaleType idIVALaboratorioField;
        
        private System.DateTime dataOraField;
        
        private string codiceField;
        
        private string noteField;
        
        private string numeroSwField;
        
        private System.DateTime dataReleaseField;
        
        private bool dataReleaseFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CFTecnico {
            get {
                return this.cFTecnicoField;
            }
            set {
                this.cFTecnicoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public IdFiscaleType IdIVALaboratorio {
            get {
                return this.idIVALaboratorioField;
            }
            set {
                this.idIVALaboratorioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.DateTime DataOra {
            get {
                return this.dataOraField;
            }
            set {
                this.dataOraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="normalizedString")]
        public string Codice {
            get {
                return this.codiceField;
            }
            set {
                this.codiceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="normalizedString")]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="normalizedString")]
        public string NumeroSw {
            get {
                return this.numeroSwField;
            }
            set {
                this.numeroSwField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.DateTime DataRelease {
            get {
                return this.dataReleaseField;
            }
            set {
                this.dataReleaseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DataReleaseSpecified {
            get {
                return this.dataReleaseFieldSpecified;
            }
            set {
                this.dataReleaseFieldSpecified = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CumulatoType {
        
        private decimal vendutoField;
        
        private decimal vendutoContanteField;
        
        private decimal vendutoNoContanteField;
        
        private decimal incassatoField;
        
        private decimal incassatoRicaricaField;
        
        private decimal incassatoVenditaField;
        
        private decimal totaleResoTubiRestoField;
        
        private decimal totaleCaricatoTubiRestoField;
        
        private decimal totaleResoManualeTubiRestoField;
        
        private decimal totaleCaricatoManualeTubiRestoField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal Venduto {
            get {
                return this.vendutoField;
            }
            set {
                this.vendutoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal VendutoContante {
            get {
                return this.vendutoContanteField;
            }
            set {
                this.vendutoContanteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal VendutoNoContante {
            get {
                return this.vendutoNoContanteField;
            }
            set {
                this.vendutoNoContanteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal Incassato {
            get {
                return this.incassatoField;
            }
            set {
                this.incassatoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal IncassatoRicarica {
            get {
                return this.incassatoRicaricaField;
            }
            set {
                this.incassatoRicaricaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal IncassatoVendita {
            get {
                return this.incassatoVenditaField;
            }
            set {
                this.incassatoVenditaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal TotaleResoTubiResto {
            get {
                return this.totaleResoTubiRestoField;
            }
            set {
                this.totaleResoTubiRestoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal TotaleCaricatoTubiResto {
            get {
                return this.totaleCaricatoTubiRestoField;
            }
            set {
                this.totaleCaricatoTubiRestoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal TotaleResoManualeTubiResto {
            get {
                return this.totaleResoManualeTubiRestoField;
            }
            set {
                this.totaleResoManualeTubiRestoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal TotaleCaricatoManualeTubiResto {
            get {
                return this.totaleCaricatoManualeTubiRestoField;
            }
            set {
                this.totaleCaricatoManualeTubiRestoField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PeriodoType {
        
        private decimal vendutoField;
        
        private decimal vendutoContanteField;
        
        private decimal vendutoNoContanteField;
        
        private decimal incassatoField;
        
        private decimal incassatoRicaricaField;
        
        private decimal incassatoVenditaField;
        
        private decimal totaleResoTubiRestoField;
        
        private decimal totaleCaricatoTubiRestoField;
        
        private decimal totaleResoManualeTubiRestoField;
        
        private decimal totaleCaricatoManualeTubiRestoField;
        
        private System.DateTime dataOraPrelievoPrecField;
        
        private string progressivoPrelievoField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal Venduto {
            get {
                return this.vendutoField;
            }
            set {
                this.vendutoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal VendutoContante {
            get {
                return this.vendutoContanteField;
            }
            set {
                this.vendutoContanteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal VendutoNoContante {
            get {
                return this.vendutoNoContanteField;
            }
            set {
                this.vendutoNoContanteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal Incassato {
            get {
                return this.incassatoField;
            }
            set {
                this.incassatoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal IncassatoRicarica {
            get {
                return this.incassatoRicaricaField;
            }
            set {
                this.incassatoRicaricaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal IncassatoVendita {
            get {
                return this.incassatoVenditaField;
            }
            set {
                this.incassatoVenditaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal TotaleResoTubiResto {
            get {
                return this.totaleResoTubiRestoField;
            }
            set {
                this.totaleResoTubiRestoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal TotaleCaricatoTubiResto {
            get {
                return this.totaleCaricatoTubiRestoField;
            }
            set {
                this.totaleCaricatoTubiRestoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal TotaleResoManualeTubiResto {
            get {
                return this.totaleResoManualeTubiRestoField;
            }
            set {
                this.totaleResoManualeTubiRestoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal TotaleCaricatoManualeTubiResto {
            get {
                return this.totaleCaricatoManualeTubiRestoField;
            }
            set {
                this.totaleCaricatoManualeTubiRestoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.DateTime DataOraPrelievoPrec {
            get {
                return this.dataOraPrelievoPrecField;
            }
            set {
                this.dataOraPrelievoPrecField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="nonNegativeInteger")]
        public string ProgressivoPrelievo {
            get {
                return this.progressivoPrelievoField;
            }
            set {
                this.progressivoPrelievoField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class TicketType {
        
        private decimal pagatoTicketField;
        
        private string numeroTicketField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal PagatoTicket {
            get {
                return this.pagatoTicketField;
            }
            set {
                this.pagatoTicketField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="positiveInteger")]
        public string NumeroTicket {
            get {
                return this.numeroTicketField;
            }
            set {
                this.numeroTicketField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class TotaliType {
        
        private string numeroDocCommercialiField;
        
        private decimal pagatoContantiField;
        
        private bool pagatoContantiFieldSpecified;
        
        private decimal pagatoElettronicoField;
        
        private bool pagatoElettronicoFieldSpecified;
        
        private decimal scontoApagareField;
        
        private bool scontoApagareFieldSpecified;
        
        private TicketType ticketField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="nonNegativeInteger")]
        public string NumeroDocCommerciali {
            get {
                return this.numeroDocCommercialiField;
            }
            set {
                this.numeroDocCommercialiField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal PagatoContanti {
            get {
                return this.pagatoContantiField;
            }
            set {
                this.pagatoContantiField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PagatoContantiSpecified {
            get {
                return this.pagatoContantiFieldSpecified;
            }
            set {
                this.pagatoContantiFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal PagatoElettronico {
            get {
                return this.pagatoElettronicoField;
            }
            set {
                this.pagatoElettronicoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PagatoElettronicoSpecified {
            get {
                return this.pagatoElettronicoFieldSpecified;
            }
            set {
                this.pagatoElettronicoFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal ScontoApagare {
            get {
                return this.scontoApagareField;
            }
            set {
                this.scontoApagareField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ScontoApagareSpecified {
            get {
                return this.scontoApagareFieldSpecified;
            }
            set {
                this.scontoApagareFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TicketType Ticket {
            get {
                return this.ticketField;
            }
            set {
                this.ticketField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class IVAType {
        
        private decimal aliquotaIVAField;
        
        private decimal impostaField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal AliquotaIVA {
            get {
                return this.aliquotaIVAField;
            }
            set {
                this.aliquotaIVAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal Imposta {
            get {
                return this.impostaField;
            }
            set {
                this.impostaField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DatiRegistratoriTelematiciType {
        
        private object itemField;
        
        private decimal ammontareField;
        
        private string rifNormativoField;
        
        private decimal importoParzialeField;
        
        private decimal totaleAmmontareResiField;
        
        private bool totaleAmmontareResiFieldSpecified;
        
        private decimal totaleAmmontareAnnulliField;
        
        private bool totaleAmmontareAnnulliFieldSpecified;
        
        private decimal beniInSospesoField;
        
        private bool beniInSospesoFieldSpecified;
        
        private decimal nonRiscossoServiziField;
        
        private bool nonRiscossoServiziFieldSpecified;
        
        private decimal nonRiscossoFattureField;
        
        private bool nonRiscossoFattureFieldSpecified;
        
        private decimal totaleDaFattureRTField;
        
        private bool totaleDaFattureRTFieldSpecified;
        
        private decimal nonRiscossoDCRaSSNField;
        
        private bool nonRiscossoDCRaSSNFieldSpecified;
        
        private decimal nonRiscossoOmaggioField;
        
        private bool nonRiscossoOmaggioFieldSpecified;
        
        private string codiceAttivitaField;
        
        [System.Xml.Serialization.XmlElementAttribute("IVA", typeof(IVAType), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("Natura", typeof(NaturaType), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("VentilazioneIVA", typeof(VentilazioneIVAType), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal Ammontare {
            get {
                return this.ammontareField;
            }
            set {
                this.ammontareField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="normalizedString")]
        public string RifNormativo {
            get {
                return this.rifNormativoField;
            }
            set {
                this.rifNormativoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal ImportoParziale {
            get {
                return this.importoParzialeField;
            }
            set {
                this.importoParzialeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal TotaleAmmontareResi {
            get {
                return this.totaleAmmontareResiField;
            }
            set {
                this.totaleAmmontareResiField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotaleAmmontareResiSpecified {
            get {
                return this.totaleAmmontareResiFieldSpecified;
            }
            set {
                this.totaleAmmontareResiFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal TotaleAmmontareAnnulli {
            get {
                return this.totaleAmmontareAnnulliField;
            }
            set {
                this.totaleAmmontareAnnulliField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotaleAmmontareAnnulliSpecified {
            get {
                return this.totaleAmmontareAnnulliFieldSpecified;
            }
            set {
                this.totaleAmmontareAnnulliFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal BeniInSospeso {
            get {
                return this.beniInSospesoField;
            }
            set {
                this.beniInSospesoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BeniInSospesoSpecified {
            get {
                return this.beniInSospesoFieldSpecified;
            }
            set {
                this.beniInSospesoFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal NonRiscossoServizi {
            get {
                return this.nonRiscossoServiziField;
            }
            set {
                this.nonRiscossoServiziField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NonRiscossoServiziSpecified {
            get {
                return this.nonRiscossoServiziFieldSpecified;
            }
            set {
                this.nonRiscossoServiziFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal NonRiscossoFatture {
            get {
                return this.nonRiscossoFattureField;
            }
            set {
                this.nonRiscossoFattureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NonRiscossoFattureSpecified {
            get {
                return this.nonRiscossoFattureFieldSpecified;
            }
            set {
                this.nonRiscossoFattureFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal TotaleDaFattureRT {
            get {
                return this.totaleDaFattureRTField;
            }
            set {
                this.totaleDaFattureRTField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotaleDaFattureRTSpecified {
            get {
                return this.totaleDaFattureRTFieldSpecified;
            }
            set {
                this.totaleDaFattureRTFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal NonRiscossoDCRaSSN {
            get {
                return this.nonRiscossoDCRaSSNField;
            }
            set {
                this.nonRiscossoDCRaSSNField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NonRiscossoDCRaSSNSpecified {
            get {
                return this.nonRiscossoDCRaSSNFieldSpecified;
            }
            set {
                this.nonRiscossoDCRaSSNFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal NonRiscossoOmaggio {
            get {
                return this.nonRiscossoOmaggioField;
            }
            set {
                this.nonRiscossoOmaggioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NonRiscossoOmaggioSpecified {
            get {
                return this.nonRiscossoOmaggioFieldSpecified;
            }
            set {
                this.nonRiscossoOmaggioFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="positiveInteger")]
        public string CodiceAttivita {
            get {
                return this.codiceAttivitaField;
            }
            set {
                this.codiceAttivitaField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ElencoCorrispettiviType {
        
        private DatiRegistratoriTelematiciType[] riepilogoField;
        
        private TotaliType totaliField;
        
        [System.Xml.Serialization.XmlElementAttribute("Riepilogo", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DatiRegistratoriTelematiciType[] Riepilogo {
            get {
                return this.riepilogoField;
            }
            set {
                this.riepilogoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TotaliType Totali {
            get {
                return this.totaliField;
            }
            set {
                this.totaliField = value;
            }
        }
    }
}
