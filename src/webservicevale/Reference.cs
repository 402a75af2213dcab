namespace ZalreDex.webservicevale {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void ActualizaValeCompletedEventHandler(object sender, ActualizaValeCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void ConsultaClaveProdServCompletedEventHandler(object sender, ConsultaClaveProdServCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void ConsultaErrorSATCompletedEventHandler(object sender, ConsultaErrorSATCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void ConsultaValeCompletedEventHandler(object sender, ConsultaValeCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void ObtienePruebaCompletedEventHandler(object sender, ObtienePruebaCompletedEventArgs e);
}

namespace ZalreDex.webservicevale {
    using System.Web.Services;
    using System.Web.Services.Protocols;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    [WebServiceBindingAttribute(Name="WebServiceValeSoap", Namespace="http://tempuri.org/")]
    public partial class WebServiceVale : SoapHttpClientProtocol {

        [SoapDocumentMethodAttribute("http://tempuri.org/ConsultaVale", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultaVale(string Palabra, string Vale, string Username, string Password) {
            object[] results = this.Invoke("ConsultaVale", new object[] {Palabra, Vale, Username, Password});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/ActualizaVale", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ActualizaVale(string Palabra, string Transaccion, string Vale, string FolioDocumento, string Agente, string Username, string Password, decimal Monto) {
            object[] results = this.Invoke("ActualizaVale", new object[] {Palabra, Transaccion, Vale, FolioDocumento, Agente, Username, Password, Monto});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/ConsultaErrorSAT", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultaErrorSAT(string Palabra, string MensajeError, string Username, string Password) {
            object[] results = this.Invoke("ConsultaErrorSAT", new object[] {Palabra, MensajeError, Username, Password});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/ConsultaClaveProdServ", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultaClaveProdServ(string Palabra, string ClaveProdServ, string Username, string Password) {
            object[] results = this.Invoke("ConsultaClaveProdServ", new object[] {Palabra, ClaveProdServ, Username, Password});
            return ((string)(results[0]));
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public partial class ActualizaValeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal ActualizaValeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
        public string Result {
            get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public partial class ConsultaClaveProdServCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal ConsultaClaveProdServCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
        public string Result {
            get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public partial class ConsultaErrorSATCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal ConsultaErrorSATCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
        public string Result {
            get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public partial class ConsultaValeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal ConsultaValeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
        public string Result {
            get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public partial class ObtienePruebaCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal ObtienePruebaCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
        public string Result {
            get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); }
        }
    }
}
