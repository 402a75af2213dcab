/*
 * Loads one sales header row from SAVVtaC into public fields (amounts, taxes, currency and payment
 * data for a CFDI) and writes back the CFDI series, folio and version, or a cancellation mark.
 * Every query finds the row by the five columns Sucursal, Caja, CorteD, CorteT and Venta;
 * LeeNumFacVtaC takes them as one dash-separated string instead. LeeVtaC fills the fields and
 * calls ObtieneClaveMoneda on a second connection to turn the stored currency name into its
 * ClaveSAT code. Each method catches its own exceptions, and all but LeeNumFacVtaC report failure
 * by setting Error to text starting with "Error.", so callers must read Error after a call.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    class SAVVtaC
    {
        /// <summary>
        /// Set to "Error." plus a message on failure; only ActualizaVtaC and
        /// ActualizaVtaCCancelacion clear it first, so after LeeVtaC it can still hold an earlier
        /// message.
        /// </summary>
        public string Error = "";
        public string CondicionesDePago = "";
        public string Cliente = "";
        public decimal SubTotal;
        public decimal Descuento;
        public string MotivoDescuento ="";
        public decimal Total;
        public decimal IVA;
        public decimal IEPS;
        public decimal TotalImpuestosTrasladados;
        public Boolean DescuentoSpecified;
        public string Moneda = "";
        /// <summary>
        /// Stays 1 unless LeeVtaC reads a row whose trimmed Moneda is not exactly "PESOS", in which
        /// case it takes the row's Paridad.
        /// </summary>
        public decimal TipoCambio =1;
        public string TotalLetra = "";
        public string Vendedor = "";
        public string Comentario = "";
        public string Referencia = "";
        public string MetododePago = "";
        public string NumCtaPago = "";
        public string Sql = "";
        public string FormaDePago = "";
        public string UsoCFDI = "";
        /// <summary>
        /// Set only by LeeNumFacVtaC and LeeVtaC from the row's NumFac column.
        /// </summary>
        private int NumFac;
        public DateTime FechaFactura;
        public Boolean TotalImpuestosTrasladadosSpecified;

        /// <summary>
        /// Returns NumFac for a key given as "Sucursal-Caja-CorteD-CorteT-Venta", or 0 when no row
        /// matches; only the first row read is used.
        /// </summary>
        public int LeeNumFacVtaC(string Factura, SqlConnection Coneccion)
        {
            try
            {
                // Fewer than four dashes makes an index below throw, and the catch then returns
                // whatever NumFac held before, without setting Error.
                string[] SucCajaCorTra = Factura.Split('-');
                string Sucursal = SucCajaCorTra[0].ToString();
                string Caja = SucCajaCorTra[1].ToString();
                string CorteD = SucCajaCorTra[2].ToString();
                string CorteT = SucCajaCorTra[3].ToString();
                string Venta = SucCajaCorTra[4].ToString();
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVVtaC " +
                    " Where Sucursal = @Sucursal" +
                    "   And Caja = @Caja" +
                    "   And CorteD = @CorteD" +
                    "   And CorteT = @CorteT" +
                    "   And Venta = @Venta", Coneccion);
                cmdSelect.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal;
                cmdSelect.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja;
                cmdSelect.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD;
                cmdSelect.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT;
                cmdSelect.Parameters.Add("@Venta", SqlDbType.VarChar).Value = Venta;
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    this.NumFac = (int)vSQLReader["NumFac"];
                }
                else
                {
                    this.NumFac = 0;
                }
                vSQLReader.Close();
                return NumFac;
            }
            catch (Exception ex)
            {
                // Error is left untouched here, so a failure looks the same to the caller as a
                // previous lookup's result.
                return NumFac;
            }
        }

        /// <summary>
        /// Maps a currency name to its ClaveSAT code from SAVMoneda; returns "" both when no row
        /// matches and on an exception, and only the exception sets Error.
        /// </summary>
        public string ObtieneClaveMoneda(string Moneda, SqlConnection Coneccion)
        {
            string Clave = "";
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select ClaveSAT " +
                    "From SAVMoneda Where Nombre = @Nombre ", 
                    Coneccion);
                // A null name is sent as "", which then matches only a row whose Nombre is empty.
                cmdSelect.Parameters.Add("@Nombre", SqlDbType.VarChar).Value = Moneda ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    Clave = vSQLReader["ClaveSAT"].ToString();
                    vSQLReader.Close();
                    return Clave;
                }
                else
                {
                    vSQLReader.Close();
                    return Clave;
                }
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
                return "";
            }
        }

        /// <summary>
        /// Fills the public fields from the matching SAVVtaC row; on no match or an exception only
        /// Error changes, and fields keep their earlier values.
        /// </summary>
        public void LeeVtaC(string Sucursal, string Caja, string CorteD, string CorteT, string Venta, SqlConnection Coneccion, SqlConnection Coneccion1)
        {
            SqlDataReader vSQLReader = null;
            try
            {
                string Fecha = "";
                // FechaC joins the date from FacturadoFecha (style 111, yyyy/mm/dd) with the time
                // from FacturadoFechaHora (style 108, hh:mm:ss) and appends ".000".
                SqlCommand cmdSelect = new SqlCommand("Select CONVERT(VARCHAR(10),FacturadoFecha,111)+' '+CONVERT(CHAR(8), FacturadoFechaHora, 108)+'.000' As FechaC, * From SAVVtaC " +
                    " Where Sucursal = @Sucursal" +
                    "   And Caja = @Caja" +
                    "   And CorteD = @CorteD" +
                    "   And CorteT = @CorteT" +
                    "   And Venta = @Venta", Coneccion);
                cmdSelect.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                cmdSelect.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                cmdSelect.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                cmdSelect.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                cmdSelect.Parameters.Add("@Venta", SqlDbType.VarChar).Value = Venta ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    // Net amount before tax. These Math.Round calls use the default to-even
                    // rounding, while Total, IVA and IEPS below round away from zero, so a value
                    // ending in exactly 5 in the third decimal can round differently in the two
                    // places.
                    this.SubTotal =Math.Round((decimal)vSQLReader["Total"] , 2)- Math.Round((decimal)vSQLReader["IvaIncluido"],2) - Math.Round((decimal)vSQLReader["IepsIncluido"], 2);
                    this.Descuento = Math.Round(((decimal)vSQLReader["DescuentoIncluido"]),2);
                    // Compares the unrounded value, so a discount of 0.001 marks
                    // DescuentoSpecified true while Descuento rounds to 0.00.
                    this.DescuentoSpecified = ((decimal)vSQLReader["DescuentoIncluido"]) > 0;
                    // The discount is added back to give the pre-discount subtotal: Total 116.00,
                    // IvaIncluido 16.00, IepsIncluido 0, DescuentoIncluido 10.00 gives 116 - 16 -
                    // 0 = 100, then 110.
                    this.SubTotal = this.SubTotal + this.Descuento;
                    if (this.DescuentoSpecified == true)
                        this.MotivoDescuento = "Descuento";
                    this.Total = Math.Round((decimal)vSQLReader["Total"], 2,MidpointRounding.AwayFromZero);
                    this.IVA = Math.Round((decimal)vSQLReader["IvaIncluido"], 2, MidpointRounding.AwayFromZero);
                    this.IEPS = Math.Round((decimal)vSQLReader["IepsIncluido"], 2, MidpointRounding.AwayFromZero);
                    this.TotalImpuestosTrasladados = this.IVA + this.IEPS;
                    this.TotalImpuestosTrasladadosSpecified = this.TotalImpuestosTrasladados > 0;
                    this.Cliente = vSQLReader["Cliente"].ToString();
                    Fecha = vSQLReader["FechaC"].ToString();
                    // Turns the yyyy/mm/dd part into yyyy-mm-dd before DateTime.Parse reads the
                    // combined text.
                    Fecha = Fecha.Replace("/", "-");
                    this.FechaFactura = DateTime.Parse(Fecha);
                    this.Moneda = vSQLReader["Moneda"].ToString().Trim();
                    this.TotalLetra = vSQLReader["TotalLetra"].ToString();
                    this.Vendedor = vSQLReader["Vendedor"].ToString();
                    this.NumCtaPago = vSQLReader["NumCtaPago"].ToString();
                    this.NumFac = (int)vSQLReader["NumFac"];
                    // The comparison uses the trimmed name before it is replaced by the SAT code
                    // on the next line.
                    if(this.Moneda!="PESOS")
                        this.TipoCambio = (decimal)vSQLReader["Paridad"];
                    // Runs on Coneccion1 because this method's reader is still open on Coneccion;
                    // if no SAVMoneda row matches, Moneda becomes "".
                    this.Moneda = ObtieneClaveMoneda(this.Moneda, Coneccion1);
                    // Payment conditions and method are fixed values here, not read from the row.
                    this.CondicionesDePago = "CONTADO";
                    this.MetododePago = "PUE";
                    this.FormaDePago = vSQLReader["FormaDePago"].ToString();
                    this.UsoCFDI = vSQLReader["UsoCFDI"].ToString();
                }
                else
                {
                    this.Error = "Error.No se encontró la factura: "+Sucursal+"-"+Caja+"-"+CorteD+"-"+CorteT+"-"+Venta ;
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                if (vSQLReader != null) vSQLReader.Close();
                this.Error = "Error."+ex.Message;
            }
        }

        /// <summary>
        /// Writes the CFDI series, folio and version to the matching sale; matching no rows is not
        /// reported as an error.
        /// </summary>
        public void ActualizaVtaC(string Sucursal, string Caja, string CorteD, string CorteT, string Venta, string SerieC, string FolioC, string CFDIVersion, SqlConnection Coneccion)
        {
            try
            {
                this.Error = "";
                SqlCommand cmdUpdate = new SqlCommand("Update SAVVtaC " +
                    "SET SerieCFD = @SerieCFD," +
                    "FacturaCFD = @FacturaCFD, CFDIVersion = @CFDIVersion " +
                    "Where Sucursal = @Sucursal " +
                    " And Caja = @Caja " +
                    " And CorteD = @CorteD " +
                    " And CorteT = @CorteT " +
                    " And Venta = @Venta ", Coneccion);
                cmdUpdate.Parameters.Add("@SerieCFD", SqlDbType.VarChar);
                cmdUpdate.Parameters["@SerieCFD"].Value = SerieC;
                cmdUpdate.Parameters.Add("@FacturaCFD", SqlDbType.VarChar);
                cmdUpdate.Parameters["@FacturaCFD"].Value = FolioC;
                cmdUpdate.Parameters.Add("@CFDIVersion", SqlDbType.VarChar).Value = CFDIVersion;
                cmdUpdate.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                cmdUpdate.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                cmdUpdate.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                cmdUpdate.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                cmdUpdate.Parameters.Add("@Venta", SqlDbType.VarChar).Value = Venta ?? "";
                cmdUpdate.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                this.Error ="Error."+ Ex.Message;
            }
        }

        /// <summary>
        /// Marks the matching sale as cancelled by setting CFDCancelado to 1 and storing the
        /// cancellation date; matching no rows is not reported.
        /// </summary>
        public void ActualizaVtaCCancelacion(string Sucursal, string Caja, string CorteD, string CorteT, string Venta, DateTime CFDICanceladoFecha, SqlConnection Coneccion)
        {
            try
            {
                this.Error = "";
                SqlCommand cmdUpdate = new SqlCommand("Update SAVVtaC " +
                    "SET CFDCancelado = 1, CFDICanceladoFecha = @CFDICanceladoFecha " +
                    "Where Sucursal = @Sucursal " +
                    " And Caja = @Caja " +
                    " And CorteD = @CorteD " +
                    " And CorteT = @CorteT " +
                    " And Venta = @Venta ", Coneccion);
                cmdUpdate.Parameters.Add("@CFDICanceladoFecha", SqlDbType.DateTime);
                cmdUpdate.Parameters["@CFDICanceladoFecha"].Value = CFDICanceladoFecha;
                cmdUpdate.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                cmdUpdate.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                cmdUpdate.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                cmdUpdate.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                cmdUpdate.Parameters.Add("@Venta", SqlDbType.VarChar).Value = Venta ?? "";
                cmdUpdate.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                this.Error ="Error."+ Ex.Message;
            }
        }

    }
}
