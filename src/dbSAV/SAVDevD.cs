/*
 * Builds the line items and the document-level tax summary of a CFDI credit note from the detail
 * rows of one return in SAVDevD. LeeConceptos first records up to five distinct IEPS rates. It
 * then turns each row into a ComprobanteConcepto with amounts, discount, SAT keys looked up on a
 * second connection and per-line IEPS and IVA transfers, adding each tax into the public subtotal
 * field for its rate. LeeImpuestos takes those values as arguments and emits one transfer per
 * positive subtotal. ReemplazaDescripcion passes each description to Globales together with an XML
 * file path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;                        // Libreria MS-Sql_Server
using Scisa.eFact.SDK3.CFDI;                        // eFact

namespace ZalreDex.dbSAV
{
    class SAVDevD
    {
        #region "Variables Globales"
        /// <summary>
        /// ErrorC belongs to LeeConceptos, ErrorI to LeeImpuestos and ErrorR to
        /// ReemplazaDescripcion; each holds a message starting with "Error." after a failure.
        /// </summary>
        public string ErrorC = "";
        public string ErrorI = "";
        public string ErrorR = "";
        /// <summary>
        /// Last IEPS and IVA amounts worked out for a line; the zero-IVA branch of LeeConceptos
        /// overwrites IEPSR with a two-decimal value.
        /// </summary>
        public decimal IEPSR;
        public decimal IVAR;
        /// <summary>
        /// Counts the distinct IEPS rates read in LeeConceptos and picks the PorcIEPS slot for each
        /// one; it is a field and is not reset inside that method.
        /// </summary>
        int j;
        /// <summary>
        /// TipoIva of the current row: when the row's IVA is not positive, 0 leads to a zero-rate
        /// IVA transfer and 1 to an exempt one.
        /// </summary>
        int TipoIva;
        /// <summary>
        /// Becomes true once any line gets the zero-rate IVA transfer, so LeeImpuestos can add a
        /// matching zero entry.
        /// </summary>
        public bool ExisteIvaCero;
        public string Modelo = "";
        /// <summary>
        /// Running sums over all lines read by LeeConceptos: the rounded line amounts, their
        /// discounts and the per-line tax amounts at four decimals.
        /// </summary>
        public decimal TotalSubtotal;
        public decimal TotalImporteConceptoTraslado;
        public decimal TotalDescuento;
        public decimal TotalImpuestoTrasladado;
        /// <summary>
        /// Sum of the four-decimal IVA of lines taxed at exactly 16 percent; SubTotalIva8 does the
        /// same for 8 percent.
        /// </summary>
        public decimal SubTotalIva16;
        /// <summary>
        /// SubTotalIEPS01 to 05 add up the IEPS of lines whose rate equals PorcIEPS01 to 05
        /// respectively.
        /// </summary>
        public decimal SubTotalIEPS01;
        public decimal SubTotalIEPS02;
        public decimal SubTotalIEPS03;
        public decimal SubTotalIEPS04;
        public decimal SubTotalIEPS05;
        public decimal PorcIva16;
        /// <summary>
        /// PorcIEPS01 to 05 hold the distinct IEPS rates in ascending order as read; slots with no
        /// rate stay 0.
        /// </summary>
        public decimal PorcIEPS01;
        public decimal PorcIEPS02;
        public decimal PorcIEPS03;
        public decimal PorcIEPS04;
        public decimal PorcIEPS05;
        public decimal SubTotalIva8;
        public decimal PorcIva8;
        public decimal TotalIVA;
        public decimal TotalIEPS;
        private EspaciosBlanco espaciosblanco = new EspaciosBlanco();          // Rutina para eliminar espacios en blanco incluidos enmedio de un texto
        private StrWrite Str = new StrWrite();
        private string R = Globales.R;
        #endregion
        #region "Lee Modelo Producto"
        /// <summary>
        /// Returns the Modelo of a product code, or an empty string when no row matches or the
        /// query fails; a failure is not written to any error field.
        /// </summary>
        private string LeeModeloProducto(string Producto, SqlConnection Coneccion)
        {
            String Retorno = "";
            try
            {
                SqlDataReader DtsCombo = null;
                SqlCommand CdgCombo = new SqlCommand("Select Modelo From SAVProducto Where Codigo = @Codigo ", Coneccion);
                CdgCombo.Parameters.Add("@Codigo", SqlDbType.VarChar).Value = Producto ?? "";
                DtsCombo = CdgCombo.ExecuteReader();
                if (DtsCombo.HasRows == true)
                {
                    DtsCombo.Read();
                    Retorno = DtsCombo["Modelo"].ToString();
                    DtsCombo.Close();
                    return Retorno;
                }
                // Cierro Tabla
                DtsCombo.Close();
                return Retorno;
            }
            catch (Exception)
            {
                return "";
            }
        }
        #endregion
        #region "Obtiene Clave Unidad"
        /// <summary>
        /// Maps a unit name to its ClaveSAT in SAVUnidad; returns an empty string when not found or
        /// on failure.
        /// </summary>
        private string ObtieneClaveUnidad(String Unidad, SqlConnection Coneccion)
        {
            String Retorno = "";
            try
            {
                SqlDataReader DtsCombo = null;
                SqlCommand CdgCombo = new SqlCommand("Select ClaveSAT From SAVUnidad Where Nombre = @Nombre ", Coneccion);
                CdgCombo.Parameters.Add("@Nombre", SqlDbType.VarChar).Value = Unidad ?? "";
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
            catch (Exception)
            {
                return "";
            }
        }
        #endregion
        #region "Obtiene Clave Producto Servicio"
        /// <summary>
        /// Returns the CodigoSAT of a product code from SAVProducto; empty when not found or on
        /// failure.
        /// </summary>
        private string ObtieneClaveProdServ(String Codigo, SqlConnection Coneccion)
        {
            String Retorno = "";
            try
            {
                SqlDataReader DtsCombo = null;
                SqlCommand CdgCombo = new SqlCommand("Select CodigoSAT From SAVProducto Where Codigo = @Codigo ", Coneccion);
                CdgCombo.Parameters.Add("@Codigo", SqlDbType.VarChar).Value = Codigo ?? "";
                DtsCombo = CdgCombo.ExecuteReader();
                if (DtsCombo.HasRows == true)
                {
                    DtsCombo.Read();
                    Retorno = DtsCombo["CodigoSAT"].ToString();
                    DtsCombo.Close();
                    return Retorno;
                }
                // Cierro Tabla
                DtsCombo.Close();
                return Retorno;
            }
            catch (Exception)
            {
                return "";
            }
        }
        #endregion
        #region "Lee Detalle de Devolución"
        /// <summary>
        /// Reads the detail rows of one return and returns one concept per row. When CodigoModelo
        /// is true and the product has a Modelo, that value replaces the product code in
        /// NoIdentificacion. Every catalogue lookup goes through Coneccion1 because the detail
        /// reader stays open on Coneccion for the whole loop. On an exception the list built so far
        /// is returned and ErrorC is set.
        /// </summary>
        public List<ComprobanteConcepto> LeeConceptos(string Sucursal, string Caja, string CorteD, string CorteT, string Devolucion, bool CodigoModelo, SqlConnection Coneccion, SqlConnection Coneccion1)
        {
            ComprobanteConcepto Conceptos = new ComprobanteConcepto();
            List<ComprobanteConcepto> Partidas = new List<ComprobanteConcepto>();
            // A is the unrounded gross amount Cantidad * Precio and B the unrounded discount; A -
            // B is the IEPS base.
            decimal A;
            decimal B;
            A = 0;
            B = 0;
            SqlDataReader DtsVentaD = null;
            SqlDataReader DtsVenta = null;
            try
            {
                // Obtiene Porc-IEPS
                SqlCommand CdgVentaD = new SqlCommand("Select distinct IepsPorc  "
                                                   + " From SAVDevD "
                                                   + " Where Sucursal = @Sucursal  "
                                                   + "   And Caja = @Caja  "
                                                   + "   And CorteD = @CorteD  "
                                                   + "   And CorteT = @CorteT  "
                                                   + "   And Devolucion = @Devolucion Order By 1", Coneccion);
                CdgVentaD.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                CdgVentaD.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                CdgVentaD.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                CdgVentaD.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                CdgVentaD.Parameters.Add("@Devolucion", SqlDbType.VarChar).Value = Devolucion ?? "";
                // Rates come back distinct and ascending, zero included, and fill the slots in
                // that order. Example: rates 0, 8 and 26.5 give PorcIEPS01 = 0, PorcIEPS02 = 8 and
                // PorcIEPS03 = 26.5; a zero slot never collects anything because the IEPS block
                // below needs a positive rate.
                DtsVentaD = CdgVentaD.ExecuteReader();
                if (DtsVentaD.HasRows == true)
                {
                    while (DtsVentaD.Read())
                    {
                        j++;
                        switch (j)
                        {
                            case 1:
                                PorcIEPS01 = (decimal)DtsVentaD["IepsPorc"];
                                break;
                            case 2:
                                PorcIEPS02 = (decimal)DtsVentaD["IepsPorc"];
                                break;
                            case 3:
                                PorcIEPS03 = (decimal)DtsVentaD["IepsPorc"];
                                break;
                            case 4:
                                PorcIEPS04 = (decimal)DtsVentaD["IepsPorc"];
                                break;
                            case 5:
                                PorcIEPS05 = (decimal)DtsVentaD["IepsPorc"];
                                break;
                        }
                        // After the sixth rate the loop stops; rates past the fifth get no slot,
                        // so their IEPS stays on the line but enters no subtotal.
                        if (j > 5)
                        {
                            break;
                        }
                    }
                }
                DtsVentaD.Close();
                // The query computes per-row taxes on the discounted amount, with IVA charged on
                // the amount plus IEPS. Example: Cantidad 2, Precio 50, PorcDesc 10, IepsPorc 8,
                // PorcIva 16 give a net of 90, IEPS 90 * 0.08 = 7.2 and IVA 90 * 1.08 * 0.16 =
                // 15.552.
                SqlCommand CdgVenta = new SqlCommand("Select "
                                                   + " ((Cantidad*Precio*(1-PorcDesc/100)*(1+IepsPorc/100)*(PorcIva/100))) AS IVA, "
                                                   + " ((Cantidad*Precio*(1-PorcDesc/100)*(IepsPorc/100))) As IEPS, "
                                                   + " * From SAVDevD "
                                                   + " Where Sucursal = @Sucursal "
                                                   + "  And Caja = @Caja "
                                                   + "  And CorteD = @CorteD "
                                                   + "  And CorteT = @CorteT "
                                                   + "  And Devolucion = @Devolucion", Coneccion);
                CdgVenta.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                CdgVenta.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                CdgVenta.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                CdgVenta.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                CdgVenta.Parameters.Add("@Devolucion", SqlDbType.VarChar).Value = Devolucion ?? "";
                DtsVenta = CdgVenta.ExecuteReader();
                if (DtsVenta.HasRows == true)
                {
                    while (DtsVenta.Read())
                    {
                        Conceptos = new ComprobanteConcepto();
                        // Quantity keeps four decimals, while ValorUnitario and Importe are
                        // rounded to two.
                        Conceptos.Cantidad = Math.Round((decimal)DtsVenta["Cantidad"], 4, MidpointRounding.AwayFromZero);
                        Conceptos.Unidad = espaciosblanco.QuitaEspaciosBlanco(DtsVenta["Unidad"].ToString());
                        Conceptos.NoIdentificacion = espaciosblanco.QuitaEspaciosBlanco(DtsVenta["Producto"].ToString());
                        Modelo = "";
                        if (CodigoModelo == true)
                        {
                            // Looked up with the cleaned product code; an empty result keeps the
                            // code.
                            Modelo = LeeModeloProducto(Conceptos.NoIdentificacion, Coneccion1);
                            if (Modelo != "")
                            {
                                Conceptos.NoIdentificacion = Modelo;
                            }
                        }
                        Conceptos.Descripcion = espaciosblanco.QuitaEspaciosBlanco(DtsVenta["Nombre"].ToString());
                        Conceptos.ValorUnitario = Math.Round((decimal)DtsVenta["Precio"], 2, MidpointRounding.AwayFromZero);
                        A = (decimal)DtsVenta["Cantidad"] * (decimal)DtsVenta["Precio"];
                        Conceptos.Importe = Math.Round((decimal)DtsVenta["Cantidad"] * (decimal)DtsVenta["Precio"], 2, MidpointRounding.AwayFromZero);
                        TotalSubtotal += Conceptos.Importe;
                        // B reduces to A * PorcDesc / 100: with A = 100 and PorcDesc 10, B = 100 -
                        // 90 = 10, so A - B = 90.
                        B = (decimal)DtsVenta["Cantidad"] * (decimal)DtsVenta["Precio"] - ((decimal)DtsVenta["Cantidad"] * (decimal)DtsVenta["Precio"] * (1 - (decimal)DtsVenta["PorcDesc"] / 100));
                        Conceptos.Descuento = Math.Round((decimal)DtsVenta["Cantidad"] * (decimal)DtsVenta["Precio"] - ((decimal)DtsVenta["Cantidad"] * (decimal)DtsVenta["Precio"] * (1 - (decimal)DtsVenta["PorcDesc"] / 100)), 4, MidpointRounding.AwayFromZero);
                        // Adds the four-decimal line discount; DescuentoSpecified is set only for
                        // a positive discount.
                        TotalDescuento += Conceptos.Descuento;
                        if (Conceptos.Descuento > 0)
                        {
                            Conceptos.DescuentoSpecified = true;
                        }
                        Conceptos.ClaveUnidad = espaciosblanco.QuitaEspaciosBlanco(ObtieneClaveUnidad(Conceptos.Unidad, Coneccion1));
                        // The product key is looked up with the product code from the row, even
                        // when NoIdentificacion now holds the model.
                        Conceptos.ClaveProdServ = espaciosblanco.QuitaEspaciosBlanco(ObtieneClaveProdServ(espaciosblanco.QuitaEspaciosBlanco(DtsVenta["Producto"].ToString()), Coneccion1));
                        TipoIva = Convert.ToInt16(DtsVenta["TipoIva"]);
                        // The Impuestos container is created for a positive IVA or IEPS, for a
                        // zero IVA with TipoIva 0, or for TipoIva 1; the tax blocks below add
                        // their transfers to it.
                        if ((decimal)DtsVenta["IVA"] > 0 || (decimal)DtsVenta["IEPS"] > 0 || ((decimal)DtsVenta["IVA"] == 0 & TipoIva == 0) || (TipoIva == 1))
                        {
                            Conceptos.Impuestos = new ComprobanteConceptoImpuestos();
                            Conceptos.Impuestos.Traslados = new System.Collections.Generic.List<ComprobanteConceptoImpuestosTraslado>();
                        }
                        // Impuestos IEPS
                        if (Math.Round((decimal)DtsVenta["IepsPorc"], 2) > 0)
                        {
                            // Runs only for a rate that rounds above zero. Base is A - B at four
                            // decimals, and TasaOCuota is the rate over 100 as text, with a comma
                            // turned into a point and zeros padded to eight characters: 8 becomes
                            // 0.08 and then "0.080000".
                            IEPSR = Math.Round((decimal)DtsVenta["IEPS"], 4, MidpointRounding.AwayFromZero);
                            Conceptos.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado()
                            {
                                Base = Math.Round(A - B, 4, MidpointRounding.AwayFromZero),
                                Impuesto = "003",
                                TipoFactor = "Tasa",
                                TasaOCuota = ((Math.Round(((decimal)DtsVenta["IepsPorc"]), 2, MidpointRounding.AwayFromZero) / 100).ToString()).Replace(",", ".").PadRight(8, '0'),
                                Importe = IEPSR,
                                ImporteSpecified = true
                            });
                            TotalImporteConceptoTraslado += Math.Round((decimal)DtsVenta["IEPS"], 4, MidpointRounding.AwayFromZero);
                            // The unrounded row rate is compared with each slot in turn and the
                            // first equal slot takes the amount; a rate without a slot adds to
                            // none.
                            if ((decimal)DtsVenta["IepsPorc"] == PorcIEPS01)
                            {
                                SubTotalIEPS01 = SubTotalIEPS01 + IEPSR;
                            }
                            else if ((decimal)DtsVenta["IepsPorc"] == PorcIEPS02)
                            {
                                SubTotalIEPS02 += IEPSR;
                            }
                            else if ((decimal)DtsVenta["IepsPorc"] == PorcIEPS03)
                            {
                                SubTotalIEPS03 = SubTotalIEPS03 + IEPSR;
                            }
                            else if ((decimal)DtsVenta["IepsPorc"] == PorcIEPS04)
                            {
                                SubTotalIEPS04 = SubTotalIEPS04 + IEPSR;
                            }
                            else if ((decimal)DtsVenta["IepsPorc"] == PorcIEPS05)
                            {
                                SubTotalIEPS05 = SubTotalIEPS05 + IEPSR;
                            }
                        }
                        // Impuestos IVA
                        if (Math.Round((decimal)DtsVenta["PorcIva"], 2) > 0)
                        {
                            // The IVA base includes the IEPS, as in the query: (A - B) * (1 +
                            // IepsPorc / 100), so 90 * 1.08 = 97.2 with an amount of 15.552.
                            Conceptos.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado()
                            {
                                Base = Math.Round((A - B) * (1 + (decimal)DtsVenta["IepsPorc"] / 100), 4, MidpointRounding.AwayFromZero),
                                Impuesto = "002",
                                TipoFactor = "Tasa",
                                TasaOCuota = ((Math.Round(((decimal)DtsVenta["PorcIva"]), 2, MidpointRounding.AwayFromZero) / 100).ToString()).Replace(",", ".").PadRight(8, '0'),
                                Importe = Math.Round((decimal)DtsVenta["IVA"], 4, MidpointRounding.AwayFromZero),
                                ImporteSpecified = true
                            });
                            TotalImporteConceptoTraslado += Math.Round((decimal)DtsVenta["IVA"], 4, MidpointRounding.AwayFromZero);
                            // Only rates of exactly 16 and 8 feed a subtotal; any other positive
                            // IVA rate appears on the line and in TotalImporteConceptoTraslado but
                            // in neither IVA subtotal.
                            if ((decimal)DtsVenta["PorcIva"] == 16)
                            {
                                SubTotalIva16 = SubTotalIva16 + Math.Round((decimal)DtsVenta["IVA"], 4, MidpointRounding.AwayFromZero);
                            }
                            if ((decimal)DtsVenta["PorcIva"] == 8)
                            {
                                SubTotalIva8 += Math.Round((decimal)DtsVenta["IVA"], 4, MidpointRounding.AwayFromZero);
                            }
                        }
                        // Tasa = 0 - Exento
                        if ((decimal)DtsVenta["IVA"] <= 0)
                        {
                            // For a non-positive IVA, IEPS is recomputed at two decimals from the
                            // rounded Importe minus Descuento, and the base of the zero or exempt
                            // transfer adds it. Example: Importe 100, Descuento 10 and IepsPorc 8
                            // give IEPSR 7.20 and a base of 97.20.
                            IEPSR = Math.Round((Conceptos.Importe - Conceptos.Descuento) * ((decimal)DtsVenta["IepsPorc"] / 100), 2, MidpointRounding.AwayFromZero);
                            IVAR = Math.Round((Conceptos.Importe - Conceptos.Descuento + IEPSR) * ((decimal)DtsVenta["PorcIva"] / 100), 2, MidpointRounding.AwayFromZero);
                            // TipoIva 0 adds a zero-rate IVA transfer with amount 0, TipoIva 1
                            // adds an exempt one with no amount, and any other value adds nothing.
                            if (TipoIva == 0)
                            {
                                ExisteIvaCero = true;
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
                            else if (TipoIva == 1)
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
                        Partidas.Add(Conceptos);
                    }
                }
                else
                {
                    // With no detail rows the empty list is returned along with this message.
                    ErrorC = "Error.Datos de la Devolución SAVDevD-Conceptos vacios";
                }
                DtsVenta.Close();
                return Partidas;
            }
            catch (Exception ex)
            {
                // Either reader may still be open when the exception hits, so both are closed; the
                // concepts added so far are returned.
                if (DtsVenta != null) DtsVenta.Close();
                if (DtsVentaD != null) DtsVentaD.Close();
                ErrorC = "Error." + ex.Message;
                return Partidas;
            }
        }
        #endregion
        #region "Lee Conceptos Impuestos"
        /// <summary>
        /// Builds the document-level transfers only from its rate and subtotal arguments. These
        /// share the names of the class fields and hide them inside the method, so the caller
        /// passes in the values LeeConceptos gathered. Entries come in a fixed order: IEPS slots 1
        /// to 5, IVA 16, IVA 8, then zero IVA, each only when its subtotal is positive or
        /// ExisteIvaCero is true.
        /// </summary>
        public List<ComprobanteImpuestosTraslado> LeeImpuestos(string Sucursal, string Caja, string CorteD, string CorteT, string Devolucion, decimal PorcIEPS01, decimal PorcIEPS02,
                                                             decimal PorcIEPS03, decimal PorcIEPS04, decimal PorcIEPS05, decimal SubTotalIva16, decimal SubTotalIEPS01, 
                                                             decimal SubTotalIEPS02, decimal SubTotalIEPS03, decimal SubTotalIEPS04, decimal SubTotalIEPS05, bool ExisteIvaCero,
                                                             decimal SubTotalIva8, SqlConnection Coneccion)
        {
            ComprobanteImpuestosTraslado Impuestos = new ComprobanteImpuestosTraslado();
            List<ComprobanteImpuestosTraslado> Partidas = new List<ComprobanteImpuestosTraslado>();
            // The three totals are cleared here, so each call starts from zero and they describe
            // only the returned list.
            TotalImpuestoTrasladado = 0;
            TotalIVA = 0;
            TotalIEPS = 0;
            try
            {
                // Totales por tipo de IEPS e IVA
                // IEPS
                if (SubTotalIEPS01 > 0)
                {
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = SubTotalIEPS01;
                    Impuestos.Impuesto = "003";
                    // The rate text follows the line rule: 8 over 100 gives 0.08 and then
                    // "0.080000". Example: SubTotalIEPS02 = 7.2 with PorcIEPS02 = 8 yields
                    // Impuesto 003, 0.080000, Importe 7.2.
                    Impuestos.TasaOCuota = (PorcIEPS01 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Impuestos.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado += Impuestos.Importe;
                    TotalIEPS += Impuestos.Importe;
                    Partidas.Add(Impuestos);
                }
                if (SubTotalIEPS02 > 0)
                {
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = SubTotalIEPS02;
                    Impuestos.Impuesto = "003";
                    Impuestos.TasaOCuota = (PorcIEPS02 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Impuestos.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado += Impuestos.Importe;
                    TotalIEPS += Impuestos.Importe;
                    Partidas.Add(Impuestos);
                }
                if (SubTotalIEPS03 > 0)
                {
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = SubTotalIEPS03;
                    Impuestos.Impuesto = "003";
                    Impuestos.TasaOCuota = (PorcIEPS03 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Impuestos.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado += Impuestos.Importe;
                    TotalIEPS += Impuestos.Importe;
                    Partidas.Add(Impuestos);
                }
                if (SubTotalIEPS04 > 0)
                {
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = SubTotalIEPS04;
                    Impuestos.Impuesto = "003";
                    Impuestos.TasaOCuota = (PorcIEPS04 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Impuestos.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado += Impuestos.Importe;
                    TotalIEPS += Impuestos.Importe;
                    Partidas.Add(Impuestos);
                }
                if (SubTotalIEPS05 > 0)
                {
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = SubTotalIEPS05;
                    Impuestos.Impuesto = "003";
                    Impuestos.TasaOCuota = (PorcIEPS05 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Impuestos.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado += Impuestos.Importe;
                    TotalIEPS += Impuestos.Importe;
                    Partidas.Add(Impuestos);
                }
                // IVA 
                if (SubTotalIva16 > 0)
                {
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = SubTotalIva16;
                    Impuestos.Impuesto = "002";
                    // 0.16 is written as "0.16" and padded to "0.160000"; a comma from the current
                    // culture's decimal separator is replaced by a point.
                    Impuestos.TasaOCuota = (0.16m).ToString().Replace(",", ".").PadRight(8, '0');
                    Impuestos.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado += Impuestos.Importe;
                    TotalIVA += Impuestos.Importe;
                    Partidas.Add(Impuestos);
                }
                // IVA 8
                if (SubTotalIva8 > 0)
                {
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = SubTotalIva8;
                    Impuestos.Impuesto = "002";
                    Impuestos.TasaOCuota = (0.08m).ToString().Replace(",", ".").PadRight(8, '0');
                    Impuestos.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado += Impuestos.Importe;
                    TotalIVA += Impuestos.Importe;
                    Partidas.Add(Impuestos);
                }
                // IVA Cero
                if (ExisteIvaCero == true)
                {
                    // The zero-rate entry adds 0 to the totals and is included whenever any line
                    // got a zero-rate transfer.
                    Impuestos = new ComprobanteImpuestosTraslado();
                    Impuestos.Importe = 0;
                    Impuestos.Impuesto = "002";
                    Impuestos.TasaOCuota = "0.000000";
                    Impuestos.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado += Impuestos.Importe;
                    TotalIVA += Impuestos.Importe;
                    Partidas.Add(Impuestos);
                }
                return Partidas;
            }
            catch (Exception ex)
            {
                // On failure the entries added so far are returned.
                ErrorI = "Error." + ex.Message;
                return Partidas;
            }
        }
        #endregion
        #region "Reemplaza Descripción"
        /// <summary>
        /// For each detail row of the return, hands Globales.ReemplazaCaracter two forms of the
        /// description along with the XML file path. ErrorR is cleared first and is set when the
        /// return has no rows or a failure occurs.
        /// </summary>
        public void ReemplazaDescripcion(string Sucursal, string Caja, string CorteD, string CorteT, string Devolucion, string ArchivoXml, SqlConnection Coneccion)
        {
            try
            {
                ErrorR = "";
                string Nombre = "";
                string NombreSE = "";
                Globales Glo = new Globales();
                SqlDataReader DtsVentaD = null;
                SqlCommand CdgVentaD = new SqlCommand("Select * From SAVDevD "
                                                   + " Where Sucursal = @Sucursal "
                                                   + " And Caja = @Caja "
                                                   + " And CorteD = @CorteD "
                                                   + " And CorteT = @CorteT "
                                                   + " And Devolucion = @Devolucion", Coneccion);
                CdgVentaD.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                CdgVentaD.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                CdgVentaD.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                CdgVentaD.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                CdgVentaD.Parameters.Add("@Devolucion", SqlDbType.VarChar).Value = Devolucion ?? "";
                DtsVentaD = CdgVentaD.ExecuteReader();
                if (DtsVentaD.HasRows == true)
                {
                    while (DtsVentaD.Read())
                    {
                        Nombre = "";
                        NombreSE = "";
                        Nombre = DtsVentaD["Nombre"].ToString();
                        // NombreSE is the whitespace-cleaned text; both forms then get each double
                        // quote as &quot;, the XML entity for it, and only Nombre has its line
                        // feeds turned into |.
                        NombreSE = espaciosblanco.QuitaEspaciosBlanco(Nombre);
                        NombreSE = NombreSE.Replace("\"", "&quot;");
                        Nombre = Nombre.Replace("\"", "&quot;");
                        Nombre = Nombre.Replace("\n", "|");
                        // The arguments go in as cleaned form, file path, then the raw form.
                        Glo.ReemplazaCaracter(NombreSE, ArchivoXml, Nombre);
                    }
                }
                else
                {
                    ErrorR = "Error.Datos de la Devolución SAVDevD-Conceptos vacios";
                }
                DtsVentaD.Close();
            }
            catch (Exception ex)
            {
                ErrorR = "Error. " + ex.Message;
            }
        }
        #endregion

    }
}
