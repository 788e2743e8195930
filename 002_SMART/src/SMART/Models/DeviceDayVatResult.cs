/*
 * Maps the XML outcome of an operation to objects through XmlSerializer attributes. The
 * EsitoOperazione root is namespace-qualified, but its IdOperazione and Errori children are
 * matched in the empty namespace, while Signature is matched in the XML digital signature
 * namespace. An error reply nests as Errori, then Errore, then Codice and Descrizione.
 * XmlSerializer leaves a property null when its element is absent, so a reply without errors has a
 * null Errori.
 */
namespace SMART.Models
{
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/v1.0")]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "EsitoOperazione", Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/v1.0", IsNullable = false)]
    public class DeviceDayVatResult
    {

        private string idOperazioneField;

        private Errori erroriField;

        private SignatureType signatureField;

        [System.Xml.Serialization.XmlElement(Namespace = "")]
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

        [System.Xml.Serialization.XmlElement(Namespace = "")]
        public Errori Errori
        {
            get
            {
                return this.erroriField;
            }
            set
            {
                this.erroriField = value;
            }
        }

        [System.Xml.Serialization.XmlElement(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public SignatureType Signature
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
    }

    /// <summary>
    /// Its XmlRoot attribute only matters when Errori is serialized on its own; inside
    /// DeviceDayVatResult the element name comes from the property.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Errori
    {

        private ErroriErrore erroreField;

        public ErroriErrore Errore
        {
            get
            {
                return this.erroreField;
            }
            set
            {
                this.erroreField = value;
            }
        }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ErroriErrore
    {

        /// <summary>
        /// Codice is a byte, so XmlSerializer accepts only codes 0 to 255; a larger or non-numeric
        /// code makes deserialization throw.
        /// </summary>
        private byte codiceField;

        private string descrizioneField;

        public byte Codice
        {
            get
            {
                return this.codiceField;
            }
            set
            {
                this.codiceField = value;
            }
        }

        public string Descrizione
        {
            get
            {
                return this.descrizioneField;
            }
            set
            {
                this.descrizioneField = value;
            }
        }
    }

}
