/*
 * Turns the detail rows of one sale in table SAVVtaD, keyed by Sucursal, Caja, CorteD, CorteT and
 * Venta, into invoice concept lines that carry per-line IVA and IEPS transfer taxes, and then into
 * the invoice-level tax summary. LeeConceptos runs first: it fills the public rate fields
 * PorcIEPS01 to PorcIEPS05, the per-rate subtotals and ExisteIvaCero. LeeImpuestos takes those
 * values as arguments and builds one summary line for each rate whose subtotal is positive.
 * ReemplazaDescripcion reads the same sale rows again and passes each product name, in two forms,
 * to Globales.ReemplazaCaracter together with the ArchivoXml string. Each method catches its own
 * exceptions and stores the message in ErrorC, ErrorI or ErrorR.
 */
using System;
using System.Collections.Generic;
using Scisa.eFact.SDK3.CFDI;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    /// <summary>
    /// Keeps its running totals in instance fields that LeeConceptos only adds to, so a second call
    /// on the same instance builds on the totals of the first.
    /// </summary>
    class SAVVtaD
    {
        /// <summary>
        /// Helper that unit names, descriptions and looked-up keys are passed through before they
        /// are stored on a concept.
        /// </summary>
        EspaciosBlanco espaciosblanco = new EspaciosBlanco();
        /// <summary>
        /// Error text of LeeConceptos, LeeImpuestos and ReemplazaDescripcion respectively; every
        /// message written here starts with "Error.".
        /// </summary>
        public string ErrorC = "";
        public string ErrorI = "";
        public string ErrorR = "";
        /// <summary>
        /// Model read by LeeModeloProducto for the current row; it is cleared for each row and
        /// keeps the value of the last row processed.
        /// </summary>
        public string Modelo = "";

        public decimal ImporteTotal;
        public decimal TotalSubtotal;
        public decimal TotalDescuento;
        /// <summary>
        /// Sum of the rounded Importe of every concept line; TotalSubtotal receives the same
        /// amounts.
        /// </summary>
        public decimal TotalImporteConceptos;
        /// <summary>
        /// Sum of every IEPS and IVA amount placed on concept lines, whatever the rate.
        /// </summary>
        public decimal TotalImporteConceptoTraslado;
        public decimal TotalImporteTraslado;
        /// <summary>
        /// Sum of the Importe of every summary line that LeeImpuestos adds.
        /// </summary>
        public decimal TotalImpuestoTrasladado;
        /// <summary>
        /// Tax amounts of the row being processed; IEPSR is reset to 0 for each row because it
        /// feeds that row's IVA base.
        /// </summary>
        public decimal IVAR;
        public decimal IEPSR;
        /// <summary>
        /// Tax per rate summed over all lines: SubTotalIEPS0n holds IEPS charged at rate
        /// PorcIEPS0n, and SubTotalIva16 and SubTotalIva8 hold IVA charged at 16 and 8 percent.
        /// </summary>
        public decimal SubTotalIva16;
        public decimal SubTotalIEPS01;
        public decimal SubTotalIEPS02;
        public decimal SubTotalIEPS03;
        public decimal SubTotalIEPS04;
        public decimal SubTotalIEPS05;
        public decimal SubTotalIva8;
        public decimal PorcIva16;
        /// <summary>
        /// PorcIEPS01 to PorcIEPS05 receive the distinct positive IEPS rates of the sale, in
        /// percent and in ascending order.
        /// </summary>
        public decimal PorcIEPS01;
        public decimal PorcIEPS02;
        public decimal PorcIEPS03;
        public decimal PorcIEPS04;
        public decimal PorcIEPS05;
        public decimal PorcIva8;
        /// <summary>
        /// Number of IEPS rates read so far; it selects which PorcIEPS slot the next rate goes
        /// into.
        /// </summary>
        int j;
        /// <summary>
        /// IVA kind of the current row: when the row has no positive IVA, 0 gives a zero-rate IVA
        /// transfer and 1 gives an exempt one.
        /// </summary>
        int TipoIva;
        /// <summary>
        /// Set when any line receives a zero-rate IVA transfer, so that LeeImpuestos can add a
        /// single zero-rate summary line.
        /// </summary>
        public bool ExisteIvaCero;
        /// <summary>
        /// Totals per tax, computed by LeeImpuestos from its summary lines and reset to 0 at each
        /// call.
        /// </summary>
        public decimal TotalIVA;
        public decimal TotalIEPS;

        /// <summary>
        /// Returns the Modelo of product code Producto from SAVProducto. Only the first matching
        /// row is read. The result is an empty string when no row matches or the query throws, and
        /// a null code is searched as the empty string.
        /// </summary>
        string LeeModeloProducto(string Producto, SqlConnection Coneccion)
        {
            string Retorno = "";

            try
            {
                SqlDataReader DataSetConsulta = null;
                SqlCommand oleConsulta = new SqlCommand("Select Modelo From SAVProducto Where Codigo = @Producto ", Coneccion);
                oleConsulta.Parameters.AddWithValue("@Producto", Producto ?? "");
                DataSetConsulta = oleConsulta.ExecuteReader();
                if (DataSetConsulta.HasRows == true)
                {
                    DataSetConsulta.Read();
                    Retorno = DataSetConsulta["Modelo"].ToString();
                    DataSetConsulta.Close();
                    return Retorno;
                }
                else
                {
                    DataSetConsulta.Close();
                    return Retorno;
                }
            }

            catch (System.Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Maps a unit name to its ClaveSAT in SAVUnidad under the same rules: the first row wins,
        /// and the result is empty when nothing matches or on error.
        /// </summary>
        string ObtieneClaveUnidad(string Unidad, SqlConnection Coneccion)
        {
            string Retorno = "";
            try
            {
                SqlDataReader DataSetConsulta = null;
                SqlCommand oleConsulta = new SqlCommand("Select ClaveSAT From SAVUnidad Where Nombre = @Unidad ", Coneccion);
                oleConsulta.Parameters.AddWithValue("@Unidad", Unidad ?? "");
                DataSetConsulta = oleConsulta.ExecuteReader();
                if (DataSetConsulta.HasRows == true)
                {
                    DataSetConsulta.Read();
                    Retorno = DataSetConsulta["ClaveSAT"].ToString();
                    DataSetConsulta.Close();
                    return Retorno;
                }
                else
                {
                    DataSetConsulta.Close();
                    return Retorno;
                }
            }

            catch (System.Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the CodigoSAT of a product code from SAVProducto; the result is empty when the
        /// product is missing or the query fails.
        /// </summary>
        string ObtieneClaveProdServ(string Codigo, SqlConnection Coneccion)
        {
            string Retorno = "";
            try
            {
                SqlDataReader DataSetConsulta = null;
                SqlCommand oleConsulta = new SqlCommand("Select CodigoSAT From SAVProducto Where Codigo = @Codigo ", Coneccion);
                oleConsulta.Parameters.AddWithValue("@Codigo", Codigo ?? "");
                DataSetConsulta = oleConsulta.ExecuteReader();
                if (DataSetConsulta.HasRows == true)
                {
                    DataSetConsulta.Read();
                    Retorno = DataSetConsulta["CodigoSAT"].ToString();
                    DataSetConsulta.Close();
                    return Retorno;
                }
                else
                {
                    DataSetConsulta.Close();
                    return Retorno;
                }
            }

            catch (System.Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Builds one concept for each sale row that has a positive price and a positive net
        /// quantity, and fills the IEPS rate slots and every running total along the way. Coneccion
        /// runs the sale queries and Coneccion1 serves the per-row lookups, because the reader on
        /// Coneccion stays open during the loop and a SqlConnection normally allows only one open
        /// reader. When CodigoModelo is true, NoIdentificacion is replaced by the product's Modelo
        /// if one exists. On failure or on an empty sale the list is still returned, possibly
        /// partial, and ErrorC is set.
        /// </summary>
        public List<Scisa.eFact.SDK3.CFDI.ComprobanteConcepto> LeeConceptos(string Sucursal, string Caja, string CorteD, string CorteT, string Venta, bool CodigoModelo, SqlConnection Coneccion, SqlConnection Coneccion1)
        {
            Scisa.eFact.SDK3.CFDI.ComprobanteConcepto Arenglon = new Scisa.eFact.SDK3.CFDI.ComprobanteConcepto();
            List<Scisa.eFact.SDK3.CFDI.ComprobanteConcepto> Listado = new List<Scisa.eFact.SDK3.CFDI.ComprobanteConcepto>();
            decimal CantidadD;
            CantidadD = 0;

            SqlDataReader DataSetConsulta = null;
            try
            {
                // First pass: the distinct positive IEPS rates of the sale in ascending order, so
                // the slots fill lowest rate first; for example, rates 26.5 and 8 give PorcIEPS01
                // = 8 and PorcIEPS02 = 26.5.
                SqlCommand oleConsulta = new SqlCommand("Select distinct IepsPorc " +
                                                                        " From SAVVtaD " +
                                                                        " Where Sucursal = @Sucursal " +
                                                                        " And Caja = @Caja " +
                                                                        " And CorteD = @CorteD " +
                                                                        " And CorteT = @CorteT " +
                                                                        " And Venta = @Venta " +
                                                                        " And IepsPorc > 0 " +
                                                                        " Order By 1", Coneccion);
                oleConsulta.Parameters.AddWithValue("@Sucursal", Sucursal ?? "");
                oleConsulta.Parameters.AddWithValue("@Caja", Caja ?? "");
                oleConsulta.Parameters.AddWithValue("@CorteD", CorteD ?? "");
                oleConsulta.Parameters.AddWithValue("@CorteT", CorteT ?? "");
                oleConsulta.Parameters.AddWithValue("@Venta", Venta ?? "");
                DataSetConsulta = oleConsulta.ExecuteReader();
                if (DataSetConsulta.HasRows == true)
                {
                    while (DataSetConsulta.Read() == true)
                    {
                        // Only the first five rates are stored in slots; the loop stops once j
                        // passes 5.
                        j = j + 1;
                        switch (j)
                        {
                            case 1:
                                PorcIEPS01 = (decimal)DataSetConsulta["IepsPorc"];
                                break;
                            case 2:
                                PorcIEPS02 = (decimal)DataSetConsulta["IepsPorc"];
                                break;
                            case 3:
                                PorcIEPS03 = (decimal)DataSetConsulta["IepsPorc"];
                                break;
                            case 4:
                                PorcIEPS04 = (decimal)DataSetConsulta["IepsPorc"];
                                break;
                            case 5:
                                PorcIEPS05 = (decimal)DataSetConsulta["IepsPorc"];
                                break;
                        }

                        if (j > 5)
                        {
                            break;
                        }
                    }
                }
                // This reader must be closed before the next command runs on the same connection.
                DataSetConsulta.Close();
                DataSetConsulta = null;
                // Second pass: every column, plus IVA and IEPS amounts computed in SQL on the net
                // quantity after discount, with IVA also charged on the IEPS. These two columns
                // only decide which taxes apply; the amounts placed on the invoice are recomputed
                // below from the rounded line values.
                SqlCommand oleConsulta1 = new SqlCommand("Select (((Cantidad-CantidadDevuelta)*Precio*(1-PorcDesc/100)*(1+IepsPorc/100)*(PorcIva/100))) AS IVA, " +
                     " (((Cantidad-CantidadDevuelta)*Precio*(1-PorcDesc/100)*(IepsPorc/100))) As IEPS, * " +
                     " From SAVVtaD " +
                     " Where Sucursal = @Sucursal " +
                     " And Caja = @Caja " +
                     " And CorteD = @CorteD " +
                     " And CorteT = @CorteT " +
                     " And Venta = @Venta " +
                     " And Precio > 0 " +
                     "  And (Cantidad - CantidadDevuelta) > 0", Coneccion);
                oleConsulta1.Parameters.AddWithValue("@Sucursal", Sucursal ?? "");
                oleConsulta1.Parameters.AddWithValue("@Caja", Caja ?? "");
                oleConsulta1.Parameters.AddWithValue("@CorteD", CorteD ?? "");
                oleConsulta1.Parameters.AddWithValue("@CorteT", CorteT ?? "");
                oleConsulta1.Parameters.AddWithValue("@Venta", Venta ?? "");
                DataSetConsulta = oleConsulta1.ExecuteReader();
                if (DataSetConsulta.HasRows == true)
                {
                    while (DataSetConsulta.Read() == true)
                    {
                        Arenglon = new Scisa.eFact.SDK3.CFDI.ComprobanteConcepto();
                        // Cantidad is rounded to 4 decimals, while Importe and Descuento are
                        // computed from the unrounded net quantity CantidadD.
                        Arenglon.Cantidad = Math.Round((decimal)DataSetConsulta["Cantidad"] - (decimal)DataSetConsulta["CantidadDevuelta"], 4, MidpointRounding.AwayFromZero);
                        Arenglon.Unidad = espaciosblanco.QuitaEspaciosBlanco(DataSetConsulta["Unidad"].ToString());
                        Arenglon.NoIdentificacion = DataSetConsulta["Producto"].ToString();
                        CantidadD = (decimal)DataSetConsulta["Cantidad"] - (decimal)DataSetConsulta["CantidadDevuelta"];
                        Modelo = "";
                        // Model lookup runs on Coneccion1; an empty model keeps the product code
                        // as the identifier.
                        if (CodigoModelo == true)
                        {
                            Modelo = LeeModeloProducto(Arenglon.NoIdentificacion, Coneccion1);
                            if (Modelo != "")
                            {
                                Arenglon.NoIdentificacion = Modelo;
                            }
                        }
                        Arenglon.Descripcion = espaciosblanco.QuitaEspaciosBlanco(DataSetConsulta["ProductoNombre"].ToString());
                        Arenglon.ValorUnitario = Math.Round((decimal)DataSetConsulta["Precio"], 4, MidpointRounding.AwayFromZero);
                        // Importe is the gross amount before discount; for example, a net quantity
                        // of 2 at a price of 50 gives 100.
                        Arenglon.Importe = Math.Round(CantidadD * (decimal)DataSetConsulta["Precio"], 4, MidpointRounding.AwayFromZero);
                        // This equals the gross amount times PorcDesc/100: with PorcDesc 10, 100 -
                        // 100 * 0.9 = 10. DescuentoSpecified is set only for a positive discount.
                        Arenglon.Descuento = Math.Round(CantidadD * (decimal)DataSetConsulta["Precio"] - CantidadD * (decimal)DataSetConsulta["Precio"] * (1 - ((decimal)DataSetConsulta["PorcDesc"] / 100)), 4, MidpointRounding.AwayFromZero);
                        if (Arenglon.Descuento > 0)
                        {
                            Arenglon.DescuentoSpecified = true;
                        }
                        // ClaveUnidad is looked up from the Unidad name after it has already been
                        // passed through QuitaEspaciosBlanco.
                        Arenglon.ClaveUnidad = espaciosblanco.QuitaEspaciosBlanco(ObtieneClaveUnidad(Arenglon.Unidad, Coneccion1));
                        Arenglon.ClaveProdServ = espaciosblanco.QuitaEspaciosBlanco(ObtieneClaveProdServ(DataSetConsulta["Producto"].ToString(), Coneccion1));

                        // Totals add each line's Importe and Descuento before any taxes are
                        // calculated.
                        TotalImporteConceptos = TotalImporteConceptos + Arenglon.Importe;
                        TotalSubtotal = TotalSubtotal + Arenglon.Importe;
                        TotalDescuento = TotalDescuento + Arenglon.Descuento;
                        // TipoIva drives the zero-rate and exempt branches below.
                        TipoIva = Convert.ToInt16(DataSetConsulta["TipoIva"]);

                        // Impuestos is created only when one of the branches below will add a
                        // transfer; otherwise the concept has no Impuestos.
                        if ((decimal)DataSetConsulta["IVA"] > 0 || (decimal)DataSetConsulta["IEPS"] > 0 || ((decimal)DataSetConsulta["IVA"] == 0 & TipoIva == 0) || TipoIva == 1)
                        {
                            Arenglon.Impuestos = new ComprobanteConceptoImpuestos();
                            Arenglon.Impuestos.Traslados = new List<ComprobanteConceptoImpuestosTraslado>();
                        }
                        // Reset so that the IVA base of this row never includes IEPS from the
                        // previous row.
                        IEPSR = 0;
                        if ((decimal)DataSetConsulta["IEPS"] > 0)
                        {
                            // IEPS is charged on the discounted amount: with Importe 100,
                            // Descuento 10 and IepsPorc 8, IEPSR = 90 * 0.08 = 7.2.
                            IEPSR = Math.Round((Arenglon.Importe - Arenglon.Descuento) * ((decimal)DataSetConsulta["IepsPorc"] / 100), 4,MidpointRounding.AwayFromZero);
                            TotalImporteConceptoTraslado = TotalImporteConceptoTraslado + IEPSR;

                            // The base is recovered by dividing the rounded tax by the rate (7.2 /
                            // 0.08 = 90). TasaOCuota is the rate as a fraction, with a dot
                            // separator whatever the culture, right-padded with zeros to 8
                            // characters, so 8 gives 0.080000. Here Impuesto 003 is paired with
                            // the IEPS rate.
                            Arenglon.Impuestos.Traslados.Add(new Scisa.eFact.SDK3.CFDI.ComprobanteConceptoImpuestosTraslado { Base = Math.Round((IEPSR / ((decimal)DataSetConsulta["IepsPorc"] / 100)),4,MidpointRounding.AwayFromZero), Impuesto = "003",
                                TipoFactor = "Tasa", TasaOCuota =
                                (Math.Round((decimal)DataSetConsulta["IepsPorc"], 2,MidpointRounding.AwayFromZero) / 100).ToString().Replace(",", ".").PadRight(8, '0'),
                                Importe = IEPSR, ImporteSpecified = true});

                            // Adds the line's IEPS to the subtotal whose slot holds the same rate;
                            // a rate found in no slot adds to no subtotal.
                            if ((decimal)DataSetConsulta["IepsPorc"] == PorcIEPS01)
                            {
                                SubTotalIEPS01 = SubTotalIEPS01 + IEPSR;
                            }
                            else if ((decimal)DataSetConsulta["IepsPorc"] == PorcIEPS02)
                            {
                                SubTotalIEPS02 = SubTotalIEPS02 + IEPSR;
                            }
                            else if ((decimal)DataSetConsulta["IepsPorc"] == PorcIEPS03)
                            {
                                SubTotalIEPS03 = SubTotalIEPS03 + IEPSR;
                            }
                            else if ((decimal)DataSetConsulta["IepsPorc"] == PorcIEPS04)
                            {
                                SubTotalIEPS04 = SubTotalIEPS04 + IEPSR;
                            }
                            else if ((decimal)DataSetConsulta["IepsPorc"] == PorcIEPS05)
                            {
                                SubTotalIEPS05 = SubTotalIEPS05 + IEPSR;
                            }
                        }

                        IVAR = 0;
                        if ((decimal)DataSetConsulta["IVA"] > 0)
                        {
                            // IVA is charged on the discounted amount plus the IEPS: (90 + 7.2) *
                            // 0.16 = 15.552.
                            IVAR = Math.Round((Arenglon.Importe - Arenglon.Descuento + IEPSR) * ((decimal)DataSetConsulta["PorcIva"] / 100), 4,MidpointRounding.AwayFromZero);
                            TotalImporteConceptoTraslado = TotalImporteConceptoTraslado + IVAR;

                            // Base recovery and rate format work as on the IEPS line, with
                            // Impuesto 002; a rate of 16 gives 0.160000, and the base here is
                            // 15.552 / 0.16 = 97.2.
                            Arenglon.Impuestos.Traslados.Add(new Scisa.eFact.SDK3.CFDI.ComprobanteConceptoImpuestosTraslado { Base = Math.Round((IVAR / ((decimal)DataSetConsulta["PorcIva"] / 100)), 4, MidpointRounding.AwayFromZero), Impuesto = "002",
                                TipoFactor = "Tasa", TasaOCuota =
                                (Math.Round((decimal)DataSetConsulta["PorcIva"], 2,MidpointRounding.AwayFromZero) / 100).ToString().Replace(",", ".").PadRight(8, '0'),
                                Importe = IVAR, 
                                ImporteSpecified = true});
                            // Only the 16 and 8 percent rates are kept in subtotals; any other
                            // positive rate still appears on the line and in
                            // TotalImporteConceptoTraslado.
                            if ((decimal)DataSetConsulta["PorcIva"] == 16)
                            {
                                SubTotalIva16 = SubTotalIva16 + IVAR;
                            }
                            if ((decimal)DataSetConsulta["PorcIva"] == 8)
                            {
                                SubTotalIva8 = SubTotalIva8 + IVAR;
                            }
                        }
                        // A row without positive IVA gets a zero-rate or an exempt IVA transfer on
                        // the base Importe - Descuento + IEPSR, depending on TipoIva; any other
                        // TipoIva value gets neither.
                        if (!((decimal)DataSetConsulta["IVA"] > 0))
                        {
                            if (TipoIva == 0)
                            {
                                ExisteIvaCero = true;
                                // The zero-rate transfer carries Importe 0 with ImporteSpecified
                                // true, whereas the exempt one below has no rate and
                                // ImporteSpecified false.
                                Arenglon.Impuestos.Traslados.Add(new Scisa.eFact.SDK3.CFDI.ComprobanteConceptoImpuestosTraslado { Base = Math.Round(Arenglon.Importe - Arenglon.Descuento + IEPSR, 4, MidpointRounding.AwayFromZero), Impuesto = "002", TipoFactor = "Tasa", TasaOCuota = "0.000000", Importe = 0, ImporteSpecified = true });
                            }
                            else if (TipoIva == 1)
                            {
                                //Exento
                                Arenglon.Impuestos.Traslados.Add(new Scisa.eFact.SDK3.CFDI.ComprobanteConceptoImpuestosTraslado { Base = Math.Round(Arenglon.Importe - Arenglon.Descuento + IEPSR, 4, MidpointRounding.AwayFromZero), Impuesto = "002", TipoFactor = "Exento", ImporteSpecified = false});
                            }
                        }
                        Listado.Add(Arenglon);
                    }
                }
                else
                {
                    // When no row qualifies, an empty list is returned with this message.
                    ErrorC = "Error.Datos de la Factura SAVVtaD-Conceptos vacios";
                    
                }
                DataSetConsulta.Close();
                return Listado;
            }
            catch (System.Exception e)
            {
                // The reader may still be open when a cast or a lookup throws; the list built up
                // to that point is returned.
                if (DataSetConsulta != null) DataSetConsulta.Close();
                ErrorC = "Error." + e.Message;
                return Listado;
            }

        }
        /// <summary>
        /// Builds the invoice-level transfer summary from per-rate subtotals. The parameters share
        /// names with the instance fields and hide them inside this method, so the lines depend
        /// only on the values passed in. A line is added only when its subtotal is positive, in
        /// this order: IEPS slots 1 to 5, IVA 16, IVA 8, then zero-rate IVA.
        /// </summary>
        public List<Scisa.eFact.SDK3.CFDI.ComprobanteImpuestosTraslado> LeeImpuestos(string Sucursal, string Caja, string CorteD, string CorteT, string Venta,
            decimal PorcIEPS01, decimal PorcIEPS02, decimal PorcIEPS03, decimal PorcIEPS04, decimal PorcIEPS05,
            decimal SubTotalIva16, decimal SubTotalIEPS01, decimal SubTotalIEPS02, decimal SubTotalIEPS03, decimal SubTotalIEPS04, decimal SubTotalIEPS05,
            bool ExisteIvaCero, decimal SubTotalIva8, SqlConnection Coneccion)
        {
            Scisa.eFact.SDK3.CFDI.ComprobanteImpuestosTraslado Arenglon = new Scisa.eFact.SDK3.CFDI.ComprobanteImpuestosTraslado();
            List<Scisa.eFact.SDK3.CFDI.ComprobanteImpuestosTraslado> Listado = new List<Scisa.eFact.SDK3.CFDI.ComprobanteImpuestosTraslado>();

            TotalIVA = 0;
            TotalIEPS = 0;

            try
            {
                ErrorI = "";

                // For example, PorcIEPS01 = 8 with SubTotalIEPS01 = 7.2 gives an 003 line with
                // TasaOCuota 0.080000 and Importe 7.2; unlike the line level, the rate is not
                // rounded to 2 decimals first.
                if (SubTotalIEPS01 > 0)
                {
                    Arenglon = new Scisa.eFact.SDK3.CFDI.ComprobanteImpuestosTraslado();
                    Arenglon.Importe = SubTotalIEPS01;
                    Arenglon.Impuesto = "003";
                    Arenglon.TasaOCuota = (PorcIEPS01 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Arenglon.TipoFactor = "Tasa";
                    // Each summary line adds to TotalImpuestoTrasladado and to the total of its
                    // own tax.
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Arenglon.Importe;
                    TotalIEPS = TotalIEPS + Arenglon.Importe;
                    Listado.Add(Arenglon);
                }
                if (SubTotalIEPS02 > 0)
                {
                    Arenglon = new Scisa.eFact.SDK3.CFDI.ComprobanteImpuestosTraslado();
                    Arenglon.Importe = SubTotalIEPS02;
                    Arenglon.Impuesto = "003";
                    Arenglon.TasaOCuota = (PorcIEPS02 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Arenglon.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Arenglon.Importe;
                    TotalIEPS = TotalIEPS + Arenglon.Importe;
                    Listado.Add(Arenglon);
                }
                if (SubTotalIEPS03 > 0)
                {
                    Arenglon = new Scisa.eFact.SDK3.CFDI.ComprobanteImpuestosTraslado();
                    Arenglon.Importe = SubTotalIEPS03;
                    Arenglon.Impuesto = "003";
                    Arenglon.TasaOCuota = (PorcIEPS03 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Arenglon.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Arenglon.Importe;
                    TotalIEPS = TotalIEPS + Arenglon.Importe;
                    Listado.Add(Arenglon);
                }
                if (SubTotalIEPS04 > 0)
                {
                    Arenglon = new Scisa.eFact.SDK3.CFDI.ComprobanteImpuestosTraslado();
                    Arenglon.Importe = SubTotalIEPS04;
                    Arenglon.Impuesto = "003";
                    Arenglon.TasaOCuota = (PorcIEPS04 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Arenglon.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Arenglon.Importe;
                    TotalIEPS = TotalIEPS + Arenglon.Importe;
                    Listado.Add(Arenglon);
                }
                if (SubTotalIEPS05 > 0)
                {
                    Arenglon = new Scisa.eFact.SDK3.CFDI.ComprobanteImpuestosTraslado();
                    Arenglon.Importe = SubTotalIEPS05;
                    Arenglon.Impuesto = "003";
                    Arenglon.TasaOCuota = (PorcIEPS05 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Arenglon.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Arenglon.Importe;
                    TotalIEPS = TotalIEPS + Arenglon.Importe;
                    Listado.Add(Arenglon);
                }
                if (SubTotalIva16 > 0)
                {
                    Arenglon = new Scisa.eFact.SDK3.CFDI.ComprobanteImpuestosTraslado();
                    Arenglon.Importe = SubTotalIva16;
                    Arenglon.Impuesto = "002";
                    // Fixed 16 percent, formatted the same way as 0.160000.
                    Arenglon.TasaOCuota = (16.00m / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Arenglon.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Arenglon.Importe;
                    TotalIVA = TotalIVA + Arenglon.Importe;
                    Listado.Add(Arenglon);
                }
                if (SubTotalIva8 > 0)
                {
                    Arenglon = new Scisa.eFact.SDK3.CFDI.ComprobanteImpuestosTraslado();
                    Arenglon.Importe = SubTotalIva8;
                    Arenglon.Impuesto = "002";
                    Arenglon.TasaOCuota = (8.00m / 100).ToString().Replace(",",".").PadRight(8, '0');
                    Arenglon.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Arenglon.Importe;
                    TotalIVA = TotalIVA + Arenglon.Importe;
                    Listado.Add(Arenglon);
                }
                // A single zero-rate IVA line with Importe 0 stands for all zero-rate concepts and
                // adds nothing to the totals.
                if (ExisteIvaCero == true)
                {
                    Arenglon = new Scisa.eFact.SDK3.CFDI.ComprobanteImpuestosTraslado();
                    Arenglon.Importe = 0;
                    Arenglon.Impuesto = "002";
                    Arenglon.TasaOCuota = "0.000000";
                    Arenglon.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Arenglon.Importe;
                    TotalIVA = TotalIVA + Arenglon.Importe;
                    Listado.Add(Arenglon);
                }

                return Listado;
            }
            catch (System.Exception e)
            {
                // Lines added before the failure are still returned.
                ErrorI = "Error." + e.Message;
                return Listado;
            }

        }
        
        /// <summary>
        /// For every row of the sale, with no price or quantity filter, passes two forms of
        /// ProductoNombre and ArchivoXml to Globales.ReemplazaCaracter. ProductoN is the
        /// QuitaEspaciosBlanco form, matching the Descripcion that LeeConceptos builds from the
        /// same column; Producto is the raw name.
        /// </summary>
        public void ReemplazaDescripcion(string Sucursal, string Caja, string CorteD, string CorteT, string Venta, string ArchivoXml, SqlConnection Coneccion)
        {
            try
            {
                ErrorR = "";
                string Producto = "";
                string ProductoN = "";
                Globales Variables = new Globales();
                SqlDataReader DataSetConsulta = null;
                SqlCommand oleConsulta = new SqlCommand("Select * " +
                                                                        " From SAVVtaD " +
                                                                        " Where Sucursal = @Sucursal " +
                                                                        " And Caja = @Caja " +
                                                                        " And CorteD = @CorteD " +
                                                                        " And CorteT = @CorteT " +
                                                                        " And Venta = @Venta", Coneccion);
                oleConsulta.Parameters.AddWithValue("@Sucursal", Sucursal ?? "");
                oleConsulta.Parameters.AddWithValue("@Caja", Caja ?? "");
                oleConsulta.Parameters.AddWithValue("@CorteD", CorteD ?? "");
                oleConsulta.Parameters.AddWithValue("@CorteT", CorteT ?? "");
                oleConsulta.Parameters.AddWithValue("@Venta", Venta ?? "");
                DataSetConsulta = oleConsulta.ExecuteReader();
                if (DataSetConsulta.HasRows == true)
                {
                    while (DataSetConsulta.Read() == true)
                    {
                        Producto = "";
                        ProductoN = "";
                        Producto = DataSetConsulta["ProductoNombre"].ToString();
                        ProductoN = espaciosblanco.QuitaEspaciosBlanco(Producto);
                        // Double quotes become the XML entity &quot; in both forms, and only the
                        // raw form has line feeds turned into |.
                        ProductoN = ProductoN.Replace("\"", "&quot;");
                        Producto = Producto.Replace("\"", "&quot;");
                        Producto = Producto.Replace("\n", "|");
                        Variables.ReemplazaCaracter(ProductoN, ArchivoXml, Producto);                        
                    }
                }
                else
                {
                    // The sale has no rows at all, so nothing is passed on.
                    ErrorR = "Error.Datos de la Factura SAVVtaD-Conceptos vacios";
                }
                DataSetConsulta.Close();
            }
            catch (System.Exception e)
            {
                // A failure stops the loop; calls already made for earlier rows are not undone.
                ErrorR = "Error. " + e.Message;
                                
            }
        }
    }
}
