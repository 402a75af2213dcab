/*
 * Builds the line items and tax summaries of a CFDI invoice from the SAVFactD rows that share one
 * Serie and NumFac. LeeConceptos reads those rows once and turns each into a ComprobanteConcepto
 * with its IEPS, IVA and withholding entries, adding to running totals and per-rate subtotals kept
 * in public fields. LeeImpuestos then takes those subtotals back as arguments and produces the
 * document-level transfer taxes. LeeImpuestosRet and LeeTasaMillar query the table again for
 * withholding sums and the per-thousand rate. ReemplazaDescripcion rebuilds each line's
 * description the same way LeeConceptos does and passes it, with an XML file path, to
 * Globales.ReemplazaCaracter. Each method catches its own exceptions and reports through the
 * ErrorC, ErrorI, ErrorR and ErrorInfo strings instead of throwing.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Collections.Generic;
using Scisa.eFact.SDK3.CFDI;

namespace ZalreDex.dbSAV
{
    /// <summary>
    /// Running totals and subtotals live in instance fields, and LeeConceptos adds to them without
    /// resetting them first. A second LeeConceptos call on the same instance therefore adds onto
    /// the sums already there.
    /// </summary>
    class SAVFactD
    {
        /// <summary>
        /// Cleared at the start of LeeConceptos. After the call it is empty on success. It starts
        /// with "Error." when the invoice has no rows or an exception was caught.
        /// </summary>
        public string ErrorC = "";
        /// <summary>
        /// Written by both LeeImpuestos and LeeImpuestosRet. Only LeeImpuestos clears it first, so
        /// after LeeImpuestosRet a message may still come from the earlier call.
        /// </summary>
        public string ErrorI = "";
        /// <summary>
        /// Gathers per-product pedimento lookup failures as " - product - message" pieces, from
        /// both LeeConceptos and ReemplazaDescripcion. It is appended to and never cleared in this
        /// class.
        /// </summary>
        public string ErrorInfo = "";
        /// <summary>
        /// Result string of ReemplazaDescripcion: empty on success, "Error..." when no rows are
        /// found or an exception is caught.
        /// </summary>
        public string ErrorR = "";
        /// <summary>
        /// Holds the model code looked up for the current line in LeeConceptos. It is reset to
        /// empty for every line, so after the loop it holds the last line's value.
        /// </summary>
        public string Modelo = "";
        /// <summary>
        /// Only read when LeeConceptos builds its exception message, where its text is embedded
        /// before the exception message.
        /// </summary>
        public string ErrorLog = "";
        /// <summary>
        /// Keeps the query text last built by LeeTasaMillar.
        /// </summary>
        public string Sql = "";
        /// <summary>
        /// Set by LeeTasaMillar to the per-thousand rate rounded to 2 decimals, or 0 when no row
        /// has one or the query fails.
        /// </summary>
        public decimal TasaMillar = 0.00M;

        /// <summary>
        /// TotalSubtotal and TotalImporteConceptos both add each line's Importe unrounded at 4
        /// decimals. When IEPS is not broken out, Importe already includes the IEPS amount.
        /// </summary>
        public decimal TotalSubtotal;
        /// <summary>
        /// Sum of each line's Descuento at 4 decimals.
        /// </summary>
        public decimal TotalDescuento;
        public decimal TotalImporteConceptos;
        /// <summary>
        /// Adds the line-level IEPS and IVA amounts as they are computed, at 4 decimals, before any
        /// 2-decimal rounding.
        /// </summary>
        public decimal TotalImporteConceptoTraslado;
        public decimal TotalImporteTraslado;
        /// <summary>
        /// Set by LeeImpuestos as the sum of its 2-decimal rounded transfer entries, IEPS and IVA
        /// together.
        /// </summary>
        public decimal TotalImpuestoTrasladado;
        /// <summary>
        /// IVAR, IEPSR, RETR and ISRR are scratch amounts for the line being processed. Each is
        /// reset before its own calculation on every row.
        /// </summary>
        public decimal IVAR;
        public decimal IEPSR;
        /// <summary>
        /// Set by LeeImpuestosRet as the sum of its rounded IVA and ISR withholding entries.
        /// </summary>
        public decimal TotalImpuestoRetencion;
        public decimal RETR;
        public decimal TotalImpuestoISR;
        public decimal ISRR;
        /// <summary>
        /// Adds the IVA amounts only of lines whose PorcIva is exactly 16. It is later passed to
        /// LeeImpuestos.
        /// </summary>
        public decimal SubTotalIva16;
        /// <summary>
        /// SubTotalIEPS01 to 05 pair by position with PorcIEPS01 to 05. Each adds the broken-out
        /// IEPS amounts of lines whose IepsPorc equals that slot's rate.
        /// </summary>
        public decimal SubTotalIEPS01;
        public decimal SubTotalIEPS02;
        public decimal SubTotalIEPS03;
        public decimal SubTotalIEPS04;
        public decimal SubTotalIEPS05;
        /// <summary>
        /// Adds the IVA amounts only of lines whose PorcIva is exactly 8.
        /// </summary>
        public decimal SubTotalIva8;
        public decimal PorcIva16;
        /// <summary>
        /// PorcIEPS01 to 05 receive the distinct positive IEPS rates of the invoice in ascending
        /// order, as read by the first query of LeeConceptos.
        /// </summary>
        public decimal PorcIEPS01;
        public decimal PorcIEPS02;
        public decimal PorcIEPS03;
        public decimal PorcIEPS04;
        public decimal PorcIEPS05;
        public decimal PorcIva8;
        /// <summary>
        /// Counts the distinct IEPS rates read and chooses which PorcIEPS slot receives each one.
        /// </summary>
        private int j = 0;
        /// <summary>
        /// Read per line with Convert.ToInt16. Values other than 0 and 1 add neither the zero-rate
        /// nor the exempt IVA entry.
        /// </summary>
        private int TipoIva = 0;  // 0. Gravable 1. Exento
        /// <summary>
        /// Pedimento text for the current line. It is reset per row and appended to the description
        /// when not empty.
        /// </summary>
        private string PedimentoD = "";
        /// <summary>
        /// Set to true when any line with TipoIva 0 has no positive IVA. It is not reset here, and
        /// LeeImpuestos takes it as an argument to add a zero-rate summary entry.
        /// </summary>
        public bool ExisteIvaCero = false;
        /// <summary>
        /// TotalIVA and TotalIEPS are reset and filled by LeeImpuestos from the rounded entries it
        /// creates.
        /// </summary>
        public decimal TotalIVA;
        public decimal TotalIEPS;

        /// <summary>
        /// TotalIvaRetencion and TotalISRRetencion are reset by LeeImpuestosRet. Each is then
        /// assigned, not added to, from its single rounded entry.
        /// </summary>
        public decimal TotalIvaRetencion;
        public decimal TotalISRRetencion;



        private EspaciosBlanco espaciosblanco = new EspaciosBlanco();
        private StrWrite Str = new StrWrite();
        private string R = Globales.R;
        /// <summary>
        /// Text form of the IVA withholding rate. It is built padded and then parsed back into the
        /// decimal TasaOCuota of the retention.
        /// </summary>
        private string PorcIvaRetencionStr = "";

        /// <summary>
        /// Returns the Modelo column of the first SAVProducto row whose Codigo matches. It returns
        /// "" when nothing matches or any exception occurs, and a null product is searched as "".
        /// The local Modelo hides the field of the same name, so the field is not touched here.
        /// </summary>
        private string LeeModeloProducto(string Producto, SqlConnection Coneccion)
        {
            string Modelo = "";

            try
            {
                SqlDataReader SqlReader = null;
                SqlCommand command = new SqlCommand("Select Modelo From SAVProducto Where Codigo = @Codigo ", Coneccion);
                command.Parameters.AddWithValue("@Codigo", Producto ?? "");

                SqlReader = command.ExecuteReader();
                if (SqlReader.HasRows)
                {
                    SqlReader.Read();
                    Modelo = SqlReader["Modelo"].ToString();
                    SqlReader.Close();
                    return Modelo;
                }

                SqlReader.Close();

                return Modelo;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the ClaveSAT column of the first SAVUnidad row whose Nombre equals the unit
        /// name. It returns "" when there is no match or the query fails, so a missing unit
        /// silently yields an empty ClaveUnidad.
        /// </summary>
        private string ObtieneClaveUnidad(string Unidad, SqlConnection Coneccion)
        {
            string ClaveUnidad = "";

            try
            {
                SqlDataReader SqlReader = null;
                SqlCommand command = new SqlCommand("Select ClaveSAT From SAVUnidad Where Nombre = @Nombre ", Coneccion);
                command.Parameters.AddWithValue("@Nombre", Unidad ?? "");

                SqlReader = command.ExecuteReader();
                if (SqlReader.HasRows)
                {
                    SqlReader.Read();
                    ClaveUnidad = SqlReader["ClaveSAT"].ToString();
                    SqlReader.Close();
                    return ClaveUnidad;
                }

                SqlReader.Close();

                return ClaveUnidad;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the CodigoSAT of the product with this Codigo from SAVProducto. It returns ""
        /// when there is no row or on any exception, which leaves ClaveProdServ empty.
        /// </summary>
        private string ObtieneClaveProdServ(string Codigo, SqlConnection Coneccion)
        {
            string CodigoSAT = "";

            try
            {
                SqlDataReader SqlReader = null;
                SqlCommand command = new SqlCommand("Select CodigoSAT From SAVProducto Where Codigo = @Codigo ", Coneccion);
                command.Parameters.AddWithValue("@Codigo", Codigo ?? "");

                SqlReader = command.ExecuteReader();
                if (SqlReader.HasRows)
                {
                    SqlReader.Read();
                    CodigoSAT = SqlReader["CodigoSAT"].ToString();
                    SqlReader.Close();
                    return CodigoSAT;
                }

                SqlReader.Close();

                return CodigoSAT;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Runs two queries on Coneccion: one for the distinct IEPS rates, then one for the line
        /// rows. Every lookup made while the second reader is open goes through Coneccion1, because
        /// a SqlConnection without multiple active result sets cannot run another command while it
        /// has an open reader. Returns the concepts built so far even on error, with ErrorC
        /// explaining the failure.
        /// </summary>
        public List<ComprobanteConcepto> LeeConceptos(string Serie, string Factura, bool CodigoModelo, int ComercialOrdenPartidas, string TipoFactura, bool IEPSDesglose, SqlConnection Coneccion, SqlConnection Coneccion1)
        {
            ComprobanteConcepto Conceptos = new ComprobanteConcepto();
            SAVFactDPedimento savfactdped = new SAVFactDPedimento();
            List<ComprobanteConcepto> ListConceptos = new List<ComprobanteConcepto>();

            SqlDataReader SqlReader = null;
            try
            {
                ErrorC = "";
                // 0 orders by product and size, and 1 puts the Orden column first. Any other value
                // sorts by the first select column, the rounded Importe.
                string OrdenPartidas = "Order by 1";
                if (ComercialOrdenPartidas == 0)
                {
                    OrdenPartidas = "Order by Serie,NumFac,Producto,Talla";
                }
                else if (ComercialOrdenPartidas == 1)
                {
                    OrdenPartidas = "Order by Serie,NumFac,Orden,Producto,Talla";
                }

                // Distinct positive IEPS rates, ascending, so PorcIEPS01 gets the lowest rate. For
                // example, rates 3, 8 and 8 give PorcIEPS01 = 3 and PorcIEPS02 = 8.
                SqlCommand command = new SqlCommand("Select distinct IepsPorc " +
                                                    " From SAVFactD " +
                                                    " Where Serie = @Serie " +
                                                    "   And NumFac = @Factura " +
                                                    "   And IepsPorc > 0 " +
                                                    " Order By 1", Coneccion);
                command.Parameters.AddWithValue("@Serie", Serie ?? "");
                command.Parameters.AddWithValue("@Factura", Factura ?? "");
                SqlReader = command.ExecuteReader();
                if (SqlReader.HasRows)
                {
                    while (SqlReader.Read())
                    {
                        // Only the first five distinct rates are stored. The loop stops after the
                        // count passes 5, so a sixth rate gets no slot and its lines add to no
                        // IEPS subtotal.
                        j++;
                        switch (j)
                        {
                            case 1:
                                PorcIEPS01 = (decimal)SqlReader["IepsPorc"];
                                break;
                            case 2:
                                PorcIEPS02 = (decimal)SqlReader["IepsPorc"];
                                break;
                            case 3:
                                PorcIEPS03 = (decimal)SqlReader["IepsPorc"];
                                break;
                            case 4:
                                PorcIEPS04 = (decimal)SqlReader["IepsPorc"];
                                break;
                            case 5:
                                PorcIEPS05 = (decimal)SqlReader["IepsPorc"];
                                break;
                        }
                        if (j > 5) break;
                    }
                }
                SqlReader.Close();
                SqlReader = null;

                // IVA multiplies the discounted amount by (1 + IepsPorc/100) so IEPS is part of
                // the IVA base. It is used only to decide on the tax container and the zero/exempt
                // entries, while the amounts written come from the C# calculations below. The
                // trailing * brings every table column, such as Cantidad, Precio and the rate
                // columns, into the reader.
                SqlCommand command1 = new SqlCommand("Select Round(Cantidad * Precio,2) As Importe," +
                                                     "       Servicio, ((Cantidad*Precio*(1-PorcDesc/100)*(1-PorcDesc2/100)*(1+IepsPorc/100)*(PorcIva/100))) AS IVA," +
                                                     "       Round(((Cantidad*Precio*(1-PorcDesc/100)*(1-PorcDesc2/100)*(1+IepsPorc/100)*(PorcIva/100))),4) AS IVA2," +
                                                     "       ((Cantidad*Precio*(1-PorcDesc/100)*(1-PorcDesc2/100)*(IepsPorc/100))) As IEPS, " +
                                                     "       ((Cantidad*Precio*(1-PorcDesc/100)*(1-PorcDesc2/100)*(PorcIvaRetencion/100))) AS IvaRetencion," +
                                                     "       ((Cantidad*Precio*(1-PorcDesc/100)*(1-PorcDesc2/100)*(PorcISRRetencion/100))) AS ISR, * " +
                                                     " From SAVFactD " +
                                                     " Where Serie = @Serie " +
                                                     "   And NumFac = @Factura " + OrdenPartidas, Coneccion);
                command1.Parameters.AddWithValue("@Serie", Serie ?? "");
                command1.Parameters.AddWithValue("@Factura", Factura ?? "");

                SqlReader = command1.ExecuteReader();
                if (SqlReader.HasRows)
                {
                    while (SqlReader.Read())
                    {
                        // Skips service rows whose rounded Cantidad*Precio is zero. Product rows
                        // are always kept, even when their amount is zero.
                        if (!(bool)SqlReader["Servicio"] || ((decimal)SqlReader["Importe"] != 0))
                        {
                            Conceptos = new ComprobanteConcepto();
                            // Quantity and unit price are kept at 4 decimals with midpoint values
                            // rounded away from zero.
                            Conceptos.Cantidad = Math.Round((decimal)SqlReader["Cantidad"], 4, MidpointRounding.AwayFromZero);
                            Conceptos.Unidad = espaciosblanco.QuitaEspaciosBlanco(SqlReader["Unidad"].ToString());
                            // NoIdentificacion stays unset for a blank product. When CodigoModelo
                            // is on and the product has a non-empty Modelo, the model code
                            // replaces the product code.
                            if (espaciosblanco.QuitaEspaciosBlanco(SqlReader["Producto"].ToString()) != "") Conceptos.NoIdentificacion = espaciosblanco.QuitaEspaciosBlanco(SqlReader["Producto"].ToString());
                            Modelo = "";
                            if (CodigoModelo)
                            {
                                Modelo = LeeModeloProducto(Conceptos.NoIdentificacion, Coneccion1);
                                if (Modelo != "") Conceptos.NoIdentificacion = Modelo;
                            }
                            // The name and comment are joined by a newline. When the file named by
                            // Globales.ArchivoDescripcion exists, the comment alone is used, even
                            // if it is empty.
                            if (SqlReader["Comentario"].ToString() != "")
                            {
                                Conceptos.Descripcion = SqlReader["Nombre"].ToString() + "\n" + SqlReader["Comentario"].ToString();
                            }
                            else
                            {
                                Conceptos.Descripcion = SqlReader["Nombre"].ToString();
                            }
                            if (ExisteDescripcion())
                            {
                                Conceptos.Descripcion = SqlReader["Comentario"].ToString();
                            }
                            PedimentoD = "";
                            // For rows flagged Pedimento, the pedimento number is appended to the
                            // description. A lookup error is logged to ErrorInfo and the line is
                            // still emitted without it.
                            if ((bool)SqlReader["Pedimento"])
                            {
                                savfactdped.LeePedimentoD(Serie, Factura, SqlReader["Producto"].ToString(), Coneccion1);
                                if (savfactdped.Error == "") PedimentoD = savfactdped.PedimentoD;
                                else ErrorInfo = ErrorInfo + " - " + SqlReader["Producto"] + " - " + savfactdped.Error;
                            }
                            if (PedimentoD != "") Conceptos.Descripcion = Conceptos.Descripcion + " PEDIMENTO: " + PedimentoD;
                            // Cleaned only after the pedimento text is appended, so the whole
                            // description goes through QuitaEspaciosBlanco once.
                            Conceptos.Descripcion = espaciosblanco.QuitaEspaciosBlanco(Conceptos.Descripcion);
                            Conceptos.ValorUnitario = Math.Round((decimal)SqlReader["Precio"], 4, MidpointRounding.AwayFromZero);
                            // Importe is Cantidad*Precio before discounts, rounded to 4 decimals.
                            // The 2-decimal Importe from SQL is used only by the filter above.
                            Conceptos.Importe = Math.Round((decimal)SqlReader["Cantidad"] * (decimal)SqlReader["Precio"], 4, MidpointRounding.AwayFromZero);

                            // Discount is the gross amount minus the amount after both cascading
                            // discounts. For example, Cantidad 2, Precio 50, PorcDesc 10 and
                            // PorcDesc2 0 give 100 - 100*0.9*1 = 10.
                            Conceptos.Descuento = Math.Round(((decimal)SqlReader["Cantidad"] * (decimal)SqlReader["Precio"]) -
                                     ((decimal)SqlReader["Cantidad"] * (decimal)SqlReader["Precio"] * (1 - (decimal)SqlReader["PorcDesc"] / 100) * (1 - (decimal)SqlReader["PorcDesc2"] / 100)), 4, MidpointRounding.AwayFromZero);

                            // The discount is marked as present only when it is positive, so a
                            // zero discount is left out of the concept.
                            if (Conceptos.Descuento > 0)
                            {
                                Conceptos.DescuentoSpecified = true;
                            }

                            // The SAT unit and product keys come from lookups on Coneccion1 and
                            // are empty when they are not found.
                            Conceptos.ClaveUnidad = espaciosblanco.QuitaEspaciosBlanco(ObtieneClaveUnidad(Conceptos.Unidad, Coneccion1));
                            Conceptos.ClaveProdServ = espaciosblanco.QuitaEspaciosBlanco(ObtieneClaveProdServ(espaciosblanco.QuitaEspaciosBlanco(SqlReader["Producto"].ToString()), Coneccion1));

                            TotalImporteConceptos = TotalImporteConceptos + Conceptos.Importe;
                            TotalSubtotal = TotalSubtotal + Conceptos.Importe;
                            TotalDescuento = TotalDescuento + Conceptos.Descuento;

                            // The per-rate logic below reads the rates from the row. IEPS is taken
                            // from the amount after discount, and IVA and the withholdings from
                            // the amount after discount plus any broken-out IEPS.
                            TipoIva = Convert.ToInt16(SqlReader["TipoIva"]);

                            // Creates the tax container only when some transfer entry can follow.
                            // The IEPS, IVA and retention branches below add to
                            // Conceptos.Impuestos and rely on it having been created here.
                            if (((decimal)SqlReader["IVA"] > 0) || ((decimal)SqlReader["IEPS"] > 0 && IEPSDesglose) || ((decimal)SqlReader["IVA"] == 0 && TipoIva == 0) || TipoIva == 1)
                            {
                                Conceptos.Impuestos = new ComprobanteConceptoImpuestos();
                                Conceptos.Impuestos.Traslados = new List<ComprobanteConceptoImpuestosTraslado>();
                            }

                            // IEPSR stays at 0 unless IEPS is broken out, so it adds to the IVA
                            // and withholding bases only in that case.
                            IEPSR = 0.00M;
                            // Broken-out IEPS is its own transfer entry with code "003". For
                            // example, Importe 100, Descuento 10 and IepsPorc 8 give IEPSR =
                            // 90*0.08 = 7.2 and TasaOCuota "0.080000". The Base is recovered by
                            // dividing the amount by the rate: 7.2 / 0.08 = 90.
                            if ((Math.Round((decimal)SqlReader["IepsPorc"], 2)) > 0 && IEPSDesglose)
                            {
                                IEPSR = Math.Round((Conceptos.Importe - Conceptos.Descuento) * ((decimal)SqlReader["IepsPorc"] / 100), 4, MidpointRounding.AwayFromZero);
                                TotalImporteConceptoTraslado = TotalImporteConceptoTraslado + IEPSR;

                                Conceptos.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado()
                                {
                                    Base = Math.Round(IEPSR / ((decimal)SqlReader["IepsPorc"] / 100), 4, MidpointRounding.AwayFromZero),
                                    Impuesto = "003",
                                    TipoFactor = "Tasa",
                                    TasaOCuota = ((Math.Round((decimal)SqlReader["IepsPorc"], 2, MidpointRounding.AwayFromZero) / 100).ToString()).Replace(",", ".").PadRight(8, '0'),
                                    Importe = IEPSR,
                                    ImporteSpecified = true
                                });

                                // Adds the amount to the first slot whose rate equals this line's
                                // rate exactly. A rate that matches no slot adds nothing to any
                                // subtotal.
                                if ((decimal)SqlReader["IepsPorc"] == PorcIEPS01)
                                {
                                    SubTotalIEPS01 = SubTotalIEPS01 + IEPSR;
                                }
                                else if ((decimal)SqlReader["IepsPorc"] == PorcIEPS02)
                                {
                                    SubTotalIEPS02 = SubTotalIEPS02 + IEPSR;
                                }
                                else if ((decimal)SqlReader["IepsPorc"] == PorcIEPS03)
                                {
                                    SubTotalIEPS03 = SubTotalIEPS03 + IEPSR;
                                }
                                else if ((decimal)SqlReader["IepsPorc"] == PorcIEPS04)
                                {
                                    SubTotalIEPS04 = SubTotalIEPS04 + IEPSR;
                                }
                                else if ((decimal)SqlReader["IepsPorc"] == PorcIEPS05)
                                {
                                    SubTotalIEPS05 = SubTotalIEPS05 + IEPSR;
                                }
                            }
                            else if ((Math.Round((decimal)SqlReader["IepsPorc"], 2)) > 0)
                            {
                                // When IEPS is not broken out, it is folded into the line. With
                                // the numbers above, Importe goes from 100 to 107.2 and
                                // ValorUnitario from 50 to 50 + 7.2/2 = 53.6. Both running totals
                                // swap the old Importe for the new one.
                                IEPSR = Math.Round((Conceptos.Importe - Conceptos.Descuento) * ((decimal)SqlReader["IepsPorc"] / 100), 4, MidpointRounding.AwayFromZero);
                                if (!IEPSDesglose)
                                {
                                    TotalImporteConceptos = TotalImporteConceptos - Conceptos.Importe;
                                    TotalSubtotal = TotalSubtotal - Conceptos.Importe;
                                    Conceptos.Importe = Conceptos.Importe + IEPSR;
                                    // A zero quantity adds nothing to the unit price, which avoids
                                    // division by zero.
                                    Conceptos.ValorUnitario = Conceptos.ValorUnitario + (Conceptos.Cantidad != 0 ? Math.Round(IEPSR / Conceptos.Cantidad, 4, MidpointRounding.AwayFromZero) : 0);
                                    TotalImporteConceptos = TotalImporteConceptos + Conceptos.Importe;
                                    TotalSubtotal = TotalSubtotal + Conceptos.Importe;
                                }
                                // Reset because the IEPS is now inside Importe. Adding IEPSR again
                                // would count it twice in the IVA and withholding bases.
                                IEPSR = 0.00M;
                            }

                            IVAR = 0.00M;
                            // IVA with code "002" is taken on Importe - Descuento + IEPSR. With
                            // the broken-out example, (100 - 10 + 7.2) * 0.16 = 15.552. In the
                            // folded case, (107.2 - 10 + 0) * 0.16 gives the same 15.552.
                            if ((Math.Round((decimal)SqlReader["PorcIva"], 2)) > 0)
                            {
                                if ((Math.Round((decimal)SqlReader["PorcIvaRetencion"], 2)) > 0)
                                {
                                    IVAR = Math.Round((Conceptos.Importe - Conceptos.Descuento + IEPSR) * ((decimal)SqlReader["PorcIva"] / 100), 4, MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    IVAR = Math.Round((Conceptos.Importe - Conceptos.Descuento + IEPSR) * ((decimal)SqlReader["PorcIva"] / 100), 4, MidpointRounding.AwayFromZero);
                                }

                                // The line IVA goes into the transfer total unrounded beyond 4
                                // decimals. Only LeeImpuestos rounds the summary to 2.
                                TotalImporteConceptoTraslado = TotalImporteConceptoTraslado + IVAR;

                                Conceptos.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado()
                                {
                                    Base = Math.Round(IVAR / ((decimal)SqlReader["PorcIva"] / 100), 4, MidpointRounding.AwayFromZero),
                                    Impuesto = "002",
                                    TipoFactor = "Tasa",
                                    TasaOCuota = ((Math.Round((decimal)SqlReader["PorcIva"], 2, MidpointRounding.AwayFromZero) / 100).ToString()).Replace(",", ".").PadRight(8, '0'),
                                    Importe = IVAR,
                                    ImporteSpecified = true
                                });

                                // Only rates of exactly 16 or 8 add to a summary subtotal. Lines
                                // with any other positive IVA rate get a line entry but nothing in
                                // LeeImpuestos.
                                if ((decimal)SqlReader["PorcIva"] == 16)
                                {
                                    SubTotalIva16 = SubTotalIva16 + IVAR;
                                }
                                if ((decimal)SqlReader["PorcIva"] == 8)
                                {
                                    SubTotalIva8 = SubTotalIva8 + IVAR;
                                }
                            }

                            // The retention list is created once when either withholding applies,
                            // so both entries share it.
                            if ((Math.Round((decimal)SqlReader["PorcIvaRetencion"], 2)) > 0 || (Math.Round((decimal)SqlReader["PorcISRRetencion"], 2)) > 0)
                            {
                                Conceptos.Impuestos.Retenciones = new List<ComprobanteConceptoImpuestosRetencion>();
                            }

                            RETR = 0;
                            // IVA withholding uses the same base as IVA. For example, a base of 90
                            // at 10.6667 gives 9.6000, and the Base is recovered as 9.6 /
                            // 0.106667.
                            if ((Math.Round((decimal)SqlReader["PorcIvaRetencion"], 2)) > 0)
                            {
                                RETR = Math.Round((Conceptos.Importe - Conceptos.Descuento + IEPSR) * ((decimal)SqlReader["PorcIvaRetencion"] / 100), 4, MidpointRounding.AwayFromZero);

                                // The rate is rounded to 4 decimals before dividing by 100 and
                                // padded to 8 characters, e.g. 10.6667 becomes "0.106667". The
                                // comma replacement keeps the text parseable by the
                                // invariant-culture Decimal.Parse under cultures that use a
                                // decimal comma.
                                PorcIvaRetencionStr = ((Math.Round((decimal)SqlReader["PorcIvaRetencion"], 4, MidpointRounding.AwayFromZero) / 100).ToString()).Replace(",", ".").PadRight(8, '0');

                                Conceptos.Impuestos.Retenciones.Add(new ComprobanteConceptoImpuestosRetencion()
                                {
                                    Base = Math.Round(RETR / ((decimal)SqlReader["PorcIvaRetencion"] / 100), 4, MidpointRounding.AwayFromZero),
                                    Impuesto = "002",
                                    TipoFactor = "Tasa",
                                    TasaOCuota = Decimal.Parse(PorcIvaRetencionStr, System.Globalization.CultureInfo.InvariantCulture),
                                    Importe = RETR
                                });
                            }

                            ISRR = 0;
                            // ISR withholding uses code "001". Its rate is rounded to 2 decimals
                            // and stored as a plain decimal, e.g. 10 becomes 0.10.
                            if ((Math.Round((decimal)SqlReader["PorcISRRetencion"], 2)) > 0)
                            {
                                ISRR = Math.Round((Conceptos.Importe - Conceptos.Descuento + IEPSR) * ((decimal)SqlReader["PorcISRRetencion"] / 100), 4, MidpointRounding.AwayFromZero);

                                Conceptos.Impuestos.Retenciones.Add(new ComprobanteConceptoImpuestosRetencion()
                                {
                                    Base = Math.Round(ISRR / ((decimal)SqlReader["PorcISRRetencion"] / 100), 4, MidpointRounding.AwayFromZero),
                                    Impuesto = "001",
                                    TipoFactor = "Tasa",
                                    TasaOCuota = ((Math.Round((decimal)SqlReader["PorcISRRetencion"], 2, MidpointRounding.AwayFromZero) / 100)),
                                    Importe = ISRR
                                });
                            }


                            //Agregue este if para saber si existe un concepto que no tiene iva
                            if ((decimal)SqlReader["IVA"] <= 0)
                            {
                                // A taxable line with no positive IVA gets an explicit 0% IVA
                                // entry on its full base and sets ExisteIvaCero, so LeeImpuestos
                                // adds a matching zero-rate summary line.
                                if (TipoIva == 0)
                                {
                                    this.ExisteIvaCero = true;

                                    Conceptos.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado()
                                    {
                                        Base = Math.Round(Conceptos.Importe - Conceptos.Descuento + IEPSR, 4, MidpointRounding.AwayFromZero),
                                        Impuesto = "002",
                                        TipoFactor = "Tasa",
                                        TasaOCuota = "0.000000",
                                        Importe = 0,
                                        ImporteSpecified = true
                                    });
                                }
                                // An exempt line gets an IVA entry of type "Exento" with its base
                                // and no amount or rate, and does not set ExisteIvaCero.
                                if (TipoIva == 1)
                                {
                                    Conceptos.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado()
                                    {
                                        Base = Math.Round(Conceptos.Importe - Conceptos.Descuento + IEPSR, 4, MidpointRounding.AwayFromZero),
                                        Impuesto = "002",
                                        TipoFactor = "Exento",
                                        ImporteSpecified = false
                                    });
                                }
                            }
                            // Lease invoices carry the OrdCompra column as the property account
                            // number of every line.
                            if (TipoFactura == "ARRENDAMIENTO")
                            {
                                ComprobanteConceptoCuentaPredial Predial = new ComprobanteConceptoCuentaPredial() { Numero = SqlReader["OrdCompra"].ToString() };
                                Conceptos.CuentaPredial = Predial;
                            }

                            // Added only after every tax entry is in place, so a line whose
                            // processing throws is not in the returned list.
                            ListConceptos.Add(Conceptos);
                        }
                    }
                }
                else
                {
                    // With no rows at all, an empty list is returned together with this message.
                    ErrorC = "Error.Datos de la Factura SAVFactD-Conceptos vacios";
                }
                SqlReader.Close();

                return ListConceptos;

            }
            catch (Exception ex)
            {
                // Closes the reader so the connection can be reused, then returns the lines built
                // before the failure.
                if (SqlReader != null) SqlReader.Close();
                ErrorC = "Error.ErrorLog:" + ErrorLog + ",E:" + ex.Message;
                return ListConceptos;
            }
        }

        /// <summary>
        /// Turns the subtotals gathered by LeeConceptos, passed in as arguments that hide the
        /// same-named fields, into document-level transfer entries. They come in a fixed order:
        /// IEPS slots 1 to 5, IVA 16, IVA 8, then zero rate. Each amount is rounded to 2 decimals,
        /// and subtotals of zero or less produce no entry. The Serie, Factura and Coneccion
        /// parameters are not used by the shown body.
        /// </summary>
        public List<ComprobanteImpuestosTraslado> LeeImpuestos(string Serie, string Factura, decimal PorcIEPS01, decimal PorcIEPS02, decimal PorcIEPS03, decimal PorcIEPS04, decimal PorcIEPS05, decimal SubTotalIva16, decimal SubTotalIEPS01, decimal SubTotalIEPS02, decimal SubTotalIEPS03, decimal SubTotalIEPS04, decimal SubTotalIEPS05, bool ExisteIvaCero, decimal SubTotalIva8, SqlConnection Coneccion)
        {
            ComprobanteImpuestosTraslado Impuestos = new ComprobanteImpuestosTraslado();
            List<ComprobanteImpuestosTraslado> ListImpuestos = new List<ComprobanteImpuestosTraslado>();
            // Reset on every call so the totals describe only the entries returned now.
            TotalImpuestoTrasladado = 0;
            TotalIVA = 0;
            TotalIEPS = 0;

            try
            {
                ErrorI = "";

                if (SubTotalIEPS01 > 0)
                {
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = Math.Round(SubTotalIEPS01, 2, MidpointRounding.AwayFromZero);
                    Impuestos.Impuesto = "003";
                    // For example, a slot rate of 8 gives 0.08, which is padded to "0.080000". The
                    // comma replacement keeps a dot separator under cultures with a decimal comma.
                    Impuestos.TasaOCuota = (PorcIEPS01 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Impuestos.TipoFactor = "Tasa";

                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Impuestos.Importe;
                    TotalIEPS = TotalIEPS + Impuestos.Importe;

                    ListImpuestos.Add(Impuestos);
                }

                if (SubTotalIEPS02 > 0)
                {
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = Math.Round(SubTotalIEPS02, 2, MidpointRounding.AwayFromZero);
                    Impuestos.Impuesto = "003";
                    Impuestos.TasaOCuota = (PorcIEPS02 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Impuestos.TipoFactor = "Tasa";

                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Impuestos.Importe;
                    TotalIEPS = TotalIEPS + Impuestos.Importe;

                    ListImpuestos.Add(Impuestos);
                }

                if (SubTotalIEPS03 > 0)
                {
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = Math.Round(SubTotalIEPS03, 2, MidpointRounding.AwayFromZero);
                    Impuestos.Impuesto = "003";
                    Impuestos.TasaOCuota = (PorcIEPS03 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Impuestos.TipoFactor = "Tasa";

                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Impuestos.Importe;
                    TotalIEPS = TotalIEPS + Impuestos.Importe;

                    ListImpuestos.Add(Impuestos);
                }

                if (SubTotalIEPS04 > 0)
                {
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = Math.Round(SubTotalIEPS04, 2, MidpointRounding.AwayFromZero);
                    Impuestos.Impuesto = "003";
                    Impuestos.TasaOCuota = (PorcIEPS04 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Impuestos.TipoFactor = "Tasa";

                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Impuestos.Importe;
                    TotalIEPS = TotalIEPS + Impuestos.Importe;

                    ListImpuestos.Add(Impuestos);
                }

                if (SubTotalIEPS05 > 0)
                {
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = Math.Round(SubTotalIEPS05, 2, MidpointRounding.AwayFromZero);
                    Impuestos.Impuesto = "003";
                    Impuestos.TasaOCuota = (PorcIEPS05 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Impuestos.TipoFactor = "Tasa";

                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Impuestos.Importe;
                    TotalIEPS = TotalIEPS + Impuestos.Importe;

                    ListImpuestos.Add(Impuestos);
                }

                // The IVA 16 rate text is fixed, (decimal)16/100 giving "0.160000", rather than
                // taken from a row.
                if (SubTotalIva16 > 0)
                {
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = Math.Round(SubTotalIva16, 2, MidpointRounding.AwayFromZero);
                    Impuestos.Impuesto = "002";
                    Impuestos.TasaOCuota = ((decimal)16 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Impuestos.TipoFactor = "Tasa";

                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Impuestos.Importe;
                    TotalIVA = TotalIVA + Impuestos.Importe;

                    ListImpuestos.Add(Impuestos);
                }

                if (SubTotalIva8 > 0)
                {
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = Math.Round(SubTotalIva8, 2, MidpointRounding.AwayFromZero);
                    Impuestos.Impuesto = "002";
                    Impuestos.TasaOCuota = ((decimal)8 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Impuestos.TipoFactor = "Tasa";

                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Impuestos.Importe;
                    TotalIVA = TotalIVA + Impuestos.Importe;

                    ListImpuestos.Add(Impuestos);
                }

                // The zero-rate entry adds 0 to both totals. It is present only so the summary
                // matches lines that carry a 0% IVA entry.
                if (ExisteIvaCero)
                {
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = 0;
                    Impuestos.Impuesto = "002";
                    Impuestos.TasaOCuota = "0.000000";
                    Impuestos.TipoFactor = "Tasa";

                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Impuestos.Importe;
                    TotalIVA = TotalIVA + Impuestos.Importe;

                    ListImpuestos.Add(Impuestos);
                }

                return ListImpuestos;

            }
            catch (Exception ex)
            {
                // The list returned holds the entries added before the failure.
                ErrorI = "Error." + ex.Message;
                return ListImpuestos;
            }
        }

        /// <summary>
        /// Sums the IVA and ISR withholdings over all rows of the invoice in SQL. It returns up to
        /// two summary entries with codes "002" and "001", each rounded to 2 decimals, and no entry
        /// for a sum of zero or less.
        /// </summary>
        public List<ComprobanteImpuestosRetencion> LeeImpuestosRet(string Serie, string Factura, SqlConnection Coneccion)
        {
            ComprobanteImpuestosRetencion Impuestos = new ComprobanteImpuestosRetencion();
            List<ComprobanteImpuestosRetencion> ListImpuestos = new List<ComprobanteImpuestosRetencion>();

            TotalImpuestoRetencion = 0;
            TotalIvaRetencion = 0;
            TotalISRRetencion = 0;

            try
            {
                SqlDataReader SqlReader = null;
                // Unlike LeeConceptos, both sums here apply (1 + IepsPorc/100) whether or not IEPS
                // is broken out. Lines with folded IEPS therefore match, but broken-out lines get
                // the same base as their line entries only because IEPSR was added there.
                SqlCommand command = new SqlCommand("Select SUM(((Cantidad*Precio*(1-PorcDesc/100)*(1-PorcDesc2/100)*(1+IepsPorc/100)*(PorcIvaRetencion/100)))) As IvaRetencion, SUM(((Cantidad*Precio*(1-PorcDesc/100)*(1-PorcDesc2/100)*(1+IepsPorc/100)*(PorcISRRetencion/100)))) As ISRRetencion" + 
                                                    " From SAVFactD " +
                                                    " Where Serie = @Serie " +
                                                    "  And NumFac = @Factura ", Coneccion);
                command.Parameters.AddWithValue("@Serie", Serie ?? "");
                command.Parameters.AddWithValue("@Factura", Factura ?? "");
                SqlReader = command.ExecuteReader();
                // An aggregate without GROUP BY always returns one row. When the invoice has no
                // rows the sums are DBNull, the decimal cast throws, and the catch puts the
                // message in ErrorI.
                if (SqlReader.HasRows)
                {
                    SqlReader.Read();
                    if ((decimal)SqlReader["IvaRetencion"] > 0)
                    {
                        Impuestos = new ComprobanteImpuestosRetencion();
                        Impuestos.Importe = Math.Round((decimal)SqlReader["IvaRetencion"], 2, MidpointRounding.AwayFromZero);
                        Impuestos.Impuesto = "002";

                        TotalImpuestoRetencion = TotalImpuestoRetencion + Impuestos.Importe;

                        ListImpuestos.Add(Impuestos);

                        // Assigned rather than added: there is at most one IVA withholding entry.
                        TotalIvaRetencion = Impuestos.Importe;
                    }

                    if ((decimal)SqlReader["ISRRetencion"] > 0)
                    {
                        Impuestos = new ComprobanteImpuestosRetencion();
                        Impuestos.Importe = Math.Round((decimal)SqlReader["ISRRetencion"], 2, MidpointRounding.AwayFromZero);
                        Impuestos.Impuesto = "001";

                        TotalImpuestoRetencion = TotalImpuestoRetencion + Impuestos.Importe;

                        ListImpuestos.Add(Impuestos);

                        TotalISRRetencion = Impuestos.Importe;
                    }
                }
                SqlReader.Close();

                return ListImpuestos;

            }
            catch (Exception ex)
            {
                ErrorI = "Error." + ex.Message;
                return ListImpuestos;
            }
        }

        /// <summary>
        /// True when the file named by Globales.ArchivoDescripcion exists. It is checked once per
        /// line, and while the file exists, descriptions use only the Comentario column.
        /// </summary>
        private bool ExisteDescripcion()
        {
            if (File.Exists(Globales.ArchivoDescripcion))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the invoice rows again and builds each description with the same rules as
        /// LeeConceptos: name/comment, override file and pedimento suffix. For each row it calls
        /// Globales.ReemplazaCaracter with the ArchivoXml path. Sets ErrorR on no rows or an
        /// exception.
        /// </summary>
        public void ReemplazaDescripcion(string Serie, string Factura, string ArchivoXml, SqlConnection Coneccion, SqlConnection Coneccion1)
        {
            try
            {
                ErrorR = "";

                string Descripcion = "";
                string DescripcionR = "";
                SAVFactDPedimento savfactdped = new SAVFactDPedimento();
                Globales Glo = new Globales();

                SqlDataReader SqlReader = null;
                SqlCommand command = new SqlCommand("Select * " +
                                                    " From SAVFactD " +
                                                    " Where Serie = @Serie " +
                                                    "   And NumFac = @Factura", Coneccion);
                command.Parameters.AddWithValue("@Serie", Serie ?? "");
                command.Parameters.AddWithValue("@Factura", Factura ?? "");
                SqlReader = command.ExecuteReader();
                if (SqlReader.HasRows)
                {
                    while (SqlReader.Read())
                    {
                        Descripcion = "";
                        DescripcionR = "";
                        if (SqlReader["Comentario"].ToString() != "")
                        {
                            Descripcion = SqlReader["Nombre"].ToString() + "\n" + SqlReader["Comentario"].ToString();
                        }
                        else
                        {
                            Descripcion = SqlReader["Nombre"].ToString();
                        }
                        if (ExisteDescripcion())
                        {
                            Descripcion = SqlReader["Comentario"].ToString();
                        }
                        PedimentoD = "";
                        if ((bool)SqlReader["Pedimento"])
                        {
                            savfactdped.LeePedimentoD(Serie, Factura, SqlReader["Producto"].ToString(), Coneccion1);
                            if (savfactdped.Error == "") PedimentoD = savfactdped.PedimentoD;
                            else ErrorInfo = ErrorInfo + " - " + SqlReader["Producto"] + " - " + savfactdped.Error;
                        }
                        if (PedimentoD != "") Descripcion = Descripcion + " PEDIMENTO: " + PedimentoD;
                        DescripcionR = espaciosblanco.QuitaEspaciosBlanco(Descripcion);
                        // Two variants are passed. DescripcionR is cleaned by QuitaEspaciosBlanco
                        // and only quote-escaped. Descripcion is not cleaned, but is quote-escaped
                        // and has its newlines changed to "|".
                        DescripcionR = DescripcionR.Replace("\"", "&quot;");
                        Descripcion = Descripcion.Replace("\"", "&quot;");
                        Descripcion = Descripcion.Replace("\n", "|");
                        // The cleaned text goes first, then the file path, then the "|" variant.
                        Glo.ReemplazaCaracter(DescripcionR, ArchivoXml, Descripcion);
                    }
                }
                else
                {
                    ErrorR = "Error.Datos de la Factura SAVFactD-Conceptos vacios";
                }
                SqlReader.Close();
            }
            catch (Exception ex)
            {
                ErrorR = "Error. " + ex.Message;
            }

        }


        /// <summary>
        /// Returns the per-thousand rate of the invoice, rounded to 2 decimals with midpoint values
        /// away from zero, and also stores it in TasaMillar. It returns 0 when no row has a
        /// positive ImpMillar or the query fails.
        /// </summary>
        public decimal LeeTasaMillar(string Serie, string Factura, SqlConnection Coneccion)
        {
            TasaMillar = 0;

            try
            {
                Sql = "Select distinct ImpMillar " +
                       " From SAVFactD " +
                       " Where Serie = @Serie " +
                       "   And NumFac = @Factura " +
                       "   And ImpMillar > 0";

                SqlDataReader SqlReader = null;
                SqlCommand Cmd = new SqlCommand(Sql, Coneccion);
                Cmd.Parameters.AddWithValue("@Serie", Serie ?? "");
                Cmd.Parameters.AddWithValue("@Factura", Factura ?? "");
                SqlReader = Cmd.ExecuteReader();
                if (SqlReader.HasRows)
                {
                    // Only the first distinct value is read. With no ORDER BY, which one comes
                    // first among several different rates is not fixed.
                    SqlReader.Read();
                    TasaMillar = Decimal.Round((decimal)SqlReader["ImpMillar"], 2, MidpointRounding.AwayFromZero);
                }
                SqlReader.Close();

                return TasaMillar;
            }
            catch (Exception ex)
            {
                // The field was set to 0 at the top, so a failure before the read returns 0.
                return TasaMillar;
            }
        }
    }
}
