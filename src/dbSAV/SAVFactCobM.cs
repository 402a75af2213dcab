/*
 * Loads one multiple-payment record from SAVFactCobM into public fields, reads the UUID of the
 * payment it substitutes, and writes the issued serie, folio, CFDI version and UUID back to the
 * record. LeeCobroM fills the fields from the first matching row. It resolves the currency name to
 * its SAT key through SAVMoneda on a second connection. Each method catches its own exceptions and
 * reports them only through Error, so callers read Error after a call to learn whether the fields
 * hold valid values. Null keys are bound as empty strings.
 */
namespace ZalreDex.dbSAV
{
    using System;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>Summary description for SAVFactCobM.
    /// </summary>
    internal class SAVFactCobM
    {
        /// <summary>
        /// Failure text, prefixed "Error.". LeeCobroM and LeeCobroMSustituye only assign it on
        /// failure, so a message from an earlier call stays until ActualizaCobroM clears it.
        /// </summary>
        public string Error = "";
        public string Cliente = "";
        public string FormaDePago = "";
        public string Moneda = "";
        public string Capturo = "";
        public string UsoCFDI = "";

        /// <summary>
        /// Fecha is built from the record's FechaAlta plus Hora. FechaPago comes from the record's
        /// Fecha, with the time fixed at noon.
        /// </summary>
        public System.DateTime Fecha;
        public System.DateTime FechaPago;
        public decimal Monto;
        public decimal TipoCambio;
        public decimal IVA;
        public string RfcEmisorCtaOrd = "";
        public string NomBancoOrdExt = "";
        public string RfcEmisorCtaBen = "";
        public string CtaBeneficiario = "";
        public string CobroMultipleSustituye = "";
        public decimal Compensacion;
        public string NumOperacion = "";
        public string UUIDSustituye = "";

        public string RFC2 = "";
        public string RFC2Nombre = "";

        #region METODOS PRIVADOS

        /// <summary>
        /// Returns the ClaveSAT of the first SAVMoneda row whose Nombre equals the given currency
        /// name. It returns an empty string when no row matches or the query fails, and a failure
        /// also sets Error.
        /// </summary>
        private string ObtieneClaveMoneda(string Moneda, System.Data.SqlClient.SqlConnection Coneccion)
        {
            string ClaveMoneda = "";
            try
            {
                System.Data.SqlClient.SqlDataReader rs = null;

                System.Data.SqlClient.SqlCommand cmd2 = null;
                cmd2 = new System.Data.SqlClient.SqlCommand("Select ClaveSAT From SAVMoneda Where Nombre = @Nombre ", Coneccion);
                cmd2.Parameters.Add("@Nombre", System.Data.SqlDbType.VarChar).Value = Moneda ?? "";
                rs = cmd2.ExecuteReader();
                if (rs.HasRows )
                {
                    rs.Read();
                    ClaveMoneda  = rs["ClaveSAT"].ToString();
                    rs.Close();
                    return ClaveMoneda;
                }

                rs.Close();
                return ClaveMoneda;
            }
            catch (System.Exception ex)
            {
                Error = "Error." + ex.Message;
                return "";
            }
        }

        /// <summary>
        /// Maps a payment-method display name to a two-digit code by exact, case-sensitive match.
        /// Several names share a code: "Cheque" and "Depósito a Cuenta" both give "02". Null or any
        /// unlisted name returns an empty string.
        /// </summary>
        private string ObtieneFormaDePago(string FormaDePago)
        {
            string Clave = "";

            switch (FormaDePago)
            {
                case "Efectivo":
                    Clave = "01";
                    break;
                case "Cheque":
                    Clave = "02";
                    break;
                case "Transferencia":
                    Clave = "03";
                    break;
                case "Tarjeta Crédito":
                    Clave = "04";
                    break;
                case "Tarjeta Débito":
                    Clave = "28";
                    break;
                case "Cargo Automático":
                    Clave = "04";
                    break;
                case "Depósito a Cuenta":
                    Clave = "02";
                    break;
                case "Depósito Efectivo":
                    Clave = "01";
                    break;
                case "Dólares":
                    Clave = "01";
                    break;
                case "Tarjeta Nómina":
                    Clave = "99";
                    break;
                case "Otra":
                    Clave = "99";
                    break;
            }

            return Clave;
        }

        #endregion

        #region METODOS PUBLICOS

        public void LeeCobroM(string CobroMultiple, System.Data.SqlClient.SqlConnection Coneccion, System.Data.SqlClient.SqlConnection Coneccion1)
        {
            string Year = "";

            System.Data.SqlClient.SqlDataReader rs = null;
            try
            {
                System.Data.SqlClient.SqlCommand cmd0 = null;

                // Style 111 renders a date as yyyy/mm/dd and style 108 renders a time as hh:mm:ss,
                // so both computed columns arrive as text of the form yyyy/mm/dd hh:mm:ss.000.
                // FechaPago ignores any stored time and always uses 12:00:00.
                cmd0 = new System.Data.SqlClient.SqlCommand("Select *," +
                    "CONVERT(VARCHAR(10), FechaAlta,111)+' '+CONVERT(CHAR(8), Hora, 108)+'.000' As FechaC, " +
                    " CONVERT(VARCHAR(10), Fecha,111)+' '+CONVERT(CHAR(8), '12:00:00', 108)+'.000' As FechaPago " +
                    " From SAVFactCobM " +
                    " Where CobroMultiple = @CobroMultiple ", Coneccion);
                cmd0.Parameters.Add("@CobroMultiple", System.Data.SqlDbType.VarChar).Value = CobroMultiple ?? "";

                rs = cmd0.ExecuteReader();

                // Only the first matching row is read; further rows with the same CobroMultiple
                // are ignored.
                if (rs.HasRows)
                {
                    rs.Read();
                    Year = rs["FechaC"].ToString();
                    // Slashes become dashes, so the text reads yyyy-mm-dd hh:mm:ss.000 before
                    // DateTime.Parse.
                    Year = Year.Replace("/", "-");
                    Fecha = System.DateTime.Parse(Year);
                    Cliente = rs["Cliente"].ToString();
                    FormaDePago = rs["FormadePago"].ToString();
                    // The currency lookup runs on Coneccion1 because the reader is still open on
                    // Coneccion. A failed lookup leaves Moneda empty and sets Error, but the rest
                    // of the row is still read.
                    Moneda = ObtieneClaveMoneda(rs["Moneda"].ToString(), Coneccion1);
                    Capturo = rs["Capturo"].ToString();
                    // Amounts are rounded to two decimals with midpoints away from zero, so 10.125
                    // becomes 10.13 rather than the banker's 10.12. TipoCambio is kept unrounded.
                    // A NULL column makes the cast throw, which leaves the later fields unset.
                    Monto = System.Math.Round((decimal)rs["Monto"], 2, System.MidpointRounding.AwayFromZero);
                    TipoCambio = (decimal)rs["TipoCambio"];
                    IVA = System.Math.Round((decimal)rs["IVA"], 2, System.MidpointRounding.AwayFromZero);
                    UsoCFDI = rs["UsoCFDI"].ToString();
                    Year = rs["FechaPago"].ToString();
                    Year = Year.Replace("/", "-");
                    FechaPago = System.DateTime.Parse(Year);
                    RfcEmisorCtaOrd = rs["RfcEmisorCtaOrd"].ToString();
                    NomBancoOrdExt = rs["NomBancoOrdExt"].ToString();
                    RfcEmisorCtaBen = rs["RfcEmisorCtaBen"].ToString();
                    CtaBeneficiario = rs["CtaBeneficiario"].ToString();
                    CobroMultipleSustituye = rs["CobroMultipleSustituye"].ToString();
                    Compensacion = System.Math.Round((decimal)rs["Compensacion"], 2, System.MidpointRounding.AwayFromZero);
                    NumOperacion = rs["NumOperacion"].ToString();
                    RFC2 = rs["RFC2"].ToString();
                    RFC2Nombre = rs["RFC2Nombre"].ToString();
                }
                else
                {
                    // When nothing matches, every field keeps its previous value and only Error
                    // reports the miss.
                    Error = "Error.No se encontró el Cobro: " + CobroMultiple;
                }

                rs.Close();

            }
            catch (System.Exception EX)
            {
                // The reader can still be open when a parse or cast fails partway through the row,
                // so it is closed here before the message is recorded. Fields assigned before the
                // failure keep their new values.
                if (rs != null) rs.Close();
                Error = "Error." + EX.Message;
            }
        }

        /// <summary>
        /// Copies the UUID column of the first SAVFactCobM row whose CobroMultiple equals the
        /// substituted payment key into UUIDSustituye. When no row matches, UUIDSustituye keeps its
        /// previous value.
        /// </summary>
        public void LeeCobroMSustituye(string CobroMultipleSustituye, System.Data.SqlClient.SqlConnection Coneccion, System.Data.SqlClient.SqlConnection Coneccion1)
        {
            try
            {
                System.Data.SqlClient.SqlDataReader rs = null;
                System.Data.SqlClient.SqlCommand cmd0 = null;

                cmd0 = new System.Data.SqlClient.SqlCommand("Select * From SAVFactCobM " +
                    " Where CobroMultiple = @CobroMultiple ", Coneccion);
                cmd0.Parameters.Add("@CobroMultiple", System.Data.SqlDbType.VarChar).Value = CobroMultipleSustituye ?? "";

                rs = cmd0.ExecuteReader();

                if (rs.HasRows)
                {
                    rs.Read();

                    UUIDSustituye = rs["UUID"].ToString();

                }
                else
                {
                    Error = "Error.No se encontró el Cobro Múltiple Sustituye: " + CobroMultipleSustituye;
                }

                rs.Close();

            }
            catch (System.Exception EX)
            {
                Error = "Error." + EX.Message;
            }
        }
        
        /// <summary>
        /// Stamps the record with the issued serie, folio, CFDI version and UUID. Error is reset
        /// first, so an empty Error afterwards means the update ran. An update that matches no row
        /// is not reported as a failure.
        /// </summary>
        public void ActualizaCobroM(string CobroMultiple, string SerieC, string FolioC, string CFDIVersion, string UUID, System.Data.SqlClient.SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                
                System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand("Update SAVFactCobM Set SerieCFD = @SerieCFD, " +
                    "CobroCFD = @CobroCFD, CFDIVersion = @CFDIVersion, UUID = @UUID " +
                    "Where CobroMultiple = @CobroMultiple ", Coneccion);
                cmd1.Parameters.Add("@SerieCFD", System.Data.SqlDbType.VarChar).Value = SerieC;
                cmd1.Parameters.Add("@CobroCFD", System.Data.SqlDbType.VarChar).Value = FolioC;
                cmd1.Parameters.Add("@CFDIVersion", System.Data.SqlDbType.VarChar).Value = CFDIVersion;
                cmd1.Parameters.Add("@UUID", System.Data.SqlDbType.VarChar).Value = UUID;
                cmd1.Parameters.Add("@CobroMultiple", System.Data.SqlDbType.VarChar).Value = CobroMultiple ?? "";

                cmd1.ExecuteNonQuery();

            }
            catch (System.Exception Exc)
            {
                Error = "Error." + Exc.Message;
            }
        }
        #endregion
    }
}
