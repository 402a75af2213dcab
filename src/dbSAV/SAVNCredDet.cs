using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Scisa.eFact.SDK3.CFDI;

namespace ZalreDex.dbSAV
{
    /// <summary>
    /// Builds the CFDI concept and tax lists for the detail lines of one credit note. Totals,
    /// per-rate subtotals and the IEPS rate slots live in fields filled by LeeConceptos. Errors go
    /// to ErrorC, ErrorI and ErrorR rather than being thrown.
    /// </summary>
    class SAVNCredDet
    {
        #region Declaraion de variables locales

        public string ErrorC = "";
        public string ErrorI = "";
        public string ErrorR = "";
        public string Modelo = "";
        public string Sql = "";
        StrWrite Str = new StrWrite(); 
        EspaciosBlanco espaciosblanco = new EspaciosBlanco();
        public decimal TotalSubtotal;
        public decimal TotalDescuento;
        public decimal TotalImporteConceptos;
        public decimal TotalImporteConceptoTraslado;
        public decimal TotalImporteTraslado;
        public decimal TotalImpuestoTrasladado;
        public decimal IVAR;
        public decimal IEPSR;
        public decimal TotalImpuestoRetencion;
        public decimal RETR;
        public decimal TotalImpuestoISR;
        public decimal ISRR;
        public decimal SubTotalIva16;
        public decimal SubTotalIEPS01;
        public decimal SubTotalIEPS02;
        public decimal SubTotalIEPS03;
        public decimal SubTotalIEPS04;
        public decimal SubTotalIEPS05;
        public decimal SubTotalIva8;
        public decimal PorcIva16;
        public decimal PorcIEPS01;
        public decimal PorcIEPS02;
        public decimal PorcIEPS03;
        public decimal PorcIEPS04;
        public decimal PorcIEPS05;
        public decimal PorcIva8;
        int j = 0;
        int TipoIva;
        public bool ExisteIvaCero = false;
        public decimal TotalIVA = 0;
        public decimal TotalIEPS = 0;
        public decimal TotalIvaRetencion = 0;
        public decimal TotalISRRetencion = 0;

        #endregion Declaraion de variables locales

        #region Leer Modelo del Producto

        /// <summary>
        /// Returns the product's Modelo, or "" when the code is unknown or the query fails. A null
        /// code is searched as "".
        /// </summary>
        string LeeModeloProducto(string Producto, SqlConnection Coneccion)
        {
            string Rst = "";
            try
            {
                SqlDataReader Rs = null; 
                SqlCommand Cmd = new SqlCommand("Select Modelo " +
                                                "From SAVProducto " +
                                                "Where Codigo = @Codigo ", Coneccion);
                Cmd.Parameters.AddWithValue("@Codigo", Producto ?? "");

                Rs = Cmd.ExecuteReader();
                if (Rs.HasRows)
                {
                    Rs.Read();
                    Rst = Rs["Modelo"].ToString();
                    Rs.Close();
                    return Rst;
                }
                else
                {
                    Rs.Close();
                    return Rst;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        #endregion Leer Modelo del Producto

        #region Metodos
               
        /// <summary>
        /// Returns the SAT unit key for a unit name, or "" when unknown or on failure.
        /// </summary>
        string ObtieneClaveUnidad(string Unidad, SqlConnection Coneccion)
        {
            string Rst = "";
            try
            {
                SqlDataReader Rs = null;
                SqlCommand Cmd = new SqlCommand("Select ClaveSAT " +
                                                "From SAVUnidad " +
                                                "Where Nombre = @Nombre ", Coneccion);
                Cmd.Parameters.AddWithValue("@Nombre", Unidad ?? "");
                Rs = Cmd.ExecuteReader();
                if (Rs.HasRows)
                {
                    Rs.Read();
                    Rst = Rs["ClaveSAT"].ToString();
                    Rs.Close();
                    return Rst;
                }
                else
                {
                    Rs.Close();
                    return Rst;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the SAT product/service key kept in CodigoSAT, or "" when unknown or on failure.
        /// </summary>
        string ObtieneClaveProdServ(string Codigo, SqlConnection Coneccion)
        {
            string Rst = "";
            try
            {
                SqlDataReader Rs = null;
                SqlCommand Cmd = new SqlCommand("Select CodigoSAT " +
                                                "From SAVProducto " +
                                                "Where Codigo = @Codigo ", Coneccion);
                Cmd.Parameters.AddWithValue("@Codigo", Codigo ?? "");
                Rs = Cmd.ExecuteReader();
                if (Rs.HasRows)
                {
                    Rs.Read();
                    Rst = Rs["CodigoSAT"].ToString();
                    Rs.Close();
                    return Rst;
                }
                else
                {
                    Rs.Close();
                    return Rst;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        #endregion Metodos

        #region 

        /// <summary>
        /// Returns one ComprobanteConcepto per detail row. On error, the concepts built so far are
        /// returned and ErrorC is set, so callers must check ErrorC and not only the list.
        /// </summary>
        public List<ComprobanteConcepto> LeeConceptos(string Serie, string NotaCredito, bool CodigoModelo, SqlConnection Coneccion, SqlConnection Coneccion1)
        {
            ComprobanteConcepto Com = new ComprobanteConcepto();
            List<ComprobanteConcepto> Conf = new List<ComprobanteConcepto>(); 
            try 
            {                
                SqlDataReader Rs = null; 

                // Fills up to five IEPS rate slots with the distinct positive rates in ascending
                // order. For example, rates 8 and 26.5 give PorcIEPS01 = 8 and PorcIEPS02 = 26.5.
                // Each concept's IEPS is later summed into the slot whose rate equals its own.
                SqlCommand Cmd1 = new SqlCommand("Select distinct IepsPorc " +                                                           
                                                 " From SAVNCredDet " +
                                                 " Where Serie = @Serie " +
                                                 "  And NCredito = @NCredito " +
                                                 "  And IepsPorc > 0 " +                                                          
                                                 " Order By 1",Coneccion);
                Cmd1.Parameters.AddWithValue("@Serie", Serie ?? "");
                Cmd1.Parameters.AddWithValue("@NCredito", NotaCredito ?? "");
                Rs = Cmd1.ExecuteReader();
                if (Rs.HasRows)
                {
                    while (Rs.Read())
                    {
                        j = j + 1;
                        switch (j)
                        {
                            case 1:
                                PorcIEPS01 = (decimal)Rs["IepsPorc"];
                                break;
                            case 2:
                                PorcIEPS02 = (decimal)Rs["IepsPorc"];
                                break;
                            case 3:
                                PorcIEPS03 = (decimal)Rs["IepsPorc"];
                                break;
                            case 4:
                                PorcIEPS04 = (decimal)Rs["IepsPorc"];
                                break;
                            case 5:
                                PorcIEPS05 = (decimal)Rs["IepsPorc"];
                                break;
                        }
                        if (j > 5)
                        {
                            break;
                        }                        
                    }                    
                }
                Rs.Close();
                Rs = null;

                // The IVA and IEPS columns are computed by the server from unrounded amounts. They
                // serve here only as switches: whether tax nodes exist, and whether the zero-rate
                // or exempt node is added. The amounts written come from the rounded values below.
                SqlCommand Cmd = new SqlCommand("Select " +

                        " ((Cantidad*Precio*(1-PorcDesc/100)*(1-PorcDesc2/100)*(1+IepsPorc/100)*(PorcIva/100))) AS IVA, " +
                        " ((Cantidad*Precio*(1-PorcDesc/100)*(1-PorcDesc2/100)*(IepsPorc/100))) As IEPS, " +
                        " * " +
                        " From SAVNCredDet " +
                        " Where Serie = @Serie " +
                        "  And NCredito = @NCredito", Coneccion);    
                Cmd.Parameters.AddWithValue("@Serie", Serie ?? "");
                Cmd.Parameters.AddWithValue("@NCredito", NotaCredito ?? "");
                Rs = Cmd.ExecuteReader();
                if (Rs.HasRows)
                {
                    while (Rs.Read())
                    {
                        Com = new ComprobanteConcepto();

                        Com.Cantidad = Decimal.Round((decimal)Rs["Cantidad"],4,MidpointRounding.AwayFromZero);
                        
                        Com.Unidad = espaciosblanco.QuitaEspaciosBlanco(Rs["Unidad"].ToString());
                        Com.NoIdentificacion = espaciosblanco.QuitaEspaciosBlanco(Rs["Producto"].ToString());
                        Modelo = "";
                        if (CodigoModelo)
                        {
                            Modelo = LeeModeloProducto(Com.NoIdentificacion, Coneccion1);
                            if (Modelo != "")
                            {
                              Com.NoIdentificacion = Modelo;
                            }
                        }                        
                        Com.Descripcion = espaciosblanco.QuitaEspaciosBlanco(Rs["Nombre"].ToString());
                        Com.ValorUnitario = Decimal.Round((decimal)Rs["Precio"], 4, MidpointRounding.AwayFromZero);
                        // Importe is before discount: quantity times the unrounded price, rounded
                        // to cents. Example: 3 × 33.33335 = 100.00005 becomes 100.00, while
                        // ValorUnitario shows 33.3334.
                        Com.Importe = Decimal.Round((decimal)Rs["Cantidad"] * (decimal)Rs["Precio"], 2, MidpointRounding.AwayFromZero);
                        // The two discounts are chained, not added. 10% and 5% on 100.00 leave 100
                        // × 0.90 × 0.95 = 85.50, so Descuento is 14.50.
                        Com.Descuento = Decimal.Round(((decimal)Rs["Cantidad"] * (decimal)Rs["Precio"]) - ((decimal)Rs["Cantidad"] * (decimal)Rs["Precio"] * (1 - ((decimal)Rs["PorcDesc"] / 100)) * (1 - ((decimal)Rs["PorcDesc2"] / 100))),2,MidpointRounding.AwayFromZero);
                        if (Com.Descuento > 0)
                        {
                            Com.DescuentoSpecified = true;
                        }

                        Com.ClaveUnidad = espaciosblanco.QuitaEspaciosBlanco(ObtieneClaveUnidad(Com.Unidad, Coneccion1));
                        // The product code is read again from the row because NoIdentificacion may
                        // already have been replaced by the model.
                        Com.ClaveProdServ= espaciosblanco.QuitaEspaciosBlanco(ObtieneClaveProdServ(espaciosblanco.QuitaEspaciosBlanco(Rs["Producto"].ToString()), Coneccion1));

                        TotalImporteConceptos = TotalImporteConceptos + Com.Importe;
                        TotalSubtotal = TotalSubtotal + Com.Importe;
                        TotalDescuento = TotalDescuento + Com.Descuento;

                        TipoIva = System.Convert.ToInt16(Rs["TipoIva"]);

                        // Impuestos and its Traslados list are created only here, and every
                        // Traslados.Add below runs on that object.
                        if ((decimal)Rs["IVA"] > 0 || (decimal)Rs["IEPS"] > 0 ||
                             ((decimal)Rs["IVA"] == 0 & TipoIva == 0) || TipoIva == 1)
                        {
                            Com.Impuestos = new ComprobanteConceptoImpuestos();                              
                            Com.Impuestos.Traslados = new List<ComprobanteConceptoImpuestosTraslado>();
                        }

                        IEPSR = 0;
                        if (Decimal.Round((decimal)Rs["IepsPorc"], 2) > 0)
                        {                            
                            // IEPS is computed before IVA because the IVA and retention bases add
                            // IEPSR. Example: 100.00 with 8% IEPS gives 8.00, and IVA at 16% is
                            // then taken on 108.00, giving 17.28.
                            IEPSR = Decimal.Round((Com.Importe - Com.Descuento) * (((decimal)Rs["IepsPorc"])/100) ,2, MidpointRounding.AwayFromZero);
                            TotalImporteConceptoTraslado = TotalImporteConceptoTraslado + IEPSR;
                            // Base is derived back from the rounded tax, not taken from Importe
                            // minus Descuento. Example: 100.03 at 8% gives IEPSR round(8.0024) =
                            // 8.00 and Base 8.00 / 0.08 = 100.0000. TasaOCuota becomes six-decimal
                            // text: 8 gives 8.00 / 100 = 0.0800, padded to "0.080000". The Replace
                            // turns a culture's decimal comma into a dot.
                            Com.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado()                            
                            {
                                Base = Decimal.Round(IEPSR / (((decimal)Rs["IepsPorc"]) / 100), 4, MidpointRounding.AwayFromZero ),                                
                                Impuesto = "003", //IEPS
                                TipoFactor = "Tasa",
                                TasaOCuota = (Decimal.Round((decimal)Rs["IepsPorc"], 2, MidpointRounding.AwayFromZero) / 100).ToString().Replace(",", ".").PadRight(8, '0'),
                                Importe = IEPSR,
                                ImporteSpecified = true
                            });
                            if ((decimal)Rs["IepsPorc"] == PorcIEPS01)
                            {
                                SubTotalIEPS01 = SubTotalIEPS01 + IEPSR;
                            }
                            else
                            if ((decimal)Rs["IepsPorc"] == PorcIEPS02)
                            {
                                SubTotalIEPS02 = SubTotalIEPS02 + IEPSR;
                            }
                            else
                            if ((decimal)Rs["IepsPorc"] == PorcIEPS03)
                            {
                                SubTotalIEPS03 = SubTotalIEPS03 + IEPSR;
                            }
                            else
                            if ((decimal)Rs["IepsPorc"] == PorcIEPS04)
                            {
                                SubTotalIEPS04 = SubTotalIEPS04 + IEPSR;
                            }
                            else
                            if ((decimal)Rs["IepsPorc"] == PorcIEPS05)
                            {
                                SubTotalIEPS05 = SubTotalIEPS05 + IEPSR;
                            }
                        }

                        IVAR = 0;
                        if (Decimal.Round((decimal)Rs["PorcIva"], 2) > 0)
                        {
                            IVAR = Decimal.Round((Com.Importe - Com.Descuento + IEPSR) * (((decimal)Rs["PorcIva"]) / 100), 2, MidpointRounding.AwayFromZero);
                            TotalImporteConceptoTraslado = TotalImporteConceptoTraslado + IVAR;
                            // As with IEPS, Base is back-derived from the rounded tax. A rate of
                            // 16 prints as "0.160000".
                            Com.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado()                            
                            {
                                Base = Decimal.Round(IVAR / (((decimal)Rs["PorcIva"]) / 100), 4, MidpointRounding.AwayFromZero),                                
                                Impuesto = "002",  //IVA
                                TipoFactor = "Tasa",
                                TasaOCuota = (Decimal.Round((decimal)Rs["PorcIva"], 2, MidpointRounding.AwayFromZero) / 100).ToString().Replace(",", ".").PadRight(8, '0'), 
                                Importe = IVAR,
                                ImporteSpecified = true
                            });
                            // Only rates of exactly 16 and 8 feed the IVA subtotals passed to
                            // LeeImpuestos.
                            if ((decimal)Rs["PorcIva"] == 16)
                            {
                                SubTotalIva16 = SubTotalIva16 + IVAR;                                
                            }
                            if ((decimal)Rs["PorcIva"] == 8)
                            {
                                SubTotalIva8 = SubTotalIva8 + IVAR;
                            }
                        }

                        // Retenciones is created when either retention rate is positive, and both
                        // adds below rely on it.
                        if (Decimal.Round((decimal)Rs["PorcIvaRetencion"], 2) > 0 || Decimal.Round((decimal)Rs["PorcISRRetencion"], 2) > 0)
                        {
                            Com.Impuestos.Retenciones = new List<ComprobanteConceptoImpuestosRetencion>();
                        }

                        RETR = 0;
                        if (Decimal.Round((decimal)Rs["PorcIvaRetencion"], 2) > 0)
                        {
                            // The retention base includes IEPS, as for IVA. Unlike the transfers,
                            // TasaOCuota here stays a decimal. The IVA retention rate is rounded
                            // to 4 places before dividing, and the ISR rate to 2.
                            RETR = Decimal.Round((Com.Importe - Com.Descuento + IEPSR) * (((decimal)Rs["PorcIvaRetencion"]) / 100), 2, MidpointRounding.AwayFromZero);
                            Com.Impuestos.Retenciones.Add(new ComprobanteConceptoImpuestosRetencion()                            
                            {
                                Base = Decimal.Round(RETR / (((decimal)Rs["PorcIvaRetencion"]) / 100), 4, MidpointRounding.AwayFromZero),                                
                                Impuesto = "002",  //IVA
                                TipoFactor = "Tasa",
                                TasaOCuota = (Decimal.Round((decimal)Rs["PorcIvaRetencion"], 4, MidpointRounding.AwayFromZero) / 100),
                                Importe = RETR                                
                            });
                        }

                        ISRR = 0;
                        if (Decimal.Round((decimal)Rs["PorcISRRetencion"], 2) > 0)
                        {
                            ISRR = Decimal.Round((Com.Importe - Com.Descuento + IEPSR) * (((decimal)Rs["PorcISRRetencion"]) / 100), 2, MidpointRounding.AwayFromZero);
                            Com.Impuestos.Retenciones.Add(new ComprobanteConceptoImpuestosRetencion()                            
                            {
                                Base = Decimal.Round(ISRR / (((decimal)Rs["PorcISRRetencion"]) / 100), 4, MidpointRounding.AwayFromZero),                                
                                Impuesto = "001",  //ISR
                                TipoFactor = "Tasa",
                                TasaOCuota = (Decimal.Round((decimal)Rs["PorcISRRetencion"], 2, MidpointRounding.AwayFromZero) / 100),
                                Importe = ISRR                                
                            });                           
                        }                        

                        // Zero-rate and exempt nodes are added only when the server IVA is not
                        // positive. TipoIva 0 adds a "Tasa" node at 0.000000 and sets
                        // ExisteIvaCero, so LeeImpuestos emits a zero IVA total. TipoIva 1 adds an
                        // "Exento" node with no Importe.
                        if ((decimal)Rs["IVA"] <= 0)
                        {
                            if (TipoIva == 0)
                            {
                                ExisteIvaCero = true;
                                Com.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado() 
                                {
                                    Base = Decimal.Round((Com.Importe - Com.Descuento + IEPSR), 4, MidpointRounding.AwayFromZero), 
                                    Impuesto = "002",  //IVA
                                    TipoFactor = "Tasa",
                                    TasaOCuota = "0.000000",
                                    Importe = 0,
                                    ImporteSpecified = true
                                });
                            }
                            else
                            if (TipoIva == 1)
                            {
                                Com.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado() 
                                {
                                    Base = Decimal.Round((Com.Importe - Com.Descuento + IEPSR), 4, MidpointRounding.AwayFromZero), 
                                    Impuesto = "002",  //IVA  
                                    TipoFactor = "Exento",                                
                                    ImporteSpecified = false
                                });
                            }
                        }
                        Conf.Add(Com);
                    }
                }
                else
                {
                    ErrorC = "Error."+"Datos de la Nota de Crédito SAVNCredDet-Conceptos vacios";
                }

                Rs.Close();
                return Conf;
            }
            catch (Exception ex)
            {
                ErrorC = "Error." + ex.Message;
                return Conf;
            }
        }

        #endregion

        #region

        /// <summary>
        /// Builds the document-level transfers from the per-rate subtotals passed in. The
        /// parameters hide the fields of the same names, so the caller must pass the values left by
        /// LeeConceptos. Entries go in this order: IEPS slots 1 to 5, then IVA 16%, IVA 8%, then
        /// the zero-rate entry. Only positive subtotals produce an entry.
        /// </summary>
        public List<ComprobanteImpuestosTraslado> LeeImpuestos(string Serie, string NotaCredito, decimal PorcIEPS01, decimal PorcIEPS02, decimal PorcIEPS03, decimal PorcIEPS04, decimal PorcIEPS05,
                                                               decimal SubTotalIva16, decimal SubTotalIEPS01, decimal SubTotalIEPS02, decimal SubTotalIEPS03, decimal SubTotalIEPS04,
                                                               decimal SubTotalIEPS05, bool ExisteIvaCero, decimal SubTotalIva8, SqlConnection Coneccion )
        {            
            ComprobanteImpuestosTraslado Com = new ComprobanteImpuestosTraslado();
            List<ComprobanteImpuestosTraslado> Conf = new List<ComprobanteImpuestosTraslado>();

            // TotalIVA and TotalIEPS restart at zero on each call.
            TotalIVA = 0;
            TotalIEPS = 0;
            try
            {  
                if (SubTotalIEPS01 > 0)  
                {
                    Com = new ComprobanteImpuestosTraslado();
                    Com.Importe = SubTotalIEPS01;
                    Com.Impuesto = "003";
                    Com.TasaOCuota = (PorcIEPS01 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Com.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Com.Importe;
                    TotalIEPS = TotalIEPS + Com.Importe;
                    Conf.Add(Com);
                }
                if (SubTotalIEPS02 > 0)
                {
                    Com = new ComprobanteImpuestosTraslado();
                    Com.Importe = SubTotalIEPS02;
                    Com.Impuesto = "003";
                    Com.TasaOCuota = (PorcIEPS02 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Com.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Com.Importe;
                    TotalIEPS = TotalIEPS + Com.Importe;
                    Conf.Add(Com);
                }
                if (SubTotalIEPS03 > 0)
                {
                    Com = new ComprobanteImpuestosTraslado();
                    Com.Importe = SubTotalIEPS03;
                    Com.Impuesto = "003";
                    Com.TasaOCuota = (PorcIEPS03 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Com.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Com.Importe;
                    TotalIEPS = TotalIEPS + Com.Importe;
                    Conf.Add(Com);
                }
                if (SubTotalIEPS04 > 0)
                {
                    Com = new ComprobanteImpuestosTraslado();
                    Com.Importe = SubTotalIEPS04;
                    Com.Impuesto = "003";
                    Com.TasaOCuota = (PorcIEPS04 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Com.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Com.Importe;
                    TotalIEPS = TotalIEPS + Com.Importe;
                    Conf.Add(Com);
                }
                if (SubTotalIEPS05 > 0)
                {
                    Com = new ComprobanteImpuestosTraslado();
                    Com.Importe = SubTotalIEPS05;
                    Com.Impuesto = "003";
                    Com.TasaOCuota = (PorcIEPS05 / 100).ToString().Replace(",", ".").PadRight(8, '0');
                    Com.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Com.Importe;
                    TotalIEPS = TotalIEPS + Com.Importe;
                    Conf.Add(Com);
                }

                if (SubTotalIva16 > 0)
                {
                    Com = new ComprobanteImpuestosTraslado();
                    Com.Importe = SubTotalIva16;
                    Com.Impuesto = "002";
                    // 0.16M prints as "0.16" and is padded to "0.160000". The Replace covers
                    // cultures that print a decimal comma.
                    Com.TasaOCuota = (0.16M).ToString().Replace(",", ".").PadRight(8, '0');
                    Com.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Com.Importe;
                    TotalIVA = TotalIVA + Com.Importe;
                    Conf.Add(Com);
                }
                if (SubTotalIva8 > 0)
                {
                    Com = new ComprobanteImpuestosTraslado();
                    Com.Importe = SubTotalIva8;
                    Com.Impuesto = "002";
                    Com.TasaOCuota = (0.08M).ToString().Replace(",", ".").PadRight(8, '0');
                    Com.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Com.Importe;
                    TotalIVA = TotalIVA + Com.Importe;
                    Conf.Add(Com);
                }

                // The zero-rate entry adds nothing to the totals. It gives the summary a 0.000000
                // IVA line matching the concepts that carry one.
                if (ExisteIvaCero)
                {
                    Com = new ComprobanteImpuestosTraslado();
                    Com.Importe = 0;
                    Com.Impuesto = "002";
                    Com.TasaOCuota = "0.000000";
                    Com.TipoFactor = "Tasa";
                    TotalImpuestoTrasladado = TotalImpuestoTrasladado + Com.Importe;
                    TotalIVA = TotalIVA + Com.Importe;
                    Conf.Add(Com);
                }
                return Conf;
            }
            catch (Exception ex)
            {
                ErrorI = "Error."+ex.Message;
                return Conf;
            }
        }

        #endregion

        #region 

        /// <summary>
        /// Builds document-level retentions from one aggregate over the detail lines. The sums run
        /// on unrounded amounts and are rounded once, so they can differ by cents from adding
        /// rounded per-concept values. Two lines of 0.004 sum to 0.008, which rounds to 0.01, while
        /// each alone rounds to 0.00.
        /// </summary>
        public List<ComprobanteImpuestosRetencion> LeeImpuestosRet(string Serie, string NotaCredito, SqlConnection Coneccion)
        {
            ComprobanteImpuestosRetencion Com = new ComprobanteImpuestosRetencion();
            List<ComprobanteImpuestosRetencion> Conf = new List<ComprobanteImpuestosRetencion>();

            TotalImpuestoRetencion = 0;
            TotalIvaRetencion = 0;
            TotalISRRetencion = 0;
            try
            {
                SqlDataReader Rs = null;  
                SqlCommand Cmd = new SqlCommand("Select SUM(((Cantidad*Precio*(1-PorcDesc/100)*(1-PorcDesc2/100)*(1+IepsPorc/100)*(PorcIvaRetencion/100)))) As IvaRetencion, " +
                        " SUM(((Cantidad*Precio*(1-PorcDesc/100)*(1-PorcDesc2/100)*(1+IepsPorc/100)*(PorcISRRetencion/100)))) As ISRRetencion " +                        
                        " From SAVNCredDet " +
                        " Where Serie = @Serie  And NCredito = @NCredito ", Coneccion);
                Cmd.Parameters.AddWithValue("@Serie", Serie ?? "");
                Cmd.Parameters.AddWithValue("@NCredito", NotaCredito ?? "");
                Rs = Cmd.ExecuteReader();
                // An aggregate always yields one row. With no detail lines the sums are NULL, the
                // decimal cast throws, and the catch sets ErrorI and returns an empty list.
                if (Rs.HasRows)
                {
                    Rs.Read();                    

                    if ((decimal)Rs["IvaRetencion"] > 0)
                    {
                        Com = new ComprobanteImpuestosRetencion();
                        Com.Importe = Decimal.Round((decimal)Rs["IvaRetencion"], 2, MidpointRounding.AwayFromZero);
                        Com.Impuesto = "002"; //IVA
                        TotalImpuestoRetencion = TotalImpuestoRetencion + Com.Importe;                        
                        Conf.Add(Com);
                        TotalIvaRetencion = Com.Importe;
                    }

                    if ((decimal)Rs["ISRRetencion"] > 0)
                    {
                        Com = new ComprobanteImpuestosRetencion();
                        Com.Importe = Decimal.Round((decimal)Rs["ISRRetencion"], 2, MidpointRounding.AwayFromZero);
                        Com.Impuesto = "001"; //ISR
                        TotalImpuestoRetencion = TotalImpuestoRetencion + Com.Importe;                        
                        Conf.Add(Com);
                        TotalISRRetencion = Com.Importe;
                    }
                }
                Rs.Close();
               
                return Conf;
            }
            catch (Exception ex)
            {
                ErrorI = "Error." + ex.Message;
                return Conf;
            }
        }

        #endregion

        #region 

        /// <summary>
        /// For each detail line, pairs the whitespace-trimmed name, as written into Descripcion by
        /// LeeConceptos, with the raw name. Both are passed to Glo.ReemplazaCaracter along with
        /// ArchivoXml. Double quotes become &amp;quot; in both so they match the XML text, and line
        /// breaks in the raw name become "|".
        /// </summary>
        public void ReemplazaDescripcion(string Serie, string NotaCredito, string ArchivoXml, SqlConnection Coneccion)
        {            
            try
            {
                ErrorR = "";
                string Nombre = "";
                string Cadena = "";
                SqlDataReader Rs;
                Globales Glo = new Globales();
                
                SqlCommand Cmd = new SqlCommand("Select * " +
                                                " From SAVNCredDet " +
                                                " Where Serie = @Serie " +
                                                "  And NCredito = @NCredito", Coneccion);
                Cmd.Parameters.AddWithValue("@Serie", Serie ?? "");
                Cmd.Parameters.AddWithValue("@NCredito", NotaCredito ?? "");

                Rs = Cmd.ExecuteReader();
                if (Rs.HasRows)
                {
                    while (Rs.Read())
                    {
                        Nombre = "";
                        Cadena = "";
                        Nombre = Rs["Nombre"].ToString();
                        Cadena = espaciosblanco.QuitaEspaciosBlanco(Nombre);
                        Cadena = Cadena.Replace("\"", "&quot;");                        
                        Nombre = Nombre.Replace("\"", "&quot;");
                        Nombre = Nombre.Replace("\n", "|");
                        Glo.ReemplazaCaracter(Cadena, ArchivoXml, Nombre);                        
                    }                    
                }
                else
                {
                    ErrorR = "Error." + "Datos de la Nota de Crédito SAVNCredDet-Conceptos vacios";
                }
                Rs.Close();                
            }
            catch (Exception ex)
            {
                ErrorR = "Error. " + ex.Message;
            }                               
        }

        #endregion

        #region 

        public decimal TasaMillar = 0.00M;

        /// <summary>
        /// Returns the first positive ImpMillar among the lines, rounded to 2 places. There is no
        /// ORDER BY, so when lines differ the server decides which comes first. Returns 0 when none
        /// exists or the query fails.
        /// </summary>
        public decimal LeeTasaMillar(string Serie, string NotaCredito, SqlConnection Coneccion)
        {
            TasaMillar = 0.00M;
            Sql = "";
            try
            {
                Sql = "";
                Sql = "Select distinct ImpMillar " +
                    " From SAVNCredDet " +
                    " Where Serie = @Serie " +
                    " And NCredito = @NCredito " +
                   " And ImpMillar > 0";

                SqlDataReader Rs = null;
                SqlCommand Cmd = new SqlCommand(Sql, Coneccion);
                Cmd.Parameters.AddWithValue("@Serie", Serie ?? "");
                Cmd.Parameters.AddWithValue("@NCredito", NotaCredito ?? "");

                Rs = Cmd.ExecuteReader();
                if (Rs.HasRows)
                {
                    Rs.Read();
                    TasaMillar = System.Decimal.Round((decimal)Rs["ImpMillar"], 2, MidpointRounding.AwayFromZero);
                }

                Rs.Close();
                
                return TasaMillar;
            }
            catch (Exception)
            {
                return TasaMillar;
            }
        }

    }
    #endregion
}
