namespace ZalreDex
{
    // Datos de la addenda del cliente que Facturacion pasa a GeneraAddendas.
    class Addendas
    {
        /// <summary>
        /// Fields start empty; each addenda type fills only the ones it uses.
        /// </summary>
        public string Addenda = "";
        public string NoProveedor = "";
        public string RFCCliente = "";
        public string OrdCompra = "";
    }
}
