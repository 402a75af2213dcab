/*
 * Loads one invoice header from the SAVFactC table, keyed by series and number, into public fields
 * used as CFDI header values, and writes stamping and cancellation results back to the same rows.
 * LeeFactura fills the amounts, rounded to two decimals, along with customer, payment and relation
 * data. It then calls ObtieneClaveMoneda on a second connection to turn the currency name into its
 * SAT key. ActualizaFactura records the series, folio, CFDI version and UUID after stamping,
 * ActualizaFacturaCancelacion marks rows cancelled, and LeeRelacionesFactura fetches one invoice's
 * UUID for a relation. Failures do not throw; they land in the Error field as text starting with
 * "Error.", which callers must check.
 */
using System.Data.SqlClient;
using System.Data;
using System;
using Scisa.eFact.SDK3.CFDI;
using System.Xml.Serialization;

namespace ZalreDex.dbSAV
{
    class SAVFactC
    {
        /// <summary>
        /// Holds the text of the last failure. LeeFactura, LeeRelacionesFactura and
        /// ObtieneClaveMoneda never clear it, while ActualizaFactura and
        /// ActualizaFacturaCancelacion reset it to empty first.
        /// </summary>
        public string Error = "";
        public string CondicionesDePago = "";
        /// <summary>
        /// LeeFactura fills this with SubTotal1 plus the included discount, so it is the amount
        /// before discount.
        /// </summary>
        public decimal SubTotal;
        public decimal IVA;
        public decimal PorcIva;
        public decimal Total;
        public decimal Descuento;
        public string FormaDePago = "";
        public string MotivoDescuento = "";
        public string Cliente = "";
        public string Unidad = "";
        public string NoIdentificacion = "";
        public string Descripcion = "";
        public decimal ValorUnitario;
        public decimal Importe;
        public decimal IEPS;
        public decimal TotalImpuestosTrasladados;
        public string TotalLetra = "";
        public string Vendedor = "";
        public string Referencia = "";
        public string Comentario = "";
        public string Moneda = "";
        public string OrdCompra = "";
        public string FechaStr = "";
        public string MetododePago = "";
        public string NumCtaPago = "";
        public string Doctor = "";
        public string Paciente = "";
        public string Sql = "";
        public decimal RetencionIva;
        public decimal RetencionISR;
        public decimal TotalImpuestosRetencion;
        public decimal ImpMillar;
        /// <summary>
        /// Defaults to 1, and LeeFactura only replaces it when the currency is not "PESOS".
        /// </summary>
        public decimal TipoCambio = 1;
        public string UsoCFDI = "";
        public string SerieSustituye = "";
        public string NumFacSustituye = "";
        public string SerieAnticipo = "";
        public string NumFacAnticipo = "";
        public decimal TipoCambioComercioExterior;
        /// <summary>
        /// Filled by LeeRelacionesFactura with the UUID of the invoice looked up there.
        /// </summary>
        public string UUIDRelacionado = "";
        public string TipoFactura = "";
        public string UUID = "";

        /// <summary>
        /// True when the stored DescuentoIncluido is above zero; LeeFactura then also sets
        /// MotivoDescuento.
        /// </summary>
        public bool DescuentoSpecified;
        public DateTime FechaFactura;
        public bool TotalImpuestosTrasladadosSpecified;

        /// <summary>
        /// Looks up the SAT key for a currency name in SAVMoneda and reads only the first matching
        /// row. It returns "" when no row matches or when the query fails, and a failure also
        /// overwrites Error.
        /// </summary>
        public string ObtieneClaveMoneda(string Moneda, SqlConnection Coneccion)
        {
            string ClaveSat = "";
            try
            {
                SqlDataReader Row;
                SqlCommand Comando = new SqlCommand("Select ClaveSAT From SAVMoneda Where Nombre = @Nombre ", Coneccion);
                // A null name is sent as "", so it simply matches nothing rather than failing.
                Comando.Parameters.Add("@Nombre", SqlDbType.VarChar).Value = Moneda ?? "";
                Row = Comando.ExecuteReader();

                if (Row.HasRows)
                {
                    Row.Read();
                    ClaveSat = Row["ClaveSAT"].ToString();
                    Row.Close();
                    return ClaveSat;
                }

                Row.Close();
                return ClaveSat;
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
                return "";
            }
        }

        /// <summary>
        /// Reads one invoice in two passes: a COUNT(*) to decide whether it exists, then the full
        /// row with a computed FechaC column. Both queries run on Coneccion, and Coneccion1 is used
        /// only for the currency lookup. When no row matches, all fields keep their previous values
        /// and Error names the series and number.
        /// </summary>
        public void LeeFactura(string Serie, string Factura, SqlConnection Coneccion, SqlConnection Coneccion1)
        {
            SqlDataReader Row = null;
            try
            {
                SqlCommand Comando = new SqlCommand("Select Count(*) As NumRows From SAVFactC  Where Serie = @Serie   And NumFac = @NumFac", Coneccion);
                Comando.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                Comando.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura ?? "";
                Row = Comando.ExecuteReader();
                Row.Read();

                // COUNT(*) comes back as an int, so this cast holds. The count reader must be
                // closed before Comando1 runs on the same connection.
                if ((int)Row["NumRows"] > 0)
                {
                    Row.Close();
                    Sql = "Select *,CONVERT(VARCHAR(10),Fecha,111)+' '+CONVERT(CHAR(8), FechaAltaHora, 108)+'.000' As FechaC From SAVFactC  Where Serie = '" + Serie + "'   And NumFac = '" + Factura + "'";
                    // CONVERT style 111 gives the day of Fecha as yyyy/mm/dd and style 108 gives
                    // the time of FechaAltaHora as hh:mm:ss. FechaC therefore reads "yyyy/mm/dd
                    // hh:mm:ss.000".
                    SqlCommand Comando1 = new SqlCommand("Select *,CONVERT(VARCHAR(10),Fecha,111)+' '+CONVERT(CHAR(8), FechaAltaHora, 108)+'.000' As FechaC From SAVFactC  Where Serie = @Serie   And NumFac = @NumFac", Coneccion);
                    Comando1.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                    Comando1.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura ?? "";
                    Row = Comando1.ExecuteReader();
                    Row.Read();

                    CondicionesDePago = Row["Condiciones"].ToString();
                    // Example: SubTotal1 900.00 and DescuentoIncluido 100.00 give SubTotal 1000.00
                    // and Descuento 100.00, so the header carries the gross amount with the
                    // discount shown separately.
                    SubTotal = Math.Round((decimal)Row["SubTotal1"], 2, MidpointRounding.AwayFromZero);
                    Descuento = Math.Round((decimal)Row["DescuentoIncluido"], 2, MidpointRounding.AwayFromZero);
                    SubTotal = SubTotal + Descuento;
                    // This test uses the unrounded column, so a discount below half a cent still
                    // sets the flag even though Descuento rounds to 0.00.
                    DescuentoSpecified = (decimal)Row["DescuentoIncluido"] > 0;
                    if (DescuentoSpecified)
                    {
                        MotivoDescuento = "Descuento";
                    }
                    Total = Math.Round((decimal)Row["Total"], 2, MidpointRounding.AwayFromZero);
                    IVA = Math.Round((decimal)Row["Iva"], 2, MidpointRounding.AwayFromZero);
                    IEPS = Math.Round((decimal)Row["Ieps"], 2, MidpointRounding.AwayFromZero);
                    // The sum is built from the already rounded IVA and IEPS; the Specified flag
                    // stays false when both are zero.
                    TotalImpuestosTrasladados = IVA + IEPS;
                    TotalImpuestosTrasladadosSpecified = TotalImpuestosTrasladados > 0;
                    Cliente = Row["Cliente"].ToString();
                    TotalLetra = Row["TotalLetra"].ToString();
                    Vendedor = Row["Vendedor"].ToString();
                    Comentario = Row["Comentario"].ToString();
                    Referencia = Row["Referencia"].ToString();
                    Moneda = Row["Moneda"].ToString().Trim();
                    FechaStr = Row["FechaC"].ToString();
                    // Slashes become dashes so that DateTime.Parse receives yyyy-mm-dd
                    // hh:mm:ss.000.
                    FechaStr = FechaStr.Replace("/", "-");
                    FechaFactura = DateTime.Parse(FechaStr);
                    OrdCompra = Row["OrdCompra"].ToString();
                    NumCtaPago = Row["NumCtaPago"].ToString();
                    Doctor = Row["Doctor"].ToString();
                    Paciente = Row["Paciente"].ToString();
                    // se modifica el tipo de cambio cuando es moneda extranjera
                    if (Moneda != "PESOS")
                    {
                        // For "PESOS", TipoCambio keeps its earlier value, which is 1 on a new
                        // object. A null Paridad makes this cast throw into the catch.
                        TipoCambio = (decimal)Row["Paridad"];
                    }

                    // Row is still open on Coneccion at this point, which is why the lookup goes
                    // through Coneccion1. The currency name is replaced by its SAT key, or by ""
                    // if no key is found.
                    Moneda = ObtieneClaveMoneda(Moneda, Coneccion1);
                    FormaDePago = Row["FormaDePago"].ToString();
                    MetododePago = Row["MetodoDePago"].ToString();
                    UsoCFDI = Row["UsoCFDI"].ToString();

                    RetencionIva = Math.Round((decimal)Row["RetencionIva"], 2, MidpointRounding.AwayFromZero);
                    RetencionISR = Math.Round((decimal)Row["RetencionISR"], 2, MidpointRounding.AwayFromZero);
                    // Example: RetencionIva 106.67 and RetencionISR 100.00 give
                    // TotalImpuestosRetencion 206.67.
                    TotalImpuestosRetencion = RetencionIva + RetencionISR;
                    SerieSustituye = Row["SerieSustituye"].ToString();
                    NumFacSustituye = Row["NumFacSustituye"].ToString();
                    SerieAnticipo = Row["SerieAnticipo"].ToString();
                    NumFacAnticipo = Row["NumFacAnticipo"].ToString();
                    // ImpMillar and TipoCambioComercioExterior are stored unrounded. Unlike
                    // TipoCambio, TipoCambioComercioExterior reads Paridad for every currency,
                    // PESOS included.
                    ImpMillar = (decimal)Row["ImpMillar"];
                    TipoFactura = Row["TipoFactura"].ToString();
                    TipoCambioComercioExterior = (decimal)Row["Paridad"];
                    UUID = Row["UUID"].ToString();
                }
                else
                {
                    Error = "Error.No se encontró la factura: " + Serie + "-" + Factura;
                }
                // Closes whichever reader is current: the count reader when the invoice was not
                // found, otherwise the data reader.
                Row.Close();
            }
            catch (Exception Exp)
            {
                // A failing cast or date parse ends up here. Fields assigned before the failure
                // keep their new values.
                if (Row != null) Row.Close();
                Error = "Error." + Exp.Message;
            }
        }

        /// <summary>
        /// Writes the stamping result to every row matching Serie and NumFac: FolioC goes into both
        /// NumFacFolio and FacturaCFD, and SerieC into SerieCFD. Because Error is cleared first, an
        /// empty Error afterwards only means no exception occurred, even if no row matched.
        /// </summary>
        public void ActualizaFactura(string Serie, string Factura, string SerieC, string FolioC, string CFDIVersion, string UUID, SqlConnection Coneccion)
        {
            try
            {
                System.Data.SqlClient.SqlCommand ComandoAC;

                Error = "";
                ComandoAC = new SqlCommand("Update SAVFactC SET NumFacFolio = @Folio, SerieCFD = @SerieCFD,FacturaCFD = @FacturaCFD, " +
                    "CFDIVersion = @CFDIVersion,UUID = @UUID  Where Serie = @Serie  And NumFac = @NumFac ", Coneccion);

                ComandoAC.Parameters.Add("@Folio", System.Data.SqlDbType.VarChar);
                ComandoAC.Parameters["@Folio"].Value = FolioC;
                ComandoAC.Parameters.Add("@SerieCFD", System.Data.SqlDbType.VarChar);
                ComandoAC.Parameters["@SerieCFD"].Value = SerieC;
                ComandoAC.Parameters.Add("@FacturaCFD", System.Data.SqlDbType.VarChar);
                ComandoAC.Parameters["@FacturaCFD"].Value = FolioC;
                ComandoAC.Parameters.Add("@UUID", System.Data.SqlDbType.VarChar).Value = UUID;
                ComandoAC.Parameters.Add("@CFDIVersion", System.Data.SqlDbType.VarChar).Value = CFDIVersion ?? "";
                ComandoAC.Parameters.Add("@Serie", System.Data.SqlDbType.VarChar).Value = Serie ?? "";
                ComandoAC.Parameters.Add("@NumFac", System.Data.SqlDbType.VarChar).Value = Factura ?? "";
                ComandoAC.ExecuteNonQuery();
            }
            catch (Exception Exp)
            {
                Error = "Error." + Exp.Message;
                return;
            }
        }

        /// <summary>
        /// Sets CFDCancelado to 1 and stores the given cancellation timestamp on rows matching
        /// Serie and NumFac, clearing Error first.
        /// </summary>
        public void ActualizaFacturaCancelacion(string Serie, string Factura, DateTime CFDICanceladoFecha, SqlConnection Coneccion)
        {
            try
            {
                System.Data.SqlClient.SqlCommand ComandoAC;

                Error = "";
                ComandoAC = new SqlCommand("Update SAVFactC SET CFDCancelado = 1, CFDICanceladoFecha = @CFDICanceladoFecha " +
                    "Where Serie = @Serie  And NumFac = @NumFac ", Coneccion);
                ComandoAC.Parameters.Add("@CFDICanceladoFecha", System.Data.SqlDbType.DateTime);
                ComandoAC.Parameters["@CFDICanceladoFecha"].Value = CFDICanceladoFecha;
                ComandoAC.Parameters.Add("@Serie", System.Data.SqlDbType.VarChar).Value = Serie ?? "";
                ComandoAC.Parameters.Add("@NumFac", System.Data.SqlDbType.VarChar).Value = Factura ?? "";
                ComandoAC.ExecuteNonQuery();
            }
            catch (Exception Exp)
            {
                // The message joins series and number with no separator and then appends the
                // exception text directly.
                Error = "Error. Error al actualizar la Factura:" + Serie + Factura;
                Error = Error + Exp.Message;
                return;
            }
        }

        /// <summary>
        /// Loads the UUID of the invoice given by Serie and Factura into UUIDRelacionado. It is
        /// reset to "" first, so a missing invoice or a failure leaves it empty rather than holding
        /// an earlier value.
        /// </summary>
        public void LeeRelacionesFactura(string Serie, string Factura, SqlConnection Coneccion, SqlConnection Coneccion1)
        {
            try
            {
                UUIDRelacionado = "";

                SqlDataReader Row = null;

                SqlCommand Comando = new SqlCommand("Select * From SAVFactC  Where Serie = @Serie   And NumFac = @NumFac", Coneccion);
                Comando.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                Comando.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura ?? "";
                Row = Comando.ExecuteReader();

                if (Row.HasRows)
                {
                    Row.Read();
                    UUIDRelacionado = Row["UUID"].ToString();
                }
                Row.Close();
            }
            catch (Exception Exp)
            {
                Error = "Error." + Exp.Message;
            }
        }
    }
}
