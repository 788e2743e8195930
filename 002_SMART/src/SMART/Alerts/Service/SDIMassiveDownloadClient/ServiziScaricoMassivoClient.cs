namespace SMART.Alerts.Service.SDIMassiveDownloadClient {
    
    // Rest of the proxy of ServiziScaricoMassivo_v1.0.wsdl (types in ServiziMassiviTypes_v1.0.xsd,
    // elementFormDefault unqualified); the enums and the contract are in SDIMassiveDownloadClient.cs.
    // The body members repeat their namespace in an XmlElementAttribute because Mono's
    // XmlSerializer formatter reads it only from there (without it the body element goes unqualified).
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
    public partial class InoltroRichiestaRequestType {
        
        private FileType fileRichiestaField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public FileType FileRichiesta {
            get {
                return this.fileRichiestaField;
            }
            set {
                this.fileRichiestaField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
    public partial class FileType {
        
        private string nomeFileField;
        
        private byte[] fileField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string NomeFile {
            get {
                return this.nomeFileField;
            }
            set {
                this.nomeFileField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="base64Binary", Order=1)]
        public byte[] File {
            get {
                return this.fileField;
            }
            set {
                this.fileField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
    public partial class InoltroRichiestaResponseType {
        
        private string idRichiestaField;
        
        private System.DateTime dataOraRicezioneField;
        
        private bool dataOraRicezioneSpecifiedField;
        
        private ErroreType erroreField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string IdRichiesta {
            get {
                return this.idRichiestaField;
            }
            set {
                this.idRichiestaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public System.DateTime DataOraRicezione {
            get {
                return this.dataOraRicezioneField;
            }
            set {
                this.dataOraRicezioneField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DataOraRicezioneSpecified {
            get {
                return this.dataOraRicezioneSpecifiedField;
            }
            set {
                this.dataOraRicezioneSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public ErroreType Errore {
            get {
                return this.erroreField;
            }
            set {
                this.erroreField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
    public partial class ErroreType {
        
        private CodiceErroreRichiestaType codiceField;
        
        private string descrizioneField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public CodiceErroreRichiestaType Codice {
            get {
                return this.codiceField;
            }
            set {
                this.codiceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string Descrizione {
            get {
                return this.descrizioneField;
            }
            set {
                this.descrizioneField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
    public partial class EsitoRichiestaRequestType {
        
        private string idRichiestaField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string IdRichiesta {
            get {
                return this.idRichiestaField;
            }
            set {
                this.idRichiestaField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
    public partial class EsitoRichiestaResponseType {
        
        private StatoType statoField;
        
        private FileType esitoFileField;
        
        private ErroreType erroreField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public StatoType Stato {
            get {
                return this.statoField;
            }
            set {
                this.statoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public FileType EsitoFile {
            get {
                return this.esitoFileField;
            }
            set {
                this.esitoFileField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public ErroreType Errore {
            get {
                return this.erroreField;
            }
            set {
                this.erroreField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
    public partial class ScaricoFileRequestType {
        
        private string idRichiestaField;
        
        private string idFileField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string IdRichiesta {
            get {
                return this.idRichiestaField;
            }
            set {
                this.idRichiestaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string IdFile {
            get {
                return this.idFileField;
            }
            set {
                this.idFileField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
    public partial class ScaricoFileResponseType {
        
        private FileType archivioFileField;
        
        private ErroreType erroreField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public FileType ArchivioFile {
            get {
                return this.archivioFileField;
            }
            set {
                this.archivioFileField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public ErroreType Errore {
            get {
                return this.erroreField;
            }
            set {
                this.erroreField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class inoltroRichiestaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="InoltroRichiestaRequest", Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
        public InoltroRichiestaRequestType InoltroRichiestaRequest1;
        
        public inoltroRichiestaRequest() {
        }
        
        public inoltroRichiestaRequest(InoltroRichiestaRequestType InoltroRichiestaRequest1) {
            this.InoltroRichiestaRequest1 = InoltroRichiestaRequest1;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class inoltroRichiestaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="InoltroRichiestaResponse", Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
        public InoltroRichiestaResponseType InoltroRichiestaResponse1;
        
        public inoltroRichiestaResponse() {
        }
        
        public inoltroRichiestaResponse(InoltroRichiestaResponseType InoltroRichiestaResponse1) {
            this.InoltroRichiestaResponse1 = InoltroRichiestaResponse1;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class esitoRichiestaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="EsitoRichiestaRequest", Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
        public EsitoRichiestaRequestType EsitoRichiestaRequest1;
        
        public esitoRichiestaRequest() {
        }
        
        public esitoRichiestaRequest(EsitoRichiestaRequestType EsitoRichiestaRequest1) {
            this.EsitoRichiestaRequest1 = EsitoRichiestaRequest1;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class esitoRichiestaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="EsitoRichiestaResponse", Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
        public EsitoRichiestaResponseType EsitoRichiestaResponse1;
        
        public esitoRichiestaResponse() {
        }
        
        public esitoRichiestaResponse(EsitoRichiestaResponseType EsitoRichiestaResponse1) {
            this.EsitoRichiestaResponse1 = EsitoRichiestaResponse1;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class scaricoFileRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ScaricoFileRequest", Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
        public ScaricoFileRequestType ScaricoFileRequest1;
        
        public scaricoFileRequest() {
        }
        
        public scaricoFileRequest(ScaricoFileRequestType ScaricoFileRequest1) {
            this.ScaricoFileRequest1 = ScaricoFileRequest1;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class scaricoFileResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ScaricoFileResponse", Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types")]
        public ScaricoFileResponseType ScaricoFileResponse1;
        
        public scaricoFileResponse() {
        }
        
        public scaricoFileResponse(ScaricoFileResponseType ScaricoFileResponse1) {
            this.ScaricoFileResponse1 = ScaricoFileResponse1;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ServiziScaricoMassivoClient : System.ServiceModel.ClientBase<ServiziScaricoMassivo>, ServiziScaricoMassivo {
        
        public ServiziScaricoMassivoClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        inoltroRichiestaResponse ServiziScaricoMassivo.inoltroRichiesta(inoltroRichiestaRequest request) {
            return base.Channel.inoltroRichiesta(request);
        }
        
        public InoltroRichiestaResponseType inoltroRichiesta(InoltroRichiestaRequestType InoltroRichiestaRequest1) {
            inoltroRichiestaRequest inValue = new inoltroRichiestaRequest();
            inValue.InoltroRichiestaRequest1 = InoltroRichiestaRequest1;
            inoltroRichiestaResponse retVal = ((ServiziScaricoMassivo)(this)).inoltroRichiesta(inValue);
            return retVal.InoltroRichiestaResponse1;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<inoltroRichiestaResponse> ServiziScaricoMassivo.inoltroRichiestaAsync(inoltroRichiestaRequest request) {
            return base.Channel.inoltroRichiestaAsync(request);
        }
        
        public System.Threading.Tasks.Task<inoltroRichiestaResponse> inoltroRichiestaAsync(InoltroRichiestaRequestType InoltroRichiestaRequest1) {
            inoltroRichiestaRequest inValue = new inoltroRichiestaRequest();
            inValue.InoltroRichiestaRequest1 = InoltroRichiestaRequest1;
            return ((ServiziScaricoMassivo)(this)).inoltroRichiestaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        esitoRichiestaResponse ServiziScaricoMassivo.esitoRichiesta(esitoRichiestaRequest request) {
            return base.Channel.esitoRichiesta(request);
        }
        
        public EsitoRichiestaResponseType esitoRichiesta(EsitoRichiestaRequestType EsitoRichiestaRequest1) {
            esitoRichiestaRequest inValue = new esitoRichiestaRequest();
            inValue.EsitoRichiestaRequest1 = EsitoRichiestaRequest1;
            esitoRichiestaResponse retVal = ((ServiziScaricoMassivo)(this)).esitoRichiesta(inValue);
            return retVal.EsitoRichiestaResponse1;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<esitoRichiestaResponse> ServiziScaricoMassivo.esitoRichiestaAsync(esitoRichiestaRequest request) {
            return base.Channel.esitoRichiestaAsync(request);
        }
        
        public System.Threading.Tasks.Task<esitoRichiestaResponse> esitoRichiestaAsync(EsitoRichiestaRequestType EsitoRichiestaRequest1) {
            esitoRichiestaRequest inValue = new esitoRichiestaRequest();
            inValue.EsitoRichiestaRequest1 = EsitoRichiestaRequest1;
            return ((ServiziScaricoMassivo)(this)).esitoRichiestaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        scaricoFileResponse ServiziScaricoMassivo.scaricoFile(scaricoFileRequest request) {
            return base.Channel.scaricoFile(request);
        }
        
        public ScaricoFileResponseType scaricoFile(ScaricoFileRequestType ScaricoFileRequest1) {
            scaricoFileRequest inValue = new scaricoFileRequest();
            inValue.ScaricoFileRequest1 = ScaricoFileRequest1;
            scaricoFileResponse retVal = ((ServiziScaricoMassivo)(this)).scaricoFile(inValue);
            return retVal.ScaricoFileResponse1;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<scaricoFileResponse> ServiziScaricoMassivo.scaricoFileAsync(scaricoFileRequest request) {
            return base.Channel.scaricoFileAsync(request);
        }
        
        public System.Threading.Tasks.Task<scaricoFileResponse> scaricoFileAsync(ScaricoFileRequestType ScaricoFileRequest1) {
            scaricoFileRequest inValue = new scaricoFileRequest();
            inValue.ScaricoFileRequest1 = ScaricoFileRequest1;
            return ((ServiziScaricoMassivo)(this)).scaricoFileAsync(inValue);
        }
    }
}
