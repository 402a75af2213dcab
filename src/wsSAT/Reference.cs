namespace ZalreDex.wsSAT {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void ConsultaCompletedEventHandler(object sender, ConsultaCompletedEventArgs e);
}

namespace ZalreDex.wsSAT {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    [WebServiceBindingAttribute(Name="BasicHttpBinding_IConsultaCFDIService", Namespace="http://tempuri.org/")]
    public partial class ConsultaCFDIService : SoapHttpClientProtocol {

        public ConsultaCFDIService() {
            this.Url = ValidacionSAT.GetwsUrl();
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/IConsultaCFDIService/Consulta", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute(IsNullable=true)]
        public Acuse Consulta([XmlElementAttribute(IsNullable=true)] string expresionImpresa) {
            object[] results = this.Invoke("Consulta", new object[] {expresionImpresa});
            return ((Acuse)(results[0]));
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Sat.Cfdi.Negocio.ConsultaCfdi.Servicio")]
    public partial class Acuse {
        [XmlElementAttribute(IsNullable=true)]
        public string CodigoEstatus;
        [XmlElementAttribute(IsNullable=true)]
        public string EsCancelable;
        [XmlElementAttribute(IsNullable=true)]
        public string Estado;
        [XmlElementAttribute(IsNullable=true)]
        public string EstatusCancelacion;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public partial class ConsultaCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal ConsultaCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
        public Acuse Result {
            get { this.RaiseExceptionIfNecessary(); return ((Acuse)(this.results[0])); }
        }
    }
}
