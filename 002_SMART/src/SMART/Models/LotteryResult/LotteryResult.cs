using System;
using System.Xml.Serialization;

namespace SMART.Models.LotteryResult
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/doccommercialilotteria/esito/v1.0")]
    [System.Xml.Serialization.XmlRootAttribute("DocCommercialiLotteriaEsito", Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/doccommercialilotteria/esito/v1.0", IsNullable = false)]
    public class LotteryResult
    {

        private string idOperazioneField;

        private System.DateTime dataOraField;

        private string numElementiField;

        private EsitoType esitoField;

        private ErroriType erroriField;

        private SegnalazioniDocCommType segnalazioniField;

        private SignatureType signatureField;

        private string versioneField;

        public LotteryResult()
        {
            this.versioneField = "1.0";
        }

        public string GetErrorsString()
        {

            if (this.Errori == null || this.Errori.Errore == null || this.Errori.Errore.Length == 0)
                return null;

            string ret = "";
            foreach(var err in this.Errori.Errore)
            {
                ret += $"{err.Codice}{{|}}{err.Descrizione}{{||}}";
            }
            return ret;
        }

        public int GetErrorsCount()
        {
            if (this.Errori == null || this.Errori.Errore == null)
                return 0;

            return this.Errori.Errore.Length;
        }


        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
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

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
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

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string NumElementi
        {
            get
            {
                return this.numElementiField;
            }
            set
            {
                this.numElementiField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public EsitoType Esito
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

        [System.Xml.Serialization.XmlElementAttribute("ListaErrori", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ErroriType Errori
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

        [System.Xml.Serialization.XmlElementAttribute("SegnalazioniDocComm", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SegnalazioniDocCommType Segnalazioni
        {
            get
            {
                return this.segnalazioniField;
            }
            set
            {
                this.segnalazioniField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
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

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string versione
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


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/doccommercialilotteria/esito/v1.0")]
    public class ErroreType
    {

        private string codiceField;

        private string descrizioneField;

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Codice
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

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "normalizedString")]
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
