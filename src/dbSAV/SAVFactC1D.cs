/*
 * Turns the detail rows of one invoice in SAVFactC1D into CFDI concept nodes, then into
 * invoice-level transferred-tax nodes. LeeConceptos reads every row for an invoice number and
 * builds one ComprobanteConcepto per row, with its IVA, IEPS, zero-rate and exempt traslados. It
 * also adds amounts and rates into the public fields of this instance. LeeImpuestos takes those
 * per-rate sums and rates as arguments and emits one summary traslado per nonzero bucket, updating
 * TotalIVA, TotalIEPS and TotalImpuestoTrasladado. Failures are reported through ErrorC and ErrorI
 * rather than thrown.
 */
using Scisa.eFact.SDK3.CFDI;
using Scisa.eFact.SDK3;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    class SAVFactC1D
    {
        /// <summary>
        /// Starts true; LeeConceptos sets it true when the invoice has rows and false when it has
        /// none, while a query that throws leaves it unchanged.
        /// </summary>
        public bool ExistePartida = true;

        /// <summary>
        /// Cleared at the start of LeeConceptos and set to "Error." plus the exception message if
        /// it fails; ErrorI plays the same role for LeeImpuestos.
        /// </summary>
        public string ErrorC = "";
        public string ErrorI = "";

        EspaciosBlanco espaciosblanco = new EspaciosBlanco();
        public string StrConceptos = "";

        private StrWrite Str = new StrWrite();
        private string R = Globales.R;

        // Variables para total 
        public decimal Importe = 0.0M; //para guardar impuestos por concepto
        /// <summary>
        /// Neither method resets this, TotalDescuento or the other running sums below, so they keep
        /// growing across calls on the same instance.
        /// </summary>
        public decimal TotalSubtotal = 0.0M; //Sumatoria de Subtotales de lineas
        public decimal TotalDescuento = 0.0M;
        /// <summary>
        /// Sum of every 16% IVA and IEPS amount added to concept traslados; zero-rate and exempt
        /// entries add nothing to it.
        /// </summary>
        public decimal TotalImporteConceptoTraslado = 0.0M;
        public decimal CantidadPrecio = 0.0M;
        /// <summary>
        /// Adds the computed 16% IVA amounts (the SubTotalIva16 column times 0.16), not the bases,
        /// and LeeImpuestos uses this sum directly as the summary Importe.
        /// </summary>
        public decimal SubTotalIva16 = 0.00M;
        /// <summary>
        /// Each SubTotalIEPS0n field sums the IEPS amounts of slot n in the same way, paired with
        /// the rate kept in PorcIEPS0n.
        /// </summary>
        public decimal SubTotalIEPS01 = 0.00M;
        public decimal SubTotalIEPS02 = 0.00M;
        public decimal SubTotalIEPS03 = 0.00M;
        public decimal SubTotalIEPS04 = 0.00M;
        public decimal SubTotalIEPS05 = 0.00M;
        /// <summary>
        /// Added to by LeeImpuestos for every IEPS node and every nonzero-rate IVA node, with no
        /// reset, so a second call on the same instance adds the same amounts again.
        /// </summary>
        public decimal TotalImpuestoTrasladado = 0.00M;
        public decimal SubTotalIva8 = 0.00M;
        public decimal PorcIva16 = 0.00M;
        /// <summary>
        /// Holds the slot rate as a percentage from the last row whose slot amount passed the gate
        /// in LeeConceptos.
        /// </summary>
        public decimal PorcIEPS01 = 0.00M;
        public decimal PorcIEPS02 = 0.00M;
        public decimal PorcIEPS03 = 0.00M;
        public decimal PorcIEPS04 = 0.00M;
        public decimal PorcIEPS05 = 0.00M;
        /// <summary>
        /// Cleared at the start of each row and set to that row's 16% IVA amount, so after
        /// LeeConceptos it reflects only the last row that had IVA.
        /// </summary>
        public decimal ImporteIVA = 0.00M;
        public decimal PorcIva8 = 0.00M;
        /// <summary>
        /// Set once any row has a positive SubTotalIva0; LeeImpuestos then emits a single 0% IVA
        /// node.
        /// </summary>
        public bool ExisteIvaCero = false;
        /// <summary>
        /// TotalIVA and TotalIEPS are reset to zero at the start of each LeeImpuestos call, then
        /// summed from the nodes it builds.
        /// </summary>
        public decimal TotalIVA = 0.00M;
        public decimal TotalIEPS = 0.00M;
        public string Error = "";


        /// <summary>
        /// Looks up ClaveSAT in SAVUnidad by unit name on an open connection; a null name is
        /// queried as an empty string. Returns the first row's value, or an empty string when no
        /// row matches or any exception occurs.
        /// </summary>
        private string ObtieneClaveUnidad(string Unidad, SqlConnection Coneccion)
        {
            String ClaveSAT = "";
            try
            {
                SqlDataReader dr = null;
                var cmd = new SqlCommand("Select ClaveSAT From SAVUnidad Where Nombre = @Unidad ", Coneccion);
                cmd.Parameters.AddWithValue("@Unidad", Unidad ?? "");
                dr = cmd.ExecuteReader();
                if (dr.HasRows == true)
                {
                    dr.Read();
                    ClaveSAT = dr["ClaveSAT"].ToString();
                    dr.Close();
                    return (ClaveSAT);
                }
                dr.Close();
                return (ClaveSAT);
            }
            catch (Exception ex)
            {
                return ("");
            }
        }

        /// <summary>
        /// Same pattern against SAVProducto, returning CodigoSAT for the product code, or an empty
        /// string on no match or any exception.
        /// </summary>
        private string ObtieneClaveProdServ(string Codigo, SqlConnection Coneccion)
        {
            String ClaveSAT = "";
            try
            {
                SqlDataReader dr = null;
                var cmd = new SqlCommand("Select CodigoSAT From SAVProducto Where Codigo = @Codigo ", Coneccion);
                cmd.Parameters.AddWithValue("@Codigo", Codigo ?? "");
                dr = cmd.ExecuteReader();
                if (dr.HasRows == true)
                {
                    dr.Read();
                    ClaveSAT = dr["CodigoSAT"].ToString();
                    dr.Close();
                    return (ClaveSAT);
                }
                dr.Close();
                return (ClaveSAT);
            }
            catch (Exception ex)
            {
                return ("");
            }
        }

        /// <summary>
        /// Returns the concepts built so far even when an error stops the loop, so ErrorC, not the
        /// list size, tells a failure; an empty list with ExistePartida false means the invoice has
        /// no rows. Only Coneccion is used.
        /// </summary>
        public List<ComprobanteConcepto> LeeConceptos(string Factura, SqlConnection Coneccion, SqlConnection Coneccion1)
        {
            ErrorC = "";
            ComprobanteConcepto Nodo = new ComprobanteConcepto();
            List<ComprobanteConcepto> Conceptos = new List<ComprobanteConcepto>();
            StrWrite Str = new StrWrite();
            SqlDataReader dr = null;
            try
            {
                // The computed IVA and IEPS columns act only as positive/zero gates below, and the
                // amounts written are recomputed from the SubTotal columns. IVA applies PorcIva to
                // the price plus its IEPS: Precio 100, IepsPorc 8, PorcIva 16 gives (100 + 8) *
                // 0.16 = 17.28.
                var cmd = new SqlCommand("Select ((Precio + (Precio*IepsPorc/100)) * PorcIva/100) As IVA, Precio*(IepsPorc/100) As IEPS, SubTotalIEPS01*(PorcIeps01/100) As IEPS01, SubTotalIEPS02*(PorcIeps02/100) As IEPS02, SubTotalIEPS03*(PorcIeps03/100) As IEPS03, SubTotalIEPS04*(PorcIeps04/100) As IEPS04, SubTotalIEPS05*(PorcIeps05/100) As IEPS05, * From SAVFactC1D  Where NumFac = @Factura ", Coneccion);
                cmd.Parameters.AddWithValue("@Factura", Factura ?? "");
                dr = cmd.ExecuteReader();
                if (dr.HasRows == true)
                {
                    ExistePartida = true;
                    while (dr.Read())
                    {
                        // Cleared per row so it never carries the previous row's IVA.
                        ImporteIVA = 0.0M;
                        Nodo = new ComprobanteConcepto();
                        // Every (decimal) cast needs a non-null decimal column; a null or other
                        // type throws and ends the loop in the catch. Amounts keep 4 decimals with
                        // halves rounded away from zero.
                        Nodo.Cantidad = Math.Round(((decimal)dr["Cantidad"]), 4, MidpointRounding.AwayFromZero);
                        Nodo.Unidad = espaciosblanco.QuitaEspaciosBlanco(dr["Unidad"].ToString());
                        // NoIdentificacion stays unset when the Nombre column is blank after
                        // QuitaEspaciosBlanco.
                        if (espaciosblanco.QuitaEspaciosBlanco(dr["Nombre"].ToString()) != "")
                        {
                            Nodo.NoIdentificacion = espaciosblanco.QuitaEspaciosBlanco(dr["Nombre"].ToString());
                        }
                        Nodo.Descripcion = "VENTA";
                        Nodo.ValorUnitario = Math.Round((decimal)dr["Precio"], 4, MidpointRounding.AwayFromZero);
                        // Importe is the gross line amount before any discount.
                        Nodo.Importe = Math.Round((decimal)dr["Cantidad"] * ((decimal)dr["Precio"]), 4, MidpointRounding.AwayFromZero);
                        CantidadPrecio = Math.Round((decimal)dr["Cantidad"] * ((decimal)dr["Precio"]), 4, MidpointRounding.AwayFromZero);
                        // Discount is the gross amount minus the gross with both percentages
                        // applied in turn: Cantidad 2, Precio 100, PorcDesc 10, PorcDesc2 5 gives
                        // 200 - 200 * 0.90 * 0.95 = 200 - 171 = 29.
                        Nodo.Descuento = Math.Round(((decimal)dr["Cantidad"] * ((decimal)dr["Precio"])) - (((decimal)dr["Cantidad"] * ((decimal)dr["Precio"]) * (1 - ((decimal)dr["PorcDesc"] / 100)) * (1 - ((decimal)dr["PorcDesc2"] / 100)))), 4, MidpointRounding.AwayFromZero);
                        // Descuento is flagged for output only when positive, so a zero discount
                        // is left out of the node.
                        if (Nodo.Descuento > 0)
                        {
                            Nodo.DescuentoSpecified = true;
                        }
                        // Unit and product keys are the same fixed values for every concept, not
                        // read from the row.
                        Nodo.ClaveUnidad = "ACT";
                        Nodo.ClaveProdServ = "01010101";

                        TotalSubtotal += Nodo.Importe;
                        TotalDescuento += Nodo.Descuento;

                        // A line where none of these four columns is positive gets no Impuestos
                        // element; the IEPS slot blocks below add to the list created here, so
                        // they expect it to exist.
                        if ((decimal)dr["IVA"] > 0 || (decimal)dr["IEPS"] > 0 || (decimal)dr["SubTotalIva0"] > 0 || (decimal)dr["SubTotalIvaExento"] > 0)
                        {
                            Nodo.Impuestos = new ComprobanteConceptoImpuestos();
                            Nodo.Impuestos.Traslados = new List<ComprobanteConceptoImpuestosTraslado>();
                        }

                        if ((decimal)dr["IVA"] > 0)
                        {
                            // The amount uses SubTotalIva16 at a fixed 16%: a base of 250 gives
                            // 40.0000, which also goes to ImporteIVA, TotalImporteConceptoTraslado
                            // and SubTotalIva16.
                            Importe = Math.Round(((decimal)dr["SubTotalIva16"] * 0.16M), 4, MidpointRounding.AwayFromZero);
                            ImporteIVA = Importe;
                            TotalImporteConceptoTraslado += Importe;
                            // 0.16M prints as "0.16", any comma separator is swapped for a dot,
                            // and PadRight fills it to eight characters: "0.160000".
                            Nodo.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado() { Base = Math.Round((decimal)dr["SubTotalIva16"], 4, MidpointRounding.AwayFromZero), Impuesto = "002", TipoFactor = "Tasa", TasaOCuota = (0.16M).ToString().Replace(",", ".").PadRight(8, '0'), Importe = Importe, ImporteSpecified = true });
                            SubTotalIva16 += Importe;

                        }
                        // The gate rounds the IEPS01 column to 2 places, so values of 0.005 or
                        // less count as zero. The amount is SubTotalIEPS01 times PorcIeps01 / 100:
                        // a base of 500 at 8 gives 40.0000.
                        if (Math.Round((decimal)dr["IEPS01"], 2) > 0)
                        {
                            Importe = Math.Round(((decimal)dr["SubTotalIEPS01"] * ((decimal)dr["PorcIeps01"] / 100)), 4, MidpointRounding.AwayFromZero);
                            TotalImporteConceptoTraslado += Importe;
                            // The printed rate uses PorcIeps01 rounded to 2 places, while the
                            // amount above uses the unrounded rate.
                            Nodo.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado() { Base = Math.Round((decimal)dr["SubTotalIEPS01"], 4, MidpointRounding.AwayFromZero), Impuesto = "003", TipoFactor = "Tasa", TasaOCuota = ((Math.Round((decimal)dr["PorcIeps01"], 2, MidpointRounding.AwayFromZero)) / 100).ToString().Replace(",", ".").PadRight(8, '0'), Importe = Importe, ImporteSpecified = true });
                            // Overwritten per row, so if rows carry different slot-01 rates only
                            // the last is kept, while SubTotalIEPS01 sums the amounts of all of
                            // them.
                            PorcIEPS01 = (decimal)dr["PorcIeps01"];
                            SubTotalIEPS01 += Importe;

                        }
                        // Slots 02 to 05 repeat the slot-01 steps with their own columns and
                        // fields.
                        if (Math.Round((decimal)dr["IEPS02"], 2) > 0)
                        {
                            Importe = Math.Round(((decimal)dr["SubTotalIEPS02"] * ((decimal)dr["PorcIeps02"] / 100)), 4, MidpointRounding.AwayFromZero);
                            TotalImporteConceptoTraslado += Importe;
                            Nodo.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado() { Base = Math.Round((decimal)dr["SubTotalIEPS02"], 4, MidpointRounding.AwayFromZero), Impuesto = "003", TipoFactor = "Tasa", TasaOCuota = ((Math.Round((decimal)dr["PorcIeps02"], 2, MidpointRounding.AwayFromZero)) / 100).ToString().Replace(",", ".").PadRight(8, '0'), Importe = Importe, ImporteSpecified = true });
                            PorcIEPS02 = (decimal)dr["PorcIeps02"];
                            SubTotalIEPS02 += Importe;

                        }
                        if (Math.Round((decimal)dr["IEPS03"], 2) > 0)
                        {
                            Importe = Math.Round(((decimal)dr["SubTotalIEPS03"] * ((decimal)dr["PorcIeps03"] / 100)), 4, MidpointRounding.AwayFromZero);
                            TotalImporteConceptoTraslado += Importe;
                            Nodo.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado() { Base = Math.Round((decimal)dr["SubTotalIEPS03"], 4, MidpointRounding.AwayFromZero), Impuesto = "003", TipoFactor = "Tasa", TasaOCuota = ((Math.Round((decimal)dr["PorcIeps03"], 2, MidpointRounding.AwayFromZero)) / 100).ToString().Replace(",", ".").PadRight(8, '0'), Importe = Importe, ImporteSpecified = true });
                            PorcIEPS03 = (decimal)dr["PorcIeps03"];
                            SubTotalIEPS03 += Importe;

                        }
                        if (Math.Round((decimal)dr["IEPS04"], 2) > 0)
                        {
                            Importe = Math.Round(((decimal)dr["SubTotalIEPS04"] * ((decimal)dr["PorcIeps04"] / 100)), 4, MidpointRounding.AwayFromZero);
                            TotalImporteConceptoTraslado += Importe;
                            Nodo.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado() { Base = Math.Round((decimal)dr["SubTotalIEPS04"], 4, MidpointRounding.AwayFromZero), Impuesto = "003", TipoFactor = "Tasa", TasaOCuota = ((Math.Round((decimal)dr["PorcIeps04"], 2, MidpointRounding.AwayFromZero)) / 100).ToString().Replace(",", ".").PadRight(8, '0'), Importe = Importe, ImporteSpecified = true });
                            PorcIEPS04 = (decimal)dr["PorcIeps04"];
                            SubTotalIEPS04 += Importe;

                        }
                        if (Math.Round((decimal)dr["IEPS05"], 2) > 0)
                        {
                            Importe = Math.Round(((decimal)dr["SubTotalIEPS05"] * ((decimal)dr["PorcIeps05"] / 100)), 4, MidpointRounding.AwayFromZero);
                            TotalImporteConceptoTraslado += Importe;
                            Nodo.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado() { Base = Math.Round((decimal)dr["SubTotalIEPS05"], 4, MidpointRounding.AwayFromZero), Impuesto = "003", TipoFactor = "Tasa", TasaOCuota = ((Math.Round((decimal)dr["PorcIeps05"], 2, MidpointRounding.AwayFromZero)) / 100).ToString().Replace(",", ".").PadRight(8, '0'), Importe = Importe, ImporteSpecified = true });
                            PorcIEPS05 = (decimal)dr["PorcIeps05"];
                            SubTotalIEPS05 += Importe;

                        }
                        // A positive zero-rate base adds a 0% IVA traslado with Importe 0 and sets
                        // ExisteIvaCero; nothing is added to the totals.
                        if ((decimal)dr["SubTotalIva0"] > 0)
                        {
                            ExisteIvaCero = true;
                            Nodo.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado() { Base = Math.Round((decimal)dr["SubTotalIva0"], 4, MidpointRounding.AwayFromZero), Impuesto = "002", TipoFactor = "Tasa", TasaOCuota = (0.0M).ToString().Replace(",", ".").PadRight(8, '0'), Importe = 0.0M, ImporteSpecified = true });

                        }
                        // An exempt base is sent with no TasaOCuota and no Importe, since
                        // ImporteSpecified is false.
                        if ((decimal)dr["SubTotalIvaExento"] > 0)
                        {
                            Nodo.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado() { Base = Math.Round((decimal)dr["SubTotalIvaExento"], 4, MidpointRounding.AwayFromZero), Impuesto = "002", TipoFactor = "Exento", ImporteSpecified = false });
                        }
                        Conceptos.Add(Nodo);
                    }
                }
                else
                {
                    ExistePartida = false;
                }
                dr.Close();
                return Conceptos;
            }
            catch (Exception ex)
            {
                // Closes the reader left open by the failing row so the passed connection can run
                // other commands.
                if (dr != null) dr.Close();
                ErrorC = "Error." + ex.Message;
                return (Conceptos);
            }
        }

        /// <summary>
        /// Builds invoice-level traslados only from the arguments; these parameters hide the fields
        /// with the same names, so those fields count only when passed in. Node order is IEPS 01 to
        /// 05, then IVA 16%, IVA 8% and IVA 0%.
        /// </summary>
        public List<ComprobanteImpuestosTraslado> LeeImpuestos(string Factura, decimal PorcIEPS01, decimal PorcIEPS02, decimal PorcIEPS03, decimal PorcIEPS04, decimal PorcIEPS05, decimal SubTotalIva16, decimal SubTotalIEPS01, decimal SubTotalIEPS02, decimal SubTotalIEPS03,
            decimal SubTotalIEPS04, decimal SubTotalIEPS05, bool ExisteIvaCero, decimal SubTotalIva8, SqlConnection Coneccion)
        {
            ErrorI = "";
            string NoPartida = "";
            ComprobanteImpuestosTraslado Nodo = new ComprobanteImpuestosTraslado();
            List<ComprobanteImpuestosTraslado> ImpuestosTraslado = new List<ComprobanteImpuestosTraslado>();
            // Reset per call, unlike TotalImpuestoTrasladado, which keeps adding.
            TotalIVA = 0;
            TotalIEPS = 0;

            try
            {
                #region partidas
                // Each IEPS slot with a positive sum gives one node; a rate of 8 becomes 8 / 100 =
                // 0.08, printed as "0.080000".
                if (SubTotalIEPS01 > 0)
                {
                    Nodo = new ComprobanteImpuestosTraslado();
                    Nodo.Importe = SubTotalIEPS01;
                    Nodo.Impuesto = "003";
                    Nodo.TasaOCuota = ((PorcIEPS01) / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Nodo.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado += Nodo.Importe;
                    TotalIEPS += Nodo.Importe;
                    ImpuestosTraslado.Add(Nodo);
                }

                if (SubTotalIEPS02 > 0)
                {
                    Nodo = new ComprobanteImpuestosTraslado();
                    Nodo.Importe = SubTotalIEPS02;
                    Nodo.Impuesto = "003";
                    Nodo.TasaOCuota = ((PorcIEPS02) / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Nodo.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado += Nodo.Importe;
                    TotalIEPS += Nodo.Importe;
                    ImpuestosTraslado.Add(Nodo);
                }

                if (SubTotalIEPS03 > 0)
                {
                    Nodo = new ComprobanteImpuestosTraslado();

                    Nodo.Importe = SubTotalIEPS03;
                    Nodo.Impuesto = "003";
                    Nodo.TasaOCuota = ((PorcIEPS03) / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Nodo.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado += Nodo.Importe;
                    TotalIEPS += Nodo.Importe;
                    ImpuestosTraslado.Add(Nodo);

                }

                if (SubTotalIEPS04 > 0)
                {
                    Nodo = new ComprobanteImpuestosTraslado();
                    Nodo.Importe = SubTotalIEPS04;
                    Nodo.Impuesto = "003";
                    Nodo.TasaOCuota = ((PorcIEPS04) / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Nodo.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado += Nodo.Importe;
                    TotalIEPS += Nodo.Importe;
                    ImpuestosTraslado.Add(Nodo);

                }
                if (SubTotalIEPS05 > 0)
                {
                    Nodo = new ComprobanteImpuestosTraslado();
                    Nodo.Importe = SubTotalIEPS05;
                    Nodo.Impuesto = "003";
                    Nodo.TasaOCuota = ((PorcIEPS05) / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Nodo.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado += Nodo.Importe;
                    TotalIEPS += Nodo.Importe;
                    ImpuestosTraslado.Add(Nodo);

                }
                // IVA nodes use the fixed 0.16 and 0.08 rates. LeeConceptos does not add to the
                // SubTotalIva8 field, so the 8% node depends only on the argument.
                if (SubTotalIva16 > 0)
                {
                    Nodo = new ComprobanteImpuestosTraslado();
                    Nodo.Importe = (SubTotalIva16);
                    Nodo.Impuesto = "002";
                    Nodo.TasaOCuota = (0.16M).ToString().Replace(",", ".").PadRight(8, '0');
                    Nodo.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado += Nodo.Importe;
                    TotalIVA += Nodo.Importe;
                    ImpuestosTraslado.Add(Nodo);
                }
                if (SubTotalIva8 > 0)
                {
                    Nodo = new ComprobanteImpuestosTraslado();
                    Nodo.Importe = SubTotalIva8;
                    Nodo.Impuesto = "002";
                    Nodo.TasaOCuota = (0.08M).ToString().Replace(",", ".").PadRight(8, '0');
                    Nodo.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado += Nodo.Importe;
                    TotalIVA += Nodo.Importe;
                    ImpuestosTraslado.Add(Nodo);
                }
                // One 0% node no matter how many rows had a zero-rate base; its Importe is 0, so
                // it is kept out of TotalImpuestoTrasladado.
                if (ExisteIvaCero)
                {
                    Nodo = new ComprobanteImpuestosTraslado();
                    Nodo.Importe = 0;
                    Nodo.Impuesto = "002";
                    Nodo.TasaOCuota = "0.000000";
                    Nodo.TipoFactor = "Tasa";
                    TotalIVA += Nodo.Importe;
                    ImpuestosTraslado.Add(Nodo);
                }
                #endregion partidas

                return (ImpuestosTraslado);
            }
            catch (Exception ex)
            {
                // Returns the nodes built before the failure, together with ErrorI.
                ErrorI = "Error." + ex.Message + ".No." + NoPartida;
                return (ImpuestosTraslado);
            }
        }
    }
}
