/*
 * Maps classes to XML elements for XmlSerializer: the attributes on each class and property fix
 * element names, namespaces and attribute placement when a document is read or written. The first
 * root type holds one DatiTrasmissione block, an array of DocumentoCommerciale entries, a
 * Signature and a decimal versione attribute. Each DocumentoCommerciale may carry a ResoAnnullo
 * block and a list of payment entries. ToshibaLotteryResult is a second root that holds a range of
 * progressive numbers and an array of per-document outcomes. All properties are plain get/set over
 * backing fields with no checks.
 */
namespace SMART.Models
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/doccommercialilotteria/v1.0")]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "DocCommercialiLotteria", Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/doccommercialilotteria/v1.0", IsNullable = false)]
    public class ToshibaLottery
    {

        /// <summary>
        /// The property's XmlElement sets Namespace to empty, so DatiTrasmissione is written
        /// unqualified even though the root element sits in the document namespace.
        /// </summary>
        private DatiTrasmissione datiTrasmissioneField;

        /// <summary>
        /// Because the array property carries XmlElement rather than XmlArray, each entry becomes a
        /// DocumentoCommerciale element placed directly under the root, with no wrapper element
        /// around them.
        /// </summary>
        private DocumentoCommerciale[] documentoCommercialeField;

        /// <summary>
        /// The Signature element is placed in the XML digital signature namespace instead of the
        /// root's namespace, as XML signature processing expects.
        /// </summary>
        private Signature signatureField;

        /// <summary>
        /// versione is written as an attribute on the root element; being a decimal value type, it
        /// is always emitted, as 0 when never set.
        /// </summary>
        private decimal versioneField;

        public ToshibaLottery Clone()
        {
            // MemberwiseClone makes a shallow copy: the clone shares the same DatiTrasmissione,
            // Signature and DocumentoCommerciale array, so editing clone.DocumentoCommerciale[0]
            // also changes the original, while assigning a new array to the clone leaves the
            // original untouched.
            return this.MemberwiseClone() as ToshibaLottery;

        }
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "")]
        public DatiTrasmissione DatiTrasmissione
        {
            get
            {
                return this.datiTrasmissioneField;
            }
            set
            {
                this.datiTrasmissioneField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DocumentoCommerciale", Namespace = "")]
        public DocumentoCommerciale[] DocumentoCommerciale
        {
            get
            {
                return this.documentoCommercialeField;
            }
            set
            {
                this.documentoCommercialeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public Signature Signature
        {
            get
            {
                return this.signatureField;
            }
            set
            {
                this.signatureField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal versione
        {
            get
            {
                return this.versioneField;
            }
            set
            {
                this.versioneField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class DocumentoCommerciale
    {

        private string idClienteField;

        /// <summary>
        /// DataOra is a value type, so an unset value is still serialized, as DateTime.MinValue,
        /// rather than being omitted.
        /// </summary>
        private System.DateTime dataOraField;

        private string numeroProgressivoField;

        /// <summary>
        /// Ammontare is always written; an amount that was never assigned appears as 0.
        /// </summary>
        private decimal ammontareField;

        /// <summary>
        /// A null ResoAnnullo writes no element at all, which is how a document without a
        /// ResoAnnullo block is represented.
        /// </summary>
        private DocumentoCommercialeResoAnnullo resoAnnulloField;

        /// <summary>
        /// XmlArrayItem wraps the list: the entries go inside one Vendita element, each written as
        /// a DatiPagamento child.
        /// </summary>
        private DocumentoCommercialeDatiPagamento[] venditaField;

        /// <remarks/>
        public string IdCliente
        {
            get
            {
                return this.idClienteField;
            }
            set
            {
                this.idClienteField = value;
            }
        }

        /// <remarks/>
        public System.DateTime DataOra
        {
            get
            {
                return this.dataOraField;
            }
            set
            {
                this.dataOraField = value;
            }
        }

        /// <remarks/>
        public string NumeroProgressivo
        {
            get
            {
                return this.numeroProgressivoField;
            }
            set
            {
                this.numeroProgressivoField = value;
            }
        }

        /// <remarks/>
        public decimal Ammontare
        {
            get
            {
                return this.ammontareField;
            }
            set
            {
                this.ammontareField = value;
            }
        }

        /// <remarks/>
        public DocumentoCommercialeResoAnnullo ResoAnnullo
        {
            get
            {
                return this.resoAnnulloField;
            }
            set
            {
                this.resoAnnulloField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("DatiPagamento", IsNullable = false)]
        public DocumentoCommercialeDatiPagamento[] Vendita
        {
            get
            {
                return this.venditaField;
            }
            set
            {
                this.venditaField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocumentoCommercialeResoAnnullo
    {

        /// <summary>
        /// Tipologia is kept as free text; nothing here restricts it to particular values.
        /// </summary>
        private string tipologiaField;

        private System.DateTime dataOraField;

        private string progressivoField;

        /// <summary>
        /// Dispositivo nests a further block inside ResoAnnullo; a null value leaves that element
        /// out.
        /// </summary>
        private DocumentoCommercialeResoAnnulloDispositivo dispositivoField;

        /// <remarks/>
        public string Tipologia
        {
            get
            {
                return this.tipologiaField;
            }
            set
            {
                this.tipologiaField = value;
            }
        }

        /// <remarks/>
        public System.DateTime DataOra
        {
            get
            {
                return this.dataOraField;
            }
            set
            {
                this.dataOraField = value;
            }
        }

        /// <remarks/>
        public string Progressivo
        {
            get
            {
                return this.progressivoField;
            }
            set
            {
                this.progressivoField = value;
            }
        }

        /// <remarks/>
        public DocumentoCommercialeResoAnnulloDispositivo Dispositivo
        {
            get
            {
                return this.dispositivoField;
            }
            set
            {
                this.dispositivoField = value;
            }
        }
    }
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "DocumentiLotteria", Namespace = "", IsNullable = false)]
    public class ToshibaLotteryResult
    {

        /// <summary>
        /// Both range bounds are strings, so leading zeros survive a read and write round trip, and
        /// no numeric ordering or range check is applied to them.
        /// </summary>
        private string daProgressivoField;

        private string aProgressivoField;

        /// <summary>
        /// XmlElement on the array means repeated DocumentoLotteria elements directly under the
        /// DocumentiLotteria root are gathered into this one array when read.
        /// </summary>
        private DocumentiLotteriaDocumentoLotteria[] documentoLotteriaField;

        /// <remarks/>
        public string DaProgressivo
        {
            get
            {
                return this.daProgressivoField;
            }
            set
            {
                this.daProgressivoField = value;
            }
        }

        /// <remarks/>
        public string AProgressivo
        {
            get
            {
                return this.aProgressivoField;
            }
            set
            {
                this.aProgressivoField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DocumentoLotteria")]
        public DocumentiLotteriaDocumentoLotteria[] DocumentoLotteria
        {
            get
            {
                return this.documentoLotteriaField;
            }
            set
            {
                this.documentoLotteriaField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocumentiLotteriaDocumentoLotteria
    {

        private string progressivoField;

        private System.DateTime dataEmissioneField;

        /// <summary>
        /// If a DataEsito element is missing from the input, deserialization leaves the field at
        /// DateTime.MinValue, so callers need to check for that value before using it as a real
        /// date.
        /// </summary>
        private System.DateTime dataEsitoField;

        private string idOperazioneField;

        /// <summary>
        /// Esito is stored exactly as read, as a string, with no parsing into a fixed set of
        /// outcomes.
        /// </summary>
        private string esitoField;

        /// <remarks/>
        public string Progressivo
        {
            get
            {
                return this.progressivoField;
            }
            set
            {
                this.progressivoField = value;
            }
        }

        /// <remarks/>
        public System.DateTime DataEmissione
        {
            get
            {
                return this.dataEmissioneField;
            }
            set
            {
                this.dataEmissioneField = value;
            }
        }

        /// <remarks/>
        public System.DateTime DataEsito
        {
            get
            {
                return this.dataEsitoField;
            }
            set
            {
                this.dataEsitoField = value;
            }
        }

        /// <remarks/>
        public string IdOperazione
        {
            get
            {
                return this.idOperazioneField;
            }
            set
            {
                this.idOperazioneField = value;
            }
        }

        /// <remarks/>
        public string Esito
        {
            get
            {
                return this.esitoField;
            }
            set
            {
                this.esitoField = value;
            }
        }
    }

}
