/*
 * Reads fiscal legend rows from the SAVFactCLF table for one serie and invoice number, over an
 * open connection the caller supplies. LeeLeyenda only checks whether any row exists. LeeLeyendas
 * builds the eFact SDK LeyendasFiscales object from those rows in Orden sequence. Both queries
 * bind null keys as empty strings, and neither opens nor closes the connection.
 */
namespace ZalreDex.dbSAV
{
    using System;

    /// <summary>Summary description for SAVFactCLF.</summary>
    internal class SAVFactCLF
    {
        /// <summary>
        /// Holds the last failure text. Only LeeLeyendas writes it, as "Error: " followed by the
        /// exception message.
        /// </summary>
        public string Error = "";

        #region METODOS PUBLICOS

        /// <summary>
        /// Returns true when at least one row matches the serie and NumFac pair. Any exception also
        /// yields false and leaves Error untouched, so a failure looks the same as having no
        /// legends.
        /// </summary>
        public bool LeeLeyenda(string Serie, string Factura, System.Data.SqlClient.SqlConnection Coneccion)
        {
            bool Existe = false;
            try
            {
                System.Data.SqlClient.SqlCommand cmd0 = null;
                cmd0 = new System.Data.SqlClient.SqlCommand("Select * From SAVFactCLF " +
                    " Where Serie = @Serie   " +
                    "   And NumFac = @NumFac ", Coneccion);
                cmd0.Parameters.Add("@Serie", System.Data.SqlDbType.VarChar).Value = Serie ?? "";
                cmd0.Parameters.Add("@NumFac", System.Data.SqlDbType.VarChar).Value = Factura ?? "";

                System.Data.SqlClient.SqlDataReader rs = null;

                rs = cmd0.ExecuteReader();
                if (rs.HasRows)
                {
                    Existe = true;
                }

                rs.Close();

                return Existe;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        
        public Scisa.eFact.SDK3.CFDI.LeyendasFiscales LeeLeyendas(string Serie, string Factura, System.Data.SqlClient.SqlConnection Coneccion)
        {
            Scisa.eFact.SDK3.CFDI.LeyendasFiscalesLeyenda Leyenda = new Scisa.eFact.SDK3.CFDI.LeyendasFiscalesLeyenda();
            Scisa.eFact.SDK3.CFDI.LeyendasFiscales Leyendas = new Scisa.eFact.SDK3.CFDI.LeyendasFiscales();
            // The list is created before the query, so callers get a non-null Leyenda list,
            // possibly empty, even when nothing matches or the read fails.
            Leyendas.Leyenda = new System.Collections.Generic.List<Scisa.eFact.SDK3.CFDI.LeyendasFiscalesLeyenda>();

            try
            {
                System.Data.SqlClient.SqlDataReader rs = null;

                System.Data.SqlClient.SqlCommand cmd1 = null;

                cmd1 = new System.Data.SqlClient.SqlCommand("Select * From SAVFactCLF " +
                    " Where Serie = @Serie   " +
                    "   And NumFac = @NumFac " +
                    " Order By Orden", Coneccion);
                cmd1.Parameters.Add("@Serie", System.Data.SqlDbType.VarChar).Value = Serie ?? "";
                cmd1.Parameters.Add("@NumFac", System.Data.SqlDbType.VarChar).Value = Factura ?? "";

                rs = cmd1.ExecuteReader();
                if (rs.HasRows)
                {
                    while (rs.Read())
                    {
                        // A fresh object per row keeps each added entry distinct. Reusing one
                        // instance would make every list element refer to the last row read.
                        Leyenda = new Scisa.eFact.SDK3.CFDI.LeyendasFiscalesLeyenda();
                        Leyenda.disposicionFiscal = rs["DisposicionFiscal"].ToString();
                        Leyenda.norma = rs["Norma"].ToString();
                        Leyenda.textoLeyenda = rs["TextoLeyenda"].ToString();

                        Leyendas.Leyenda.Add(Leyenda);
                    }
                }

                rs.Close();

                return Leyendas;
            }
            catch (System.Exception ex)
            {
                // On failure the legends already read are still returned, so callers receive a
                // partial list together with the message in Error.
                Error = "Error: " + ex.Message;
                return Leyendas;
            }
        }
        #endregion
    }
}
