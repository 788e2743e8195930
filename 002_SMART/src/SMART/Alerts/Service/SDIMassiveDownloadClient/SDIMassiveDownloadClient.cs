namespace SMART.Alerts.Service.SDIMassiveDownloadClient {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    public enum CodiceErroreRichiestaType {
        
        ER01,
        
        ER02,
        
        ER03,
        
        ER04,
        
        ER05,
    }

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
    public enum StatoType {
        
        ST00,
        
        ST01,
        
        ST02,
        
        ST03,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0", ConfigurationName="SDIMassiveDownloadClient.ServiziScaricoMassivo")]
    public interface ServiziScaricoMassivo {
        
        // CODEGEN: Generazione di un contratto di messaggio, poiché l'operazione inoltroRichiesta non è RPC né incapsulata.
        [System.ServiceModel.OperationContractAttribute(Action="inoltroRichiesta", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        inoltroRichiestaResponse inoltroRichiesta(inoltroRichiestaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="inoltroRichiesta", ReplyAction="*")]
        System.Threading.Tasks.Task<inoltroRichiestaResponse> inoltroRichiestaAsync(inoltroRichiestaRequest request);
        
        // CODEGEN: Generazione di un contratto di messaggio, poiché l'operazione esitoRichiesta non è RPC né incapsulata.
        [System.ServiceModel.OperationContractAttribute(Action="esitoRichiesta", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        esitoRichiestaResponse esitoRichiesta(esitoRichiestaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="esitoRichiesta", ReplyAction="*")]
        System.Threading.Tasks.Task<esitoRichiestaResponse> esitoRichiestaAsync(esitoRichiestaRequest request);
        
        // CODEGEN: Generazione di un contratto di messaggio, poiché l'operazione scaricoFile non è RPC né incapsulata.
        [System.ServiceModel.OperationContractAttribute(Action="scaricoFile", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        scaricoFileResponse scaricoFile(scaricoFileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="scaricoFile", ReplyAction="*")]
        System.Threading.Tasks.Task<scaricoFileResponse> scaricoFileAsync(scaricoFileRequest request);
    }
}
