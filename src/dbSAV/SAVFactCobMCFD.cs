/*
 * Stores and reads back the stamped CFDI of a multiple payment. InsertaCfdi writes one
 * SAVFactCobMCFD row holding the seal, certificate, SAT stamp data, totals and QR image.
 * ActualizaXml replaces the CFDXml text of matching SAVFactCobCFD rows. LeeCobro reads the stored
 * PDF name back into NombreArchivo. Each method clears Error on entry and stores any exception
 * message there instead of throwing. InsertaCfdi and ActualizaXml leave the SQL text they built in
 * FactCUpdateStr.
 */
namespace ZalreDex.dbSAV
{
    using System;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>Summary description for SAVFactCobMCFD.
    /// </summary>
    internal class SAVFactCobMCFD
    {
        private string sSQL = "";
        /// <summary>
        /// Empty after a successful call, since every method here resets it first. Otherwise it
        /// holds "Error." plus the exception message or a not-found note.
        /// </summary>
        public string Error = "";
        public string Xml = "";
        public string FolioC = "";
        /// <summary>
        /// SQL text of the last insert or update prepared, kept even when execution fails.
        /// Parameter values are not part of this text.
        /// </summary>
        public string FactCUpdateStr = "";
        /// <summary>
        /// Stored PDF file name from the NombreCFD column, set only when LeeCobro finds a row.
        /// </summary>
        public string NombreArchivo = "";
        public System.DateTime FechaAlta;

        public bool ExisteFolio;

        #region METODOS PUBLICOS

        /// <summary>
        /// Updates every SAVFactCobCFD row with the given serie and NumFac; matching no row is not
        /// an error. The Xml argument shadows the field of the same name, and that field is not
        /// changed.
        /// </summary>
        public void ActualizaXml(string Serie, string Factura, string Xml, System.Data.SqlClient.SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                string SQL = "Update SAVFactCobCFD Set CFDXml = @Xml " +
                    " Where Serie = @Serie And NumFac = @NumFac";

                FactCUpdateStr = SQL;

                System.Data.SqlClient.SqlCommand cmd2 = new System.Data.SqlClient.SqlCommand(SQL, Coneccion);
                cmd2.Parameters.Add("@Xml", System.Data.SqlDbType.Text);
                cmd2.Parameters.Add("@Serie", System.Data.SqlDbType.VarChar).Value = Serie ?? "";
                cmd2.Parameters.Add("@NumFac", System.Data.SqlDbType.VarChar).Value = Factura ?? "";

                cmd2.Parameters["@Xml"].Value = Xml;

                int regsaf2 = 0;

                regsaf2 = cmd2.ExecuteNonQuery();
            }
            catch (System.Exception Exc)
            {
                Error = "Error." + Exc.Message;
            }
        }

        /// <summary>
        /// Inserts one stamped-CFDI row. The SQL text itself writes AprobacionNumero and
        /// AprobacionAge as 0 and CFDIVersion as 33. NombreCFD is the PDF base name plus ".pdf",
        /// and FechaEmision fills both FechaAlta and FechaAltaHora.
        /// </summary>
        public void InsertaCfdi(string Serie, string Cobro,
            string SerieCFD, string CobroCFD,
            string SelloDigital, string Xml,
            string CadenaOriginal, string Certificado,
            string Capturo, System.DateTime FechaEmision,
            decimal Total, decimal CobroIva,
            string UUID, string FechaTimbrado,
            string NoCertificadoSAT, string SelloSAT,
            string RFC, string Anio,
            string Mes, string Dia, string NombreArchivoPdf,
            byte[] CodigoQR, int UUIDCancelado, System.Data.SqlClient.SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                string SQL = "Insert Into SAVFactCobMCFD (Serie, CobroMultiple, SerieCFD, CobroCFD, NombreCFD, CFDCancelado, CFDSelloDigital" +
                            ",CFDXML,CFDCadenaOriginal,CFDCertificado, AprobacionNumero,AprobacionAge, Capturo" +
                            ",FechaAlta,FechaAltaHora,CobroTotal, CobroIva, TimbradoFolioFiscal, TimbradoFechaHora, CFDCertificadoSAT, CFDSelloDigitalSAT, TimbradoCodigoQR" +
	                        ",CFDIVersion)" +

                        "Values(@Serie, @CobroMultiple, @SerieCFD, @CobroCFD, @NombreCFD,  @CFDCancelado, @CFDSelloDigital, " +
                            " @Xml," +
	                        " @CFDCadenaOriginal," +
	                        " @CFDCertificado," +
	                        " 0," +
	                        " 0, @Capturo" +
	                        ", @Fecha," +
	                        "@Hora," +
	                        "@CobroTotal," +
	                        "@CobroIva," +
	                        "@TimbradoFolioFiscal," +
	                        "@TimbradoFechaHora," +
	                        "@CFDCertificadoSAT," +
	                        "@CFDSelloDigitalSAT," +
	                        "@TimbradoCodigoQR" +
	                        ",33)";

                FactCUpdateStr = SQL;

                System.Data.SqlClient.SqlCommand cmd2 = new System.Data.SqlClient.SqlCommand(SQL, Coneccion);
                cmd2.Parameters.Add("@Serie", System.Data.SqlDbType.VarChar).Value = Serie;
                // Cobro and CobroCFD arrive as strings but go to Int parameters, so they are
                // converted when the command executes. Text such as "A12" fails there, ends in
                // Error, and no row is inserted.
                cmd2.Parameters.Add("@CobroMultiple", System.Data.SqlDbType.Int).Value = Cobro;
                cmd2.Parameters.Add("@SerieCFD", System.Data.SqlDbType.VarChar).Value = SerieCFD;
                cmd2.Parameters.Add("@CobroCFD", System.Data.SqlDbType.Int).Value = CobroCFD;
                cmd2.Parameters.Add("@NombreCFD", System.Data.SqlDbType.VarChar).Value = NombreArchivoPdf + ".pdf";
                cmd2.Parameters.Add("@CFDCancelado", System.Data.SqlDbType.Bit).Value = UUIDCancelado;
                cmd2.Parameters.Add("@CFDSelloDigital", System.Data.SqlDbType.VarChar).Value = SelloDigital;
                cmd2.Parameters.Add("@Xml", System.Data.SqlDbType.Text).Value = Xml;
                cmd2.Parameters.Add("@CFDCadenaOriginal", System.Data.SqlDbType.VarChar).Value = CadenaOriginal;
                cmd2.Parameters.Add("@CFDCertificado", System.Data.SqlDbType.VarChar).Value = Certificado;
                cmd2.Parameters.Add("@Capturo", System.Data.SqlDbType.VarChar).Value = Capturo;
                cmd2.Parameters.Add("@Fecha", System.Data.SqlDbType.DateTime).Value = FechaEmision;
                cmd2.Parameters.Add("@Hora", System.Data.SqlDbType.DateTime).Value = FechaEmision;
                cmd2.Parameters.Add("@CobroTotal", System.Data.SqlDbType.Decimal).Value = Total;
                cmd2.Parameters.Add("@CobroIva", System.Data.SqlDbType.Decimal).Value = CobroIva;
                cmd2.Parameters.Add("@TimbradoFolioFiscal", System.Data.SqlDbType.VarChar).Value = UUID;
                // FechaTimbrado is stored as the text passed in, not converted to a date.
                cmd2.Parameters.Add("@TimbradoFechaHora", System.Data.SqlDbType.VarChar).Value = FechaTimbrado;
                cmd2.Parameters.Add("@CFDCertificadoSAT", System.Data.SqlDbType.VarChar).Value = NoCertificadoSAT;
                cmd2.Parameters.Add("@CFDSelloDigitalSAT", System.Data.SqlDbType.VarChar).Value = SelloSAT;
                // The image parameter is sized from CodigoQR.Length, so a null QR array throws
                // before execution and nothing is inserted.
                cmd2.Parameters.Add("@TimbradoCodigoQR", System.Data.SqlDbType.Image, CodigoQR.Length).Value = CodigoQR;

                int regsaf2 = 0;
                regsaf2 = cmd2.ExecuteNonQuery();
            }
            catch (System.Exception Exc)
            {
                Error = "Error." + Exc.Message;
            }
        }
        
        /// <summary>
        /// Reads the first SAVFactCobMCFD row for the serie and payment key and copies its
        /// NombreCFD into NombreArchivo. When no row matches, NombreArchivo keeps its previous
        /// value and Error names the missing payment.
        /// </summary>
        public void LeeCobro(string serie, string CobroMultiple, System.Data.SqlClient.SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                System.Data.SqlClient.SqlDataReader rs = null;
                System.Data.SqlClient.SqlCommand cmd0 = null;

                cmd0 = new System.Data.SqlClient.SqlCommand("Select * From SAVFactCobMCFD " +
                    " Where Serie = @Serie And CobroMultiple = @CobroMultiple ", Coneccion);
                cmd0.Parameters.Add("@Serie", System.Data.SqlDbType.VarChar).Value = serie ?? "";
                cmd0.Parameters.Add("@CobroMultiple", System.Data.SqlDbType.VarChar).Value = CobroMultiple ?? "";

                rs = cmd0.ExecuteReader();

                if (rs.HasRows)
                {
                    rs.Read();

                    NombreArchivo = rs["NombreCFD"].ToString();

                }
                else
                {
                    Error = "Error.No se encontró el Cobro: " + CobroMultiple;
                }

                rs.Close();

            }
            catch (System.Exception EX)
            {
                Error = "Error." + EX.Message;
            }
        }
        #endregion
    }
}
