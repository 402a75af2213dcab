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
