namespace ZalreDex
{
    //Factura pagada por la compensación de un cobro múltiple: un DoctoRelacionado del pago con forma 17.
    class FacturasCompensacion
    {
        /// <summary>
        /// Strings start empty, so unset identifiers read as "" rather than null.
        /// </summary>
        public string IdDocumento = "";
        public string Serie = "";
        public string Folio = "";
        public string MonedaDR = "";
        public string MetodoDePagoDR = "";
        public decimal ImpSaldoAnt;
        public decimal ImpPagado;
    }
}
