/*
 * Loads the header of one merchandise return from table SAVDevC into public fields shaped for a
 * fiscal credit note. It later writes the issued series, folio and version, or a cancellation
 * mark, back to the same row. Every method finds the row by the same five text keys: Sucursal,
 * Caja, CorteD, CorteT and Devolucion. LeeDevC reads the row on one connection and calls
 * ObtieneClaveMoneda on a second connection to turn the currency name into its SAT key. No method
 * throws to its caller; failures are written to Error, so callers test Error after each call.
 */
using System;
using System.Data;
using System.Data.SqlClient;                        // Libreria MS-Sql_Server

namespace ZalreDex.dbSAV
{
    /// <summary>
    /// Holds the values of one return; LeeDevC fills them and they keep their values until a later
    /// call overwrites them.
    /// </summary>
    class SAVDevC
    {
        #region "Variables Globales"
        /// <summary>
        /// Empty until a failure, and every message set here starts with "Error.". LeeDevC and
        /// ObtieneClaveMoneda never clear it, while both update methods reset it to empty first.
        /// </summary>
        public string Error = "";
        public string CondicionesDePago = "";
        public string MetodoDePago = "";
        /// <summary>
        /// Amount before discount and taxes, derived in LeeDevC from the tax-inclusive total of the
        /// header.
        /// </summary>
        public decimal SubTotal;
        public decimal Descuento;
        public string MotivoDescuento = "";
        public decimal Total;
        public string Cliente = "";
        public decimal TasaIva;
        public decimal IVA;
        public decimal TasaIeps;
        public decimal IEPS;
        public decimal TotalImpuestosTrasladados;
        public string Unidad = "";
        public string NoIdentificacion = "";
        public string Descripcion = "";
        public decimal ValorUnitario;
        public decimal Importe;
        public string Agente = "";
        public string Referencia = "";
        public int Cantidad;
        public string TotalLetra = "";
        public string Vendedor = "";
        public string Comentario = "";
        public string ClienteNombre = "";
        public string Moneda = "";
        /// <summary>
        /// Starts at 1 and is replaced by the stored parity only when the currency read is not
        /// PESOS.
        /// </summary>
        public decimal TipoCambio = 1;
        public string FechaStr = "";
        public DateTime FechaDevC;
        /// <summary>
        /// Set true only when Descuento is greater than zero; TotalImpuestosTrasladadosSpecified
        /// follows the same rule for the tax sum.
        /// </summary>
        public bool DescuentoSpecified;
        public bool TotalImpuestosTrasladadosSpecified;
        public string FormaDePago = "";
        public string UsoCFDI = "";
        public string VentaUUID = "";
        #endregion
        #region "Obtiene Clave moneda"
        /// <summary>
        /// Maps a currency name to its ClaveSAT from SAVMoneda, using the first matching row.
        /// Returns an empty string when no row matches or the query fails; only a failure also
        /// writes Error.
        /// </summary>
        public string ObtieneClaveMoneda(String Moneda, SqlConnection Coneccion)
        {
            String Retorno = "";
            try
            {
                SqlDataReader DtsCombo = null;
                SqlCommand CdgCombo = new SqlCommand("Select ClaveSAT From SAVMoneda Where Nombre = @Nombre ", Coneccion);
                // A null name is sent as an empty string, so the parameter always carries a value.
                CdgCombo.Parameters.Add("@Nombre", SqlDbType.VarChar).Value = Moneda ?? "";
                DtsCombo = CdgCombo.ExecuteReader();
                if (DtsCombo.HasRows == true)
                {
                    DtsCombo.Read();
                    Retorno = DtsCombo["ClaveSAT"].ToString();
                    DtsCombo.Close();
                    return Retorno;
                }
                // Cierro Tabla
                DtsCombo.Close();
                return Retorno;
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
                return "";
            }
        }
        #endregion
        #region "Lee Datos de la Devolución"
        /// <summary>
        /// Reads the return header and fills the class fields; when no row matches, only Error is
        /// set and the fields keep what they held. The currency lookup runs on Coneccion1 because
        /// the reader on Coneccion is still open at that point, and a connection serves one open
        /// reader unless multiple active result sets are enabled.
        /// </summary>
        public void LeeDevC(string Sucursal, string Caja, string CorteD, string CorteT, string Devolucion, SqlConnection Coneccion, SqlConnection Coneccion1)
        {
            SqlDataReader DtsVenta = null;
            try
            {
                // FechaC joins Fecha in style 111 (yyyy/mm/dd) with Hora in style 108 (hh:mi:ss)
                // plus ".000", giving one text value that is parsed further down.
                SqlCommand CdgVenta = new SqlCommand("Select *,CONVERT(VARCHAR(10),Fecha,111)+' '+CONVERT(CHAR(8), Hora, 108)+'.000' As FechaC From SAVDevC "
                                                   + " Where Sucursal = @Sucursal "
                                                   + "   And Caja = @Caja "
                                                   + "   And CorteD = @CorteD "
                                                   + "   And CorteT = @CorteT "
                                                   + "   And Devolucion = @Devolucion", Coneccion);
                CdgVenta.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                CdgVenta.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                CdgVenta.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                CdgVenta.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                CdgVenta.Parameters.Add("@Devolucion", SqlDbType.VarChar).Value = Devolucion ?? "";
                DtsVenta = CdgVenta.ExecuteReader();
                if (DtsVenta.HasRows == true)
                {
                    DtsVenta.Read();
                    CondicionesDePago = "CONTADO";
                    MetodoDePago = DtsVenta["MetodoDePago"].ToString().Trim();
                    // Total less IVA and IEPS, each rounded to two places half away from zero; the
                    // discount is added back two lines below. Example: Total 116.00, IvaIncluido
                    // 16.00, IEPSIncluido 0 and DescuentoIncluido 10.00 give 100.00, then 110.00.
                    SubTotal = Math.Round((decimal)DtsVenta["Total"], 2, MidpointRounding.AwayFromZero) - Math.Round((decimal)DtsVenta["IvaIncluido"], 2, MidpointRounding.AwayFromZero) - Math.Round((decimal)DtsVenta["IEPSIncluido"], 2, MidpointRounding.AwayFromZero);
                    Descuento = Math.Round((decimal)DtsVenta["DescuentoIncluido"], 2, MidpointRounding.AwayFromZero);
                    DescuentoSpecified = Descuento > 0;
                    SubTotal += Descuento;
                    MotivoDescuento = "Descuento";
                    Total = Math.Round((decimal)DtsVenta["Total"], 2, MidpointRounding.AwayFromZero);
                    Cliente = DtsVenta["Cliente"].ToString();
                    // Both rates come from the unrounded amounts as percentages of the tax-free
                    // base: 16 / (116 - 16 - 0) * 100 = 16. A base of zero makes the decimal
                    // division throw, which lands in the catch and sets Error.
                    TasaIva = ((decimal)DtsVenta["IvaIncluido"] / (((decimal)DtsVenta["Total"] - (decimal)DtsVenta["IvaIncluido"] - (decimal)DtsVenta["IepsIncluido"]))) * 100;
                    IVA = Math.Round((decimal)DtsVenta["IvaIncluido"], 2, MidpointRounding.AwayFromZero);
                    TasaIeps = ((decimal)DtsVenta["IepsIncluido"] / (((decimal)DtsVenta["Total"] - (decimal)DtsVenta["IepsIncluido"] - (decimal)DtsVenta["IvaIncluido"]))) * 100;
                    IEPS = Math.Round((decimal)DtsVenta["IepsIncluido"], 2, MidpointRounding.AwayFromZero);
                    TotalImpuestosTrasladados = IVA + IEPS;
                    TotalImpuestosTrasladadosSpecified = TotalImpuestosTrasladados > 0;
                    // Agente and Vendedor both take the Vendedor column.
                    Agente = DtsVenta["Vendedor"].ToString();
                    Referencia = "";
                    TotalLetra = DtsVenta["TotalLetra"].ToString();
                    ClienteNombre = DtsVenta["ClienteNombre"].ToString();
                    Moneda = DtsVenta["Moneda"].ToString().Trim();
                    // The test uses the trimmed name, before the line after the if block replaces
                    // Moneda with the SAT key.
                    if (Moneda != "PESOS")
                    {
                        TipoCambio = (decimal)DtsVenta["Paridad"];
                    }
                    // If the catalogue has no row for the name, Moneda becomes empty; a failed
                    // query also writes Error.
                    Moneda = ObtieneClaveMoneda(Moneda, Coneccion1);
                    Vendedor = DtsVenta["Vendedor"].ToString();
                    FechaStr = DtsVenta["FechaC"].ToString();
                    // Turning slashes into dashes gives the yyyy-mm-dd hh:mi:ss.000 form handed to
                    // DateTime.Parse; text that cannot be parsed throws and sets Error through the
                    // catch.
                    FechaStr = FechaStr.Replace("/", "-");
                    FechaDevC = DateTime.Parse(FechaStr);
                    FormaDePago = DtsVenta["FormaDePago"].ToString().Trim();
                    UsoCFDI = DtsVenta["UsoCFDI"].ToString();
                    VentaUUID = DtsVenta["VentaUUID"].ToString();
                }
                else
                {
                    // The message lists the five keys joined with dashes.
                    Error = "Error.No se encontró la Devolución: " + Sucursal + "-" + Caja + "-" + CorteD + "-" + CorteT + "-" + Devolucion;
                }
                DtsVenta.Close();
            }
            catch (Exception ex)
            {
                // The reader may still be open if a column read or conversion failed, so it is
                // closed before the message is stored.
                if (DtsVenta != null) DtsVenta.Close();
                Error = "Error." + ex.Message;
            }
        }
        #endregion
        #region "Actualiza Folio Fiscal en la Devolución"
        /// <summary>
        /// Stores the issued series, folio and CFDI version on the matching return row. Error is
        /// cleared first and is set only if the update throws; a key that matches no row still
        /// leaves Error empty.
        /// </summary>
        public void ActualizaDevC(string Sucursal, string Caja, string CorteD, string CorteT, string Devolucion, string SerieC, string FolioC, string CFDIVersion, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlCommand CdgSAVDevC = new SqlCommand("Update SAVDevC SET SerieCFD = @SerieCFD,NCreditoCFD = @NCreditoCFD, CFDIVersion = @CFDIVersion  "
                                                  + " Where Sucursal = @Sucursal  "
                                                  + "  And Caja = @Caja  "
                                                  + "  And CorteD = @CorteD  "
                                                  + "  And CorteT = @CorteT  "
                                                  + "  And Devolucion = @Devolucion", Coneccion);
                CdgSAVDevC.Parameters.Add("@SerieCFD", SqlDbType.VarChar);
                CdgSAVDevC.Parameters["@SerieCFD"].Value = SerieC;
                CdgSAVDevC.Parameters.Add("@NCreditoCFD", SqlDbType.VarChar);
                CdgSAVDevC.Parameters["@NCreditoCFD"].Value = FolioC;
                CdgSAVDevC.Parameters.Add("@CFDIVersion", SqlDbType.VarChar).Value = CFDIVersion ?? "";
                CdgSAVDevC.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                CdgSAVDevC.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                CdgSAVDevC.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                CdgSAVDevC.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                CdgSAVDevC.Parameters.Add("@Devolucion", SqlDbType.VarChar).Value = Devolucion ?? "";
                CdgSAVDevC.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
               Error = "Error." + ex.Message;
            }
        }
        #endregion
        #region "Actualiza Datos de Devoluciones Cancelación"
        /// <summary>
        /// Marks the matching return row as cancelled by setting CFDCancelado to 1 and storing the
        /// given date. Error is cleared first and holds a message only if the update throws.
        /// </summary>
        public void ActualizaDevCCancelacion(string Sucursal, string Caja, string CorteD, string CorteT, string Devolucion, DateTime CFDICanceladoFecha, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlCommand CdgSAVDevC = new SqlCommand("Update SAVDevC SET CFDCancelado = 1,CFDICanceladoFecha = @CFDICanceladoFecha "
                                                  + " Where Sucursal = @Sucursal  "
                                                  + "  And Caja = @Caja  "
                                                  + "  And CorteD = @CorteD  "
                                                  + "  And CorteT = @CorteT  "
                                                  + "  And Devolucion = @Devolucion", Coneccion);
                CdgSAVDevC.Parameters.Add("@CFDICanceladoFecha", SqlDbType.DateTime);
                CdgSAVDevC.Parameters["@CFDICanceladoFecha"].Value = CFDICanceladoFecha;
                CdgSAVDevC.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                CdgSAVDevC.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                CdgSAVDevC.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                CdgSAVDevC.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                CdgSAVDevC.Parameters.Add("@Devolucion", SqlDbType.VarChar).Value = Devolucion ?? "";
                CdgSAVDevC.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
            }
        }
        #endregion

    }
}
