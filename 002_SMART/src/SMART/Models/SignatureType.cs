namespace SMART.Models
{
    /// <summary>
    /// XML digital signature element of the tax office replies; its content is not read.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class SignatureType
    {
    }
}
