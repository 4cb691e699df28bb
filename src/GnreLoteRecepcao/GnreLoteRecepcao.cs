namespace rennolix.GnreLoteRecepcao {
    using System.Diagnostics;
    using System;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="GnreLoteRecepcaoSoap12", Namespace="http://www.gnre.pe.gov.br/webservice/GnreLoteRecepcao")]
    public partial class GnreLoteRecepcao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private gnreCabecMsg gnreCabecMsgValueField;
        
        public GnreLoteRecepcao() {
            this.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            this.Url = "https://www.testegnre.pe.gov.br/gnreWS/services/GnreLoteRecepcao";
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
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.gnre.pe.gov.br/webservice/GnreLoteRecepcao/processar", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("gnreRespostaMsg", Namespace="http://www.gnre.pe.gov.br/webservice/GnreLoteRecepcao")]
        public System.Xml.XmlNode processar([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.gnre.pe.gov.br/webservice/GnreLoteRecepcao")] System.Xml.XmlNode gnreDadosMsg) {
            object[] results = this.Invoke("processar", new object[] {
                        gnreDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
}
