/*
 * Exposes an Error string and an ActualizaCobro method whose signature takes a serie, an invoice
 * number, a cobro, a folio and an open SQL connection.
 */
namespace ZalreDex.dbSAV
{
    /// <summary>Summary description for SAVFactCob.
    /// </summary>
    internal class SAVFactCob
    {
        public string Error = "";

        #region METODOS PUBLICOS

        public void ActualizaCobro(string Serie, string Factura, string Cobro, string FolioC, System.Data.SqlClient.SqlConnection Coneccion)
        {

        }

        #endregion
    }
}
