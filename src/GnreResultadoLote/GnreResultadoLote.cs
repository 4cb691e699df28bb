namespace rennolix.GnreResultadoLote {
    using System.Diagnostics;
    using System;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="GnreResultadoLoteSoap12", Namespace="http://www.gnre.pe.gov.br/webservice/GnreResultadoLote")]
    public partial class GnreResultadoLote : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private gnreCabecMsg gnreCabecMsgValueField;
        
        public GnreResultadoLote() {
            this.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            this.Url = "https://www.testegnre.pe.gov.br/gnreWS/services/GnreResultadoLote";
        }
        
        public gnreCabecMsg gnreCabecMsgValue {
            get {
                return this.gnreCabecMsgValueField;
            }
            set {
                this.gnreCabecMsgValueField = value;
            }
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("gnreCabecMsgValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.gnre.pe.gov.br/webservice/GnreResultadoLote/consultar", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("gnreRespostaMsg", Namespace="http://www.gnre.pe.gov.br/webservice/GnreResultadoLote")]
        public System.Xml.XmlNode consultar([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.gnre.pe.gov.br/webservice/GnreResultadoLote")] System.Xml.XmlNode gnreDadosMsg) {
            object[] results = this.Invoke("consultar", new object[] {
                        gnreDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
}
