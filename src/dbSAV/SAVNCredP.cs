/*
 * Reads, checks and updates rows of the SAVNCredP table, keyed by Serie and NCredito, over a
 * connection the caller has already opened. LeeNCredito copies one row into the public fields,
 * NcreditoValida only reports whether a matching row exists, and ActualizaNCredP writes status
 * back. Each method catches its own exceptions and reports them through the shared Error field as
 * text starting with "Error.", so callers must check Error after each call. Only ActualizaNCredP
 * clears Error first, so a message from an earlier call stays through the other two methods.
 */
using System;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    class SAVNCredP
    {
        #region Declaraion de variables locales

        /// <summary>
        /// Empty until a call fails; LeeNCredito and NCreditoValida only ever set it and never
        /// clear it.
        /// </summary>
        public string Error = "";
        public string NombreArchivo = "";
        public string RFCNCredito = "";
        public decimal TotalNCredito = 0;
        StrWrite Str = new StrWrite();
        #endregion Declaraion de variables locales

        #region Lee Nota de Crédito

        public void LeeNCredito(string Serie, string NCredito, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader Rs = null;
                SqlCommand Cmd = new SqlCommand("Select * " +
                                                "From SAVNCredP " +
                                                "Where Serie = @Serie " +
                                                "  And NCredito = @NCredito", Coneccion);
                // Null arguments are sent as empty strings, so the query just finds no row for
                // them.
                Cmd.Parameters.AddWithValue("@Serie", Serie ?? "");
                Cmd.Parameters.AddWithValue("@NCredito", NCredito ?? "");
                Rs = Cmd.ExecuteReader();
                if (Rs.HasRows)
                {
                    // Only the first row is read; any further rows with the same Serie and
                    // NCredito are ignored.
                    Rs.Read();
                    NombreArchivo = Rs["NCreditoElectronica"].ToString();
                    RFCNCredito = Rs["RFC"].ToString();
                    // The cast needs Total to come back as a decimal; a DBNull throws, which is
                    // reported through Error after NombreArchivo and RFCNCredito have already been
                    // overwritten.
                    TotalNCredito = (decimal)Rs["Total"];
                }
                else
                {
                    // The output fields keep whatever values an earlier call left in them.
                    Error = "Error."+"No se encontró la Nota de Crédito: " + NCredito;
                }
                Rs.Close();
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
            }
        }

        #endregion Lee Nota de Crédito

        #region Metodos
        
        public bool NCreditoValida(string Serie, string NCredito, string Total, string RFC, SqlConnection Coneccion)
        {            
            try
            {
                decimal TotalValor;
                // The parse result is ignored, so an unreadable Total becomes 0 and is compared as
                // zero; "1,234.50" parses to 1234.50 whatever the machine's culture.
                decimal.TryParse(Total, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out TotalValor);

                SqlDataReader Rs = null;
                // Totals match within 20 either way: a stored 1000.00 accepts 980.01 to 1019.99.
                // Hyphens and spaces are stripped from the stored RFC only, so the caller must
                // pass RFC without them.
                SqlCommand Cmd = new SqlCommand("Select * " +
                                                "From SAVNCredP " +
                                                "Where Serie = @Serie " +
                                                "  And NCredito = @NCredito" +
                                                "  And Abs(@Total - Total) < 20 " +
                                                "  And Replace(Replace(RFC,'-',''),' ','') = @RFC", Coneccion);
                Cmd.Parameters.AddWithValue("@Serie", Serie ?? "");
                Cmd.Parameters.AddWithValue("@NCredito", NCredito ?? "");
                Cmd.Parameters.AddWithValue("@Total", TotalValor);
                Cmd.Parameters.AddWithValue("@RFC", RFC ?? "");
                Rs = Cmd.ExecuteReader();
                // Only the existence of a match matters; no column is read.
                if (Rs.HasRows)
                {
                    Rs.Close();                   
                    return true;
                }
                else
                {
                    Rs.Close();
                    return false;
                }
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
                return false;
            }
        }

        public void ActualizaNCredP(string Serie, string NCredito, string Valida, string Estatus, string UUID, SqlConnection Coneccion)
        {
            try
            {
                Error = "";

                SqlCommand Cmd = new SqlCommand("Update SAVNCredP " +
                                                " Set NCreditoElectronicaValida = @NCreditoElectronicaValida, " +
                                                " NCreditoElectronicaEstatus = @NCreditoElectronicaEstatus, " +
                                                " NCreditoElectronicaEstatusFech = @NCreditoElectronicaEstatusFecha, " +
                                                " TimbradoFolioFiscal = @TimbradoFolioFiscal " +
                                                " Where Serie = @Serie " +
                                                "  And NCredito = @NCredito", Coneccion);

                // Valida is a string sent as an Int parameter, so a non-numeric value fails at
                // execution and ends up in Error.
                Cmd.Parameters.Add("@NCreditoElectronicaValida", System.Data.SqlDbType.Int);
                Cmd.Parameters["@NCreditoElectronicaValida"].Value = Valida;
                Cmd.Parameters.Add("@NCreditoElectronicaEstatus", System.Data.SqlDbType.VarChar);
                Cmd.Parameters["@NCreditoElectronicaEstatus"].Value = Estatus;
                Cmd.Parameters.Add("@NCreditoElectronicaEstatusFecha", System.Data.SqlDbType.DateTime);
                // The status date is taken from this process's local clock, not from the database
                // server.
                Cmd.Parameters["@NCreditoElectronicaEstatusFecha"].Value = DateTime.Now;
                Cmd.Parameters.Add("@TimbradoFolioFiscal", System.Data.SqlDbType.VarChar);
                Cmd.Parameters["@TimbradoFolioFiscal"].Value = UUID;
                Cmd.Parameters.AddWithValue("@Serie", Serie ?? "");
                Cmd.Parameters.AddWithValue("@NCredito", NCredito ?? "");

                // The affected-row count is ignored, so a missing note still leaves Error empty.
                Cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Error = "Error. " + ex.Message;
            }
        }

        #endregion Metodos
    
    }
}
