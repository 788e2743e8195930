namespace SMART.Models
{
    /// <summary>
    /// Transmission data of a Toshiba lottery file, for example Formato DCL10.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DatiTrasmissione
    {
        public string Formato { get; set; }
    }

    /// <summary>
    /// One payment of a sale: Tipo (PC, PE or NR) and Importo.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocumentoCommercialeDatiPagamento
    {
        public string Tipo { get; set; }
        public decimal Importo { get; set; }
    }

    /// <summary>
    /// The device that issued the document a return or void refers to.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocumentoCommercialeResoAnnulloDispositivo
    {
        public string IdDispositivo { get; set; }
    }

    /// <summary>
    /// XML digital signature of a Toshiba lottery file; its content is not kept.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class Signature
    {
    }
}
