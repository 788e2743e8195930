namespace SMART.Models.DeviceDayVatsV7 {

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum FormatoTrasmissioneType {
    COR10,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum NaturaType {
    
    N1,
    
    N2,
    
    N3,
    
    N4,
    
    N5,
    
    N6,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum TipoDispositivoType {
    
    DA,
    
    MC,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum VentilazioneIVAType {
    
    SI,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2000/09/xmldsig#", IncludeInSchema=false)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum ItemsChoiceType2 {
    
    [System.Xml.Serialization.XmlEnumAttribute("##any:")]
    Item,
    
    KeyName,
    
    KeyValue,
    
    MgmtData,
    
    PGPData,
    
    RetrievalMethod,
    
    SPKIData,
    
    X509Data,
}
}
