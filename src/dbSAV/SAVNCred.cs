/*
 * Loads one credit note from SAVNCred, by series and number, into public fields used to build its
 * CFDI, and writes back stamping and cancellation results. LeeNCred reads amounts, taxes, date and
 * payment data on one connection and resolves the currency's SAT key on a second one through
 * ObtieneClaveMoneda. ActualizaNCred stores the assigned series, folio, CFDI version and UUID,
 * ActualizaNCredCancelacion marks the note cancelled, and LeeRelacionesNota reads the UUID already
 * stored. Failures are reported through Error rather than thrown.
 */
using System;

using System.Data;
using System.Data.SqlClient;
	
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;

namespace ZalreDex.dbSAV {
    class SAVNCred {
        public string Error = "";
        public string CondicionesDePago = "";

        public string Unidad = "";
        public string NoIdentificacion = "";
        public string Descripcion = "";

        public decimal SubTotal = 0;
        public decimal Descuento = 0;

        public string MotivoDescuento = "";

        public decimal Total = 0;

        public string Cliente = "";

        public string FechaStr = "";

        public string Moneda = "";

        public string TotalLetra = "";

        public decimal ValorUnitario = 0;
        public decimal Importe = 0;

        public string Vendedor = "";

        public string Comentario = "";
        public string Referencia = "";
        public string MetododePago = "";
        public string NumCtaPago = "";

        public decimal PorcIva = 0;
        public decimal IVA = 0;
        public decimal IEPS = 0;

        /// <summary>
        /// Stays 1 unless LeeNCred reads a note whose currency is not PESOS.
        /// </summary>
        public decimal TipoCambio = Convert.ToDecimal(1);

        public decimal TotalImpuestosTrasladados = 0;
        public decimal TotalImpuestosRetencion = 0;

        public decimal RetencionIva = 0;
        public decimal RetencionISR = 0;

        public decimal ImpMillar = 0;

        public string FormaDePago = "";
        public string UsoCFDI = "";
        public int Cantidad = 0;

        /// <summary>
        /// After LeeNCred, DescuentoSpecified is always false, and
        /// TotalImpuestosTrasladadosSpecified is true only when the transferred taxes are positive.
        /// </summary>
        public bool DescuentoSpecified = false;
        public bool TotalImpuestosTrasladadosSpecified = false;

        public string TipoNCredito = "";
        private StrWrite Str = new StrWrite();
        public string SerieSustituye = "";
        public string NotaSustituye = "";

        /// <summary>
        /// Starts as the time the object was created. LeeNCred overwrites it with the note's stored
        /// date and time.
        /// </summary>
        public DateTime FechaNCred = DateTime.Now;

        public string UUIDRelacionado = "";

        /// <summary>
        /// Maps a currency name as stored on the note to its ClaveSAT in SAVMoneda. It returns ""
        /// when the name is unknown or the query fails; only a failure also sets Error.
        /// </summary>
        public string ObtieneClaveMoneda(string Moneda, SqlConnection Coneccion) {
            string ClaveSAT = "";

            try {
                SqlDataReader SqlReader = null;
                SqlCommand Comando = null;

                Comando = new SqlCommand("Select ClaveSAT From SAVMoneda " + 
                                         " Where Nombre = @Nombre ", Coneccion);
                Comando.Parameters.Add("@Nombre", SqlDbType.VarChar).Value = Moneda;
                SqlReader = Comando.ExecuteReader();

                if (SqlReader.HasRows) {
                    SqlReader.Read();
                    ClaveSAT = SqlReader["ClaveSAT"].ToString();
                    SqlReader.Close();
                    return ClaveSAT;
                }
                SqlReader.Close();
                return ClaveSAT;
            }
            catch (Exception ex) { Error = "Error." + ex.Message; return ""; }
        }
        /// <summary>
        /// Coneccion keeps the reader open for the whole read, so the currency lookup runs on
        /// Coneccion1. A second command on a connection with an open reader fails unless multiple
        /// active result sets are enabled.
        /// </summary>
        public void LeeNCred(string Serie, string NotaCredito, SqlConnection Coneccion, SqlConnection Coneccion1) {
            SqlDataReader SqlReader = null;
            try {
                SqlCommand Comando = null;

                // FechaC joins the date of Fecha in style 111 (yyyy/mm/dd) with the time of
                // FechaAltaHora in style 108 (hh:mi:ss) and a fixed ".000".
                Comando = new SqlCommand("Select *,CONVERT(VARCHAR(10),Fecha,111)+' '+CONVERT(CHAR(8), FechaAltaHora, 108)+'.000' As FechaC " + 
                                         " From SAVNCred " + "Where Serie = @Serie " + 
                                         " And NCredito = @NCredito", Coneccion);
                Comando.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie;
                Comando.Parameters.Add("@NCredito", SqlDbType.VarChar).Value = NotaCredito;
                SqlReader = Comando.ExecuteReader();
                if (SqlReader.HasRows) {
                    SqlReader.Read();
                    // The payment conditions are fixed text, not read from the row.
                    CondicionesDePago = "PAGO EN UNA SOLA EXHIBICION";

                    SubTotal = Math.Round((decimal)SqlReader["SubTotal"], 2, MidpointRounding.AwayFromZero);

                    // The discount is set to zero and flagged absent whatever the row holds.
                    Descuento = 0; DescuentoSpecified = false;

                    Total = Math.Round((decimal)SqlReader["Total"], 2, MidpointRounding.AwayFromZero);

                    IVA = Math.Round((decimal)SqlReader["Iva"], 2, MidpointRounding.AwayFromZero);
                    IEPS = Math.Round((decimal)SqlReader["Ieps"], 2, MidpointRounding.AwayFromZero);

                    // For example, IVA 16.00 and IEPS 0.00 give 16.00, flagged present. Both at
                    // zero give 0, and the flag stays false.
                    TotalImpuestosTrasladados = IVA + IEPS;
                    TotalImpuestosTrasladadosSpecified = TotalImpuestosTrasladados > 0;

                    Cliente = SqlReader["Cliente"].ToString();

                    FechaStr = SqlReader["FechaC"].ToString();
                    // Slashes become hyphens before DateTime.Parse. A parse failure is caught, and
                    // the fields after this point stay unread.
                    FechaStr = FechaStr.Replace("/", "-");
                    FechaNCred = DateTime.Parse(FechaStr);

                    Moneda = SqlReader["Moneda"].ToString().Trim();

                    TotalLetra = SqlReader["TotalLetra"].ToString();

                    Vendedor = SqlReader["Vendedor"].ToString();
                    Comentario = SqlReader["Comentario"].ToString();
                    Referencia = SqlReader["Referencia"].ToString();

                    MetododePago = SqlReader["MetododePago"].ToString();
                    NumCtaPago = SqlReader["NumCtaPago"].ToString();

                    // The check uses the trimmed name before it is replaced by the SAT key. For
                    // PESOS, TipoCambio keeps its current value, which is 1 on a fresh object.
                    if (Moneda != "PESOS") { TipoCambio = (decimal)SqlReader["Paridad"]; }

                    // An unknown currency name leaves Moneda empty.
                    Moneda = ObtieneClaveMoneda(Moneda, Coneccion1);

                    FormaDePago = SqlReader["FormaDePago"].ToString();

                    UsoCFDI = SqlReader["UsoCFDI"].ToString();

                    RetencionIva = Math.Round((decimal)SqlReader["RetencionIva"], 2, MidpointRounding.AwayFromZero);
                    RetencionISR = Math.Round((decimal)SqlReader["RetencionISR"], 2, MidpointRounding.AwayFromZero);

                    // For example, RetencionIva 10.67 and RetencionISR 10.00 give 20.67.
                    TotalImpuestosRetencion = RetencionIva + RetencionISR;

                    TipoNCredito = SqlReader["TipoNCredito"].ToString();
                    SerieSustituye = SqlReader["SerieSustituye"].ToString();
                    NotaSustituye = SqlReader["NCreditoSustituye"].ToString();

                    // Unlike the other amounts, ImpMillar is taken without rounding.
                    ImpMillar = (decimal)SqlReader["ImpMillar"];
                }
                else {
                    Error = "Error.No se encontró la Nota de Crédito: " + Serie + "-" + NotaCredito;
                }
                SqlReader.Close();
            }
            catch (Exception ex) { Error = "Error." + ex.Message; if (SqlReader != null) SqlReader.Close(); }
        }

        /// <summary>
        /// FolioC feeds both NCreditoFolio and NCreditoCFD. As a string bound to int parameters, it
        /// is converted when the command runs, so a non-numeric folio fails and sets Error. Error
        /// is cleared first, so it reflects only this update.
        /// </summary>
        public void ActualizaNCred(string Serie, string NotaCredito, string SerieC, string FolioC,string CFDIVersion, string UUID,SqlConnection Coneccion) {

            SqlCommand Comando = null;

            try {
                Error = "";

                Comando = new SqlCommand("Update SAVNCred SET NCreditoFolio = @Folio, " +
                                        "SerieCFD = @SerieCFD,NCreditoCFD = @NCreditoCFD, " + 
                                        "CFDIVersion = @CFDIVersion, " +
                                        "UUID = @UUID "+
                                        "Where Serie = @Serie" + "  And NCredito = @NCredito ", Coneccion);
                Comando.Parameters.Add("@Folio", SqlDbType.Int); Comando.Parameters["@Folio"].Value = FolioC;
                Comando.Parameters.Add("@SerieCFD", SqlDbType.VarChar); Comando.Parameters["@SerieCFD"].Value = SerieC;
                Comando.Parameters.Add("@NCreditoCFD", SqlDbType.Int); Comando.Parameters["@NCreditoCFD"].Value = FolioC;
                Comando.Parameters.Add("@UUID", SqlDbType.VarChar).Value = UUID;
                Comando.Parameters.Add("@CFDIVersion", SqlDbType.VarChar).Value = CFDIVersion;
                Comando.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie;
                Comando.Parameters.Add("@NCredito", SqlDbType.VarChar).Value = NotaCredito;
                Comando.ExecuteNonQuery();
            }
            catch (Exception ex) { Error = "Error." + ex.Message; }

        }

        /// <summary>
        /// Sets CFDCancelado to 1 and records the given cancellation time. If no row matches Serie
        /// and NotaCredito, nothing changes and no error is raised.
        /// </summary>
        public void ActualizaNCredCancelacion(string Serie, string NotaCredito, DateTime CFDICanceladoFecha, SqlConnection Coneccion) {

            SqlCommand Comando = null;

            try {
                Error = "";

                Comando = new SqlCommand("Update SAVNCred SET CFDCancelado = 1, " + "CFDICanceladoFecha = @CFDICanceladoFecha " +
                                         "Where Serie = @Serie" + 
                                         "  And NCredito = @NCredito ", Coneccion);

                Comando.Parameters.Add("@CFDICanceladoFecha", SqlDbType.DateTime); Comando.Parameters["@CFDICanceladoFecha"].Value = CFDICanceladoFecha;
                Comando.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie;
                Comando.Parameters.Add("@NCredito", SqlDbType.VarChar).Value = NotaCredito;
                Comando.ExecuteNonQuery();
            }
            catch (Exception ex) { Error = "Error." + ex.Message; }

        }

        /// <summary>
        /// UUIDRelacionado is cleared first, so a missing note or a failed query leaves it empty.
        /// Coneccion1 is not used here.
        /// </summary>
        public void LeeRelacionesNota(string Serie, string NotaCredito, SqlConnection Coneccion, SqlConnection Coneccion1) {
            try {
                UUIDRelacionado = "";
                SqlDataReader SqlReader = null;
                SqlCommand Comando = null;

                Comando = new SqlCommand("Select * From SAVNCred " + 
                                         " Where Serie = @Serie " + 
                                         "   And NCredito = @NCredito", Coneccion);
                Comando.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie;
                Comando.Parameters.Add("@NCredito", SqlDbType.VarChar).Value = NotaCredito;
                SqlReader = Comando.ExecuteReader();
                if (SqlReader.HasRows) {
                    SqlReader.Read();

                    UUIDRelacionado = SqlReader["UUID"].ToString();
                }
                SqlReader.Close();
            }
            catch (Exception ex) { Error = "Error." + ex.Message; }
        }

    }
}
