namespace SMART.Models.Lottery
{
    /// <summary>
    /// Lottery commercial documents file (root DocCommercialiLotteria). The upload only checks
    /// that the file parses, so no content is bound; the enums of this schema are in Lottery.cs.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/doccommercialilotteria/v1.0")]
    [System.Xml.Serialization.XmlRootAttribute("DocCommercialiLotteria", Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/doccommercialilotteria/v1.0", IsNullable = false)]
    public class Lottery
    {
    }
}
